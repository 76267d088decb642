using System;
using System.Linq;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using Xunit.Abstractions;

namespace PriteTia.Tests
{
    public class EventsTests
    {
        private readonly ITestOutputHelper _out;
        public EventsTests(ITestOutputHelper o) => _out = o;

        [Fact]
        public void Debug()
        {
            var phone = Phone.StartAtHome();
            phone.Tap("What's On");
            phone.See("Featured event");
            phone.Tap("toolbar#1");
            phone.See("Markets");
            var vm = phone.ViewModel<EventsSettingsPageViewModel>();
            _out.WriteLine($"groups {vm.PublicEventCategories.Count} items {vm.PublicEventCategories.Sum(g => g.Count)}");
            var lv = (ListView)((Grid)((ContentPage)phone.Page).Content).Children[1];
            ITemplatedItemsList<Cell> t = lv.TemplatedItems; _out.WriteLine($"templated {t.Count} g0 {t.GetGroup(0).Count}");
            _out.WriteLine(phone.Text);
            phone.Tap("Markets");
            _out.WriteLine($"templated {t.Count} g0 {t.GetGroup(0).Count}");
            _out.WriteLine(phone.Text);
            phone.Tap("Sport");
            _out.WriteLine(phone.Text);
            phone.Back();
            _out.WriteLine(phone.Text);
        }
    }
}
