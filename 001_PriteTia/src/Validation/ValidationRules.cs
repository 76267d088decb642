using System.Text.RegularExpressions;
using PriteTia.Interfaces;
using PriteTia.Models;

namespace PriteTia.Validation
{
    /// <summary>
    /// Broken by null, empty or blank text.
    /// </summary>
    public class IsNotNullOrWhiteSpaceRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value) => !string.IsNullOrWhiteSpace(value?.ToString());
    }

    /// <summary>
    /// Names may hold letters, spaces, apostrophes, hyphens and dots only.
    /// </summary>
    public class NoSpecialCharacterRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value) => Regex.IsMatch(value?.ToString() ?? string.Empty, @"^[\p{L}\p{M}\s'.-]*$");
    }

    public class MaxLengthRule<T> : IValidationRule<T>
    {
        private readonly int _maxLength;

        public MaxLengthRule(int maxLength)
        {
            _maxLength = maxLength;
        }

        public string ValidationMessage { get; set; }

        public bool Check(T value) => (value?.ToString() ?? string.Empty).Length <= _maxLength;
    }

    /// <summary>
    /// One "@" with text before it and a dotted domain after it.
    /// </summary>
    public class EmailRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value) => Regex.IsMatch(value?.ToString()?.Trim() ?? string.Empty, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    /// <summary>
    /// A report needs a chosen category.
    /// </summary>
    public class ReportAProblemCategoryRule : IValidationRule<ReportAProblem>
    {
        public string ValidationMessage { get; set; }

        public bool Check(ReportAProblem value) => value != null;
    }
}
