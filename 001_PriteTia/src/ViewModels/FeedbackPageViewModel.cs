/*
 * Builds the feedback form. Email is a ValidatableObject filled from the saved FeedbackEmail and
 * given three rules, and ValidateEmailCommand lets the view validate it on demand.
 * SubmitFormCommand checks the form and saves the email to settings. It then shows the loading
 * dialog, sends the message through IApiService.CreateFeedback and keeps the result in
 * FeedbackSubmitted. A true result blocks any further submissions.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Interfaces;
using PriteTia.Models.DTO;
using PriteTia.Validation;

namespace PriteTia.ViewModels
{
    /// <summary>
    /// Feedback to council: an email address (validated as on the report page) and a message. The
    /// email is remembered for next time.
    /// </summary>
    public class FeedbackPageViewModel : BaseViewModel
    {
        private readonly IApiService _apiService;
        private readonly IHelperSettings _helperSettings;
        private readonly ILoadingDialogService _loadingDialogService;
        private bool _feedbackSubmitted;
        private string _text;

        public FeedbackPageViewModel(IApiService apiService, IHelperSettings helperSettings, ILoadingDialogService loadingDialogService, IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _apiService = apiService;
            _helperSettings = helperSettings;
            _loadingDialogService = loadingDialogService;

            // Set through Value, so Email starts as not pristine. A previously saved address
            // appears as soon as the page opens.
            Email = new ValidatableObject<string> { Value = _helperSettings.FeedbackEmail };
            Email.Validations.Add(new IsNotNullOrWhiteSpaceRule<string> { ValidationMessage = Copy.ReportAProblem_Validation_EmailRequired });
            Email.Validations.Add(new EmailRule<string> { ValidationMessage = Copy.ReportAProblem_Validation_EmailInvalid });
            // Over 255 characters reuses the invalid-email message rather than a length-specific
            // one.
            Email.Validations.Add(new MaxLengthRule<string>(255) { ValidationMessage = Copy.ReportAProblem_Validation_EmailInvalid });

            // The boolean result is discarded; the view reads Email.IsValid and Email.Errors
            // instead.
            ValidateEmailCommand = new MvxCommand(() => Email.Validate());
            SubmitFormCommand = new MvxAsyncCommand(SubmitForm);
        }

        public ValidatableObject<string> Email { get; }

        public string Text
        {
            get => _text;
            set => Set(ref _text, value);
        }

        public bool FeedbackSubmitted
        {
            get => _feedbackSubmitted;
            set => Set(ref _feedbackSubmitted, value);
        }

        public IMvxCommand ValidateEmailCommand { get; }

        public IMvxAsyncCommand SubmitFormCommand { get; }

        /// <summary>
        /// Sends nothing while the email is invalid or the message is blank.
        /// </summary>
        private async Task SubmitForm()
        {
            // Once submitted, the check short-circuits before Validate runs. Otherwise Validate
            // always runs and updates the errors, even when the message text is blank. A blank
            // message sets no error of its own.
            if (FeedbackSubmitted || !Email.Validate() || string.IsNullOrWhiteSpace(Text))
            {
                return;
            }

            // Saved before the request, so the address is kept even if sending fails.
            _helperSettings.FeedbackEmail = Email.Value;
            _loadingDialogService.Show(this);
            // A false result leaves FeedbackSubmitted false, so the same form can be submitted
            // again.
            FeedbackSubmitted = await _apiService.CreateFeedback(new FeedbackMessage { Email = Email.Value, Message = Text });
            _loadingDialogService.Hide(this);
        }
    }
}
