using Xamarin.Forms;

namespace PriteTia.CustomEffects
{
    /// <summary>
    /// The search bar look, resolved to each platform's "PriteTia.SearchBarEffect".
    /// </summary>
    public class SearchBarEffect : RoutingEffect
    {
        public SearchBarEffect() : base("PriteTia.SearchBarEffect")
        {
        }
    }
}
