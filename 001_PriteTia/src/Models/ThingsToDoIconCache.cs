/*
 * Dictionary of unselected and selected pin image bytes, keyed by icon name and colour. Key is
 * immutable and compares both strings ordinally while ignoring case, and its hash is built the
 * same way, so lookups match regardless of letter case.
 */
using System.Collections.Generic;
using PriteTia.Helpers;
using Xamarin.Forms;

namespace PriteTia.Models
{
    public class ThingsToDoIconCache : Dictionary<ThingsToDoIconCache.Key, ThingsToDoIconCache.Value>
    {
        public class Key
        {
            public Key(string iconName, string iconColour)
            {
                IconName = iconName;
                IconColour = iconColour;
            }

            /// <summary>
            /// Converts the colour with the ToHtmlColor helper, so this key matches a string-built
            /// key only if that string has the same text, case aside.
            /// </summary>
            public Key(string iconName, Color iconColour)
            {
                IconName = iconName;
                IconColour = iconColour.ToHtmlColor();
            }

            protected bool Equals(Key other)
            {
                return string.Equals(IconName, other.IconName, System.StringComparison.OrdinalIgnoreCase) && string.Equals(IconColour, other.IconColour, System.StringComparison.OrdinalIgnoreCase);
            }

            /// <inheritdoc />
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                // Instances of different runtime types are never equal, even when their strings
                // match.
                if (obj.GetType() != this.GetType()) return false;
                return Equals((Key) obj);
            }

            /// <inheritdoc />
            public override int GetHashCode()
            {
                unchecked
                {
                    // Uses the same case-insensitive comparer as Equals so that equal keys share a
                    // hash. A null part contributes 0.
                    return ((IconName != null ? System.StringComparer.OrdinalIgnoreCase.GetHashCode(IconName) : 0) * 397) ^ (IconColour != null ? System.StringComparer.OrdinalIgnoreCase.GetHashCode(IconColour) : 0);
                }
            }

            public string IconName { get; }
            public string IconColour { get; }
            /// <summary>
            /// Key with a null name and colour, equal to any other key built from two nulls.
            /// </summary>
            public static readonly Key Default = new Key(null, (string)null);
        }

        public class Value
        {
            public Value(byte[] unselectedPinImageBytes, byte[] selectedPinImageBytes)
            {
                UnselectedPinImageBytes = unselectedPinImageBytes;
                SelectedPinImageBytes = selectedPinImageBytes;
            }

            public byte[] UnselectedPinImageBytes { get; }
            public byte[] SelectedPinImageBytes { get; }
        }
    }
}
