/*
 * Pairs a value with a list of IValidationRule<T> and tracks whether it has been touched.
 * Assigning Value does not validate; callers run Validate, which checks every rule and collects
 * the messages of the failures. Reset returns the value to its default and clears all state.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;
using PriteTia.Interfaces;

namespace PriteTia.Validation
{
    /// <summary>
    /// A form value with its rules. It stays pristine until it is validated or assigned; Errors
    /// holds the messages of the rules the last Validate found broken.
    /// </summary>
    public class ValidatableObject<T> : MvxNotifyPropertyChanged, IValidity
    {
        private T _value;
        /// <summary>
        /// Starts valid, so an untouched field shows no errors before the first Validate.
        /// </summary>
        private bool _isValid = true;
        private bool _isPristine = true;
        private List<string> _errors = new List<string>();

        public List<IValidationRule<T>> Validations { get; } = new List<IValidationRule<T>>();

        public T Value
        {
            get => _value;
            set
            {
                SetProperty(ref _value, value);
                // Any assignment marks the value as touched, even the same value or one made in an
                // object initializer. FeedbackPageViewModel's Email, for example, is never
                // pristine.
                IsPristine = false;
            }
        }

        public bool IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        public bool IsPristine
        {
            get => _isPristine;
            set => SetProperty(ref _isPristine, value);
        }

        public List<string> Errors
        {
            get => _errors;
            set => SetProperty(ref _errors, value);
        }

        public bool Validate()
        {
            // Every rule runs, not just until the first failure, and messages are not
            // de-duplicated. An overlong, malformed email in FeedbackPageViewModel fails EmailRule
            // and MaxLengthRule and gets the same invalid message twice.
            Errors = Validations.Where(rule => !rule.Check(Value)).Select(rule => rule.ValidationMessage).ToList();
            IsValid = !Errors.Any();
            IsPristine = false;
            return IsValid;
        }

        public void Reset()
        {
            // Writes the field directly so the Value setter's IsPristine = false is bypassed. The
            // name is passed so a change notification for Value is still raised.
            SetProperty(ref _value, default, nameof(Value));
            Errors = new List<string>();
            IsValid = true;
            IsPristine = true;
        }
    }
}
