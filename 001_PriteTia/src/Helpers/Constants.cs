/*
 * Shared compile-time values: two bin ids, a default category colour and darkening amount, the
 * default map zoom and the dark-mode image suffix.
 */
namespace PriteTia.Helpers
{
    public static class Constants
    {
        public const int GeneralBinId = 1;
        public const int RecycleBinId = 2;

        public const string DefaultCategoryColorHex = "#005a94";
        public const float DefaultDarkerColorCorrection = 75f;

        public const double DefaultGoogleMapsCameraZoom = 13;

        public const string ImageSuffixDarkMode = "_Dark";
    }
}
