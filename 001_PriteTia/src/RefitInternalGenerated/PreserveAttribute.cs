/*
 * Declares an internal Preserve attribute for types and members; a linker that honours attributes
 * by this name keeps the marked code even when it looks unused.
 */
using System.Diagnostics.CodeAnalysis;

namespace PriteTia.RefitInternalGenerated
{
    [ExcludeFromCodeCoverage]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Delegate | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Event | global::System.AttributeTargets.Field | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Struct)]
    sealed class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// AllMembers keeps every member of a marked type; Conditional keeps code only if its type
        /// is kept.
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}
