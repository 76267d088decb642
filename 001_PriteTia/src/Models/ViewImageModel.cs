/*
 * Images for a viewer plus the index of the selected one.
 */
using Xamarin.Forms;

namespace PriteTia.Models
{
    public class ViewImageModel
    {
        public ImageSource[] Images { get; set; }
        public int SelectedIndex { get; set; }
    }
}
