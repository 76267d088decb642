using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriteTia.CustomControls
{
    /// <summary>
    /// A CarouselView with a ScrollTo by index that also sets Position.
    /// </summary>
    public class CustomCarouselViewControl : CarouselView
    {
        public CustomCarouselViewControl()
        {
        }

        /// <summary>
        /// Moves to the item at the index; the task completes once Position holds it.
        /// </summary>
        public Task ScrollTo(int index, bool animate = true)
        {
            ScrollTo(index, -1, ScrollToPosition.Center, animate);
            Position = index;
            return Task.CompletedTask;
        }
    }
}
