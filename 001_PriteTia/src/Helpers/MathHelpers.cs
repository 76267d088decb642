using System;

namespace PriteTia.Helpers
{
    public static class MathHelpers
    {
        /// <summary>
        /// Cuts a coordinate to four decimal places (about 11 m), so nearby map boxes share a cache
        /// key; for example -16.91869 gives -16.9186. Cut as a decimal, so that -16.9016 stays -16.9016
        /// where the binary double would give -169015.99999...
        /// </summary>
        public static double TruncateNumber(double value)
        {
            return (double)(Math.Truncate((decimal)value * 10000) / 10000);
        }
    }
}
