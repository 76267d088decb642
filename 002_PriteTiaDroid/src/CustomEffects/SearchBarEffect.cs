using Xamarin.Forms.Platform.Android;

namespace PriteTia.Droid.CustomEffects
{
    /// <summary>
    /// This attaches nothing and detaches nothing, so applying it changes no visuals.
    /// </summary>
    class SearchBarEffect : PlatformEffect
    {
        protected override void OnAttached()
        {

        }

        protected override void OnDetached()
        {

        }
    }
}
