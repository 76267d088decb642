/*
 * Registers an Android platform effect named "SearchBarEffect" in the "PriteTia" resolution group,
 * so shared code resolves it as "PriteTia.SearchBarEffect".
 */
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ResolutionGroupName("PriteTia")]
[assembly: Xamarin.Forms.ExportEffect(typeof(PriteTia.Droid.CustomEffects.SearchBarEffect), "SearchBarEffect")]

namespace PriteTia.Droid.CustomEffects
{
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
