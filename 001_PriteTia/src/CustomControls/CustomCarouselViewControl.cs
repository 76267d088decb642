using Xamarin.Forms;

namespace PriteTia.CustomControls
{
    /// <summary>
    /// Adds no members or behaviour to CarouselView.
    /// </summary>
    public class CustomCarouselViewControl : CarouselView
    {
        public CustomCarouselViewControl()
        {
        }
    }
}
