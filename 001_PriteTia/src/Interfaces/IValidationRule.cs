/*
 * A rule that checks a value and holds its failure message.
 */
namespace PriteTia.Interfaces
{
    public interface IValidationRule<in T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
