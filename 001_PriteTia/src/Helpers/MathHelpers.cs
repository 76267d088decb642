using System;

namespace PriteTia.Helpers
{
    public static class MathHelpers
    {
        /// <summary>
        /// Cuts a coordinate to four decimal places (about 11 m), so nearby map boxes share a cache
        /// key; for example -16.91869 gives -16.9186.
        /// </summary>
        public static double TruncateNumber(double value)
        {
            return Math.Truncate(value * 10000) / 10000;
        }
    }
}
