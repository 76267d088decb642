/*
 * Holds one address with coordinates and a bin notification flag, trims the postcode when it is
 * set, and builds a one-line display string from its parts each time it is read. Equality is by
 * value: Equals, GetHashCode and the == and != operators use the same seven stored values, so
 * equal instances also hash alike.
 */
using System;

namespace PriteTia.Models
{
    public class Address
    {
        public string AddressId { get; set; }

        private string _postalCode;
        public string Postcode
        {
            get => _postalCode;
            // Keeps only the text before the first '.', so "3053.0" becomes "3053"; null or
            // whitespace is stored unchanged.
            set => _postalCode = string.IsNullOrWhiteSpace(value) ? value : value.Split('.')[0];
        }
        public string StreetAddress { get; set; }
        public string Suburb { get; set; }
        public string CompleteAddress => GetAddress(StreetAddress, Suburb, Postcode);
        public double Lat { get; set; }
        public double Lon { get; set; }
        public bool BinNotificationAvailable { get; set; }

        /// <summary>
        /// Skips empty parts and adds a separator only after earlier text, so ("1 Main St",
        /// "Carlton", "3053") gives "1 Main St, Carlton 3053" and (null, "Carlton", null) gives
        /// "Carlton".
        /// </summary>
        private string GetAddress(string streetAddress, string suburb, string postcode)
        {
            var address = string.Empty;

            if (!string.IsNullOrEmpty(streetAddress))
            {
                address = streetAddress;
            }
            if (!string.IsNullOrEmpty(suburb))
            {
                address = address+(string.IsNullOrWhiteSpace(address) ? string.Empty : ", ")+ suburb;
            }
            if (!string.IsNullOrEmpty(postcode))
            {
                address = address+(string.IsNullOrWhiteSpace(address) ? string.Empty : " ")+ postcode;
            }

            return address;
        }
        protected bool Equals(Address other)
        {
            return string.Equals(_postalCode, other._postalCode) && string.Equals(AddressId, other.AddressId) && Lat.Equals(other.Lat) && Lon.Equals(other.Lon) && string.Equals(StreetAddress, other.StreetAddress) && string.Equals(Suburb, other.Suburb) && BinNotificationAvailable == other.BinNotificationAvailable;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact runtime type, so an instance of a subclass never equals a plain
            // Address.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((Address) obj);
        }

        public override int GetHashCode()
        {
            // Overflow from multiplying by 397 wraps instead of throwing.
            unchecked
            {
                var hashCode = (_postalCode != null ? _postalCode.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (AddressId != null ? AddressId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Lat.GetHashCode();
                hashCode = (hashCode * 397) ^ Lon.GetHashCode();
                hashCode = (hashCode * 397) ^ (StreetAddress != null ? StreetAddress.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Suburb != null ? Suburb.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ BinNotificationAvailable.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(Address left, Address right)
        {
            // Two arguments select the static object.Equals, which returns true when both sides
            // are null, false when only one is, and otherwise calls the override.
            return Equals(left, right);
        }

        public static bool operator !=(Address left, Address right)
        {
            return !Equals(left, right);
        }
    }
}
