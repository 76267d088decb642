/*
 * Code-behind for a resource dictionary whose entries are defined in its paired, compiled XAML
 * markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            // Loads the entries from the XAML markup into this dictionary.
            InitializeComponent();
        }
    }
}
