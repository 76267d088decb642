// Kept by hand, as no Android build runs here: the ids of the resources in Resources/ (drawable, layout, string,
// style), numbered the way aapt numbers them (type 0x7Fxx, entries in name order). Add an entry here with each new resource.
#pragma warning disable 1591

namespace PriteTia.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            // resource value: 0x7F020000
            public const int icon = 2130837504;

            // resource value: 0x7F020001
            public const int large_icon = 2130837505;

            // resource value: 0x7F020002
            public const int small_icon = 2130837506;
        }

        public partial class Layout
        {
            // resource value: 0x7F030000
            public const int Tabbar = 2130903040;

            // resource value: 0x7F030001
            public const int Toolbar = 2130903041;
        }

        public partial class String
        {
            // resource value: 0x7F040000
            public const int default_notification_channel_id = 2130968576;

            // resource value: 0x7F040001
            public const int default_notification_channel_name = 2130968577;
        }

        public partial class Style
        {
            // resource value: 0x7F050000
            public const int MyTheme_Main = 2131034112;

            // resource value: 0x7F050001
            public const int MyTheme_Splash = 2131034113;
        }
    }
}
#pragma warning restore 1591
