/*
 * Holds a chosen report location and whether it is complete.
 */
using System;

namespace PriteTia.Models
{
    public class EnterReportAddressModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public string Address { get; set; }

        public bool IsValid
        {
            // Valid only with a non-empty address and both coordinates nonzero, so a latitude of
            // exactly 0 counts as unset.
            get { return !Latitude.Equals(0) && !Longitude.Equals(0) && !string.IsNullOrEmpty(Address); }
        }
    }
}
