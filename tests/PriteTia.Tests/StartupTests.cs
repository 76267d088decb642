using System.Linq;
using PriteTia.ViewModels;
using PriteTia.Views;
using StandIns;
using Xunit;

namespace PriteTia.Tests
{
    /// <summary>A1 start-up routing and A2 the device session.</summary>
    public class StartupTests
    {
        [Fact]
        public void FirstRunShowsTheIntroductionAndCreatesTheDeviceSession()
        {
            var phone = Phone.Start();

            Assert.IsType<OnBoardingPage>(phone.Page);
            phone.Until(() => Phone.Requests("POST", "/session").Any(r => r.Status == 201), "the session created");
        }

        [Fact]
        public void LaterRunGoesStraightToTheMainScreen()
        {
            var first = Phone.StartAtHome();

            var phone = Phone.Start(sameDevice: first);

            phone.Until(() => phone.Page is HomePage, "the home page");
        }
    }
}
