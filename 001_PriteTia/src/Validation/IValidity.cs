/*
 * Tracks whether input is valid and still pristine, and can reset both.
 */
namespace PriteTia.Validation
{
    public interface IValidity
    {
        bool IsValid { get; set; }
        bool IsPristine { get; set; }
        void Reset();
    }
}
