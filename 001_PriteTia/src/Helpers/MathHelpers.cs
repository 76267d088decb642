using System;

namespace PriteTia.Helpers
{
    public static class MathHelpers
    {
        /// <summary>
        /// Cuts a coordinate to four decimal places (about 11 m), so nearby map boxes share a cache
        /// key; for example -16.91869 gives -16.9186. It is cut as a decimal: the double product of
        /// -16.9016 and 10000 is -169015.99999..., which would give -16.9015.
        /// </summary>
        public static double TruncateNumber(double value)
        {
            return (double)(Math.Truncate((decimal)value * 10000) / 10000);
        }
    }
}
