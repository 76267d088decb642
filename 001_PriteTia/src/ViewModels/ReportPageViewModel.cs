/*
 * Drives a problem-report form that gathers an address chosen on a separate page, a name, an
 * email, a category, a comment and photos, then posts them as a Report through the API service.
 * The framework calls Prepare with the page model and then Initialize, which loads categories only
 * once; ViewAppearing and ViewDestroy replace the map, category and preview commands with fresh
 * instances, so those commands stay null until the view first appears. Each Validate helper checks
 * one field and then refreshes CanSubmitForm and the submit command's can-execute state. The
 * Images collection is shared by the photo flow, the preview flow and submission: slot 0 holds an
 * add-photo or limit tile, and photos follow it. Submitting stores name, email and phone in helper
 * settings, and a successful API call clears the form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PriteTia.Validation;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Messaging;
using System.ComponentModel;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using PriteTia.Messages;
using PriteTia.Models;
using Xamarin.Forms.GoogleMaps;
using PriteTia.Interfaces;
using MvvmCross.Navigation;
using MvvmCross.Logging;
using System.Collections.ObjectModel;
using PriteTia.Exceptions;
using PriteTia.Helpers;
using Plugin.Permissions;
using MvvmCross.ViewModels;
using ReactiveUI.SourceGenerators;

namespace PriteTia.ViewModels
{
    public partial class ReportPageViewModel : MvxReactiveViewModel<ReportPageModel, object>
    {
        /// <summary>
        /// Injected services are held for the life of the view model; several are also passed to
        /// the base class.
        /// </summary>
        private readonly IApiService _apiService;
        private readonly ISoundService _soundService;
        private readonly Acr.UserDialogs.IUserDialogs _userDialogs;
        private readonly ILoadingDialogService _loadingDialogService;
        private readonly IAppStateService _appStateService;
        private readonly IMvxMessenger _messenger;
        private readonly ILocationService _locationService;
        private readonly IEntryFocusHandler _entryFocusHandler;
        private readonly IPhoneCallTask _phoneCallTask;
        private readonly IPermissions _permissions;
        private readonly IHelperSettings _helperSettings;
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxLog _mvxLog;

        /// <summary>
        /// Display strings are copied from Copy once per instance. The camera and cancel strings
        /// are also compared against the action-sheet result, so the buttons and the comparisons
        /// always use the same text.
        /// </summary>
        private readonly string _textActionSheetTitle = Copy.ReportAProblem_ActionSheet_Title;
        private readonly string _textActionSheetCancel = Copy.Cancel;
        private readonly string _textActionSheetCamera = Copy.Camera;
        private readonly string _textActionSheetGallery = Copy.Gallery;

        /// <summary>
        /// Each of these messages is attached to a validation rule in SetupFormFields; name and
        /// email use one invalid message for both the character rule and the length rule.
        /// </summary>
        private readonly string _textValidationAddressRequired = Copy.ReportAProblem_Validation_LocationRequired;
        private readonly string _textValidationNameRequired = Copy.ReportAProblem_Validation_NameRequired;
        private readonly string _textValidationNameInvalid = Copy.ReportAProblem_Validation_NameInvalid;
        private readonly string _textValidationEmailRequired = Copy.ReportAProblem_Validation_EmailRequired;
        private readonly string _textValidationEmailInvalid = Copy.ReportAProblem_Validation_EmailInvalid;
        private readonly string _textValidationCategoryRequired = Copy.ReportAProblem_Validation_CategoryRequired;
        private readonly string _textValidationCommentRequired = Copy.ReportAProblem_Validation_CommentRequired;
        private readonly string _textMessageSupportedImageFiles = Copy.ReportAProblem_Message_OnlyJpgOrPngAllowed;
        private readonly string _textMessageReachedPhotoLimit = Copy.ReportAProblem_Message_ReachedPhotoLimit;
        /// <summary>
        /// The platform is checked once, at construction: Android gets the storage wording and
        /// other platforms get the photos wording. CheckMediaPermissionsForAndroid and
        /// CheckMediaPermissionsForiOsGallery both show this text.
        /// </summary>
        private readonly string _textMessageGalleryPermissionRequired = Device.RuntimePlatform == Device.Android ? Copy.ReportAProblem_Message_StoragePermissionRequired : Copy.ReportAProblem_Message_PhotosPermissionRequired;
        private readonly string _textMessageCameraPermissionRequired = Copy.ReportAProblem_Message_CameraPermissionRequired;
        private readonly string _textMessageBothCameraAndStoragePermissionsRequired = Copy.ReportAProblem_Message_BothCameraAndStoragePermissionsRequired;
        private readonly string _textErrorUnknownTitle = Copy.ErrorUnknownTitle;
        private readonly string _textErrorUnknownMessage = Copy.ErrorUnknownMsg;

        /// <summary>
        /// Tile kept at index 0 of Images while more photos can be added; it is matched by
        /// reference when building the report and when swapping tiles.
        /// </summary>
        private readonly GalleryImage _galleryImageAddToGallery;
        /// <summary>
        /// Tile that replaces the add tile once Images reaches four entries; its LimitText is
        /// filled in Prepare, not in the constructor.
        /// </summary>
        private readonly GalleryImage _galleryImagePhotoLimitReached;

        /// <summary>
        /// Compared byte for byte with the first eight bytes of a picked file in HasValidPngHeader.
        /// </summary>
        private static readonly byte[] PngHeader = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };
        /// <summary>
        /// Entries are lowercase because GetFileExtension lowercases what it returns, so Contains
        /// needs no case-insensitive comparer.
        /// </summary>
        private static readonly string[] SupportedImageFileExtensions = new[] { ".jpg", ".jpeg", ".png", ".heic" };

        /// <summary>
        /// Every validatable field, in the order it was added; ResetForm calls Reset on each one
        /// after a successful submission.
        /// </summary>
        private readonly List<IValidity> _form;

        private CameraUpdate _initialLocation;
        private MapSpan _currentMapSpan;
        private List<Pin> _mapPins;
        private bool _isSubmitting;
        private bool _showSubmitToolbarItem;
        private bool _isImageVisible;

        /// <summary>
        /// Starts true so the camera placeholder shows before any photo exists.
        /// </summary>
        private bool _isCameraVisible = true;

        private ReportPageModel _model;

        /// <summary>
        /// Set after the first Initialize so categories are not fetched again when Initialize runs
        /// a second time.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Coordinates of the chosen address, set only through SetSelectedAddress and sent with the
        /// report.
        /// </summary>
        private double _lat;
        private double _lon;

        private ValidatableObject<string> _address;
        private ValidatableObject<string> _name;
        private ValidatableObject<string> _email;
        private ValidatableObject<string> _comment;
        private ValidatableObject<ReportAProblem> _category;
        /// <summary>
        /// Set in the constructor from the media plugin's capabilities; nothing in this class sets
        /// it afterwards.
        /// </summary>
        private bool _canDisplayGallery;
        private ObservableCollection<GalleryImage> _images;
        private ImageSource _previewImage;
        private bool _isvalidate;
        /// <summary>
        /// The map, category and preview commands back these fields; they are created in the Cancel
        /// helpers rather than in the constructor.
        /// </summary>
        private IMvxAsyncCommand _searchCategoryCommand;
        private IMvxAsyncCommand<Position> _mapClickedCommand;
        private IMvxAsyncCommand<Guid> _previewImageCommand;
        /// <summary>
        /// Empty unless helper settings held a number, which SetupFormFields copies in.
        /// </summary>
        private string _phoneNumber = string.Empty;

        public ReportPageViewModel(IApiService apiService,
                                   ISoundService soundService,
                                   Acr.UserDialogs.IUserDialogs userDialogs,
                                   ILoadingDialogService loadingDialogService,
                                   IAppStateService appStateService,
                                   IMvxMessenger messenger,
                                   ILocationService locationService,
                                   IEntryFocusHandler entryFocusHandler,
                                   IPhoneCallTask phoneCallTask,
                                   IPermissions permissions,
                                   IStatusBarService statusBarService,
                                   INetworkService networkService,
                                   IHelperSettings helperSettings,
                                   IMvxNavigationService navigationService,
                                   IMvxLog mvxLog)
            : base(statusBarService,
                   networkService,
                   navigationService,
                   mvxLog)
        {
            _apiService = apiService;
            _soundService = soundService;
            _userDialogs = userDialogs;
            _loadingDialogService = loadingDialogService;
            _appStateService = appStateService;
            _messenger = messenger;
            _locationService = locationService;
            _entryFocusHandler = entryFocusHandler;
            _phoneCallTask = phoneCallTask;
            _permissions = permissions;
            _helperSettings = helperSettings;
            _navigationService = navigationService;
            _mvxLog = mvxLog;

            // Add-photo tile drawn from app resources; OrgImage is null because it never becomes a
            // report file.
            _galleryImageAddToGallery = new GalleryImage
            {
                Name = string.Empty,
                ImageCode = (string)ResourceHelper.GetResourceValue("Camera"),
                LimitText = Copy.AddPhotoLabel,
                OrgImage = null,
                Backgroundcolor = (Color)ResourceHelper.GetResourceValue("ReportAProblemCameraIconBackground")
            };

            // Limit tile with a fixed grey background; its text starts empty and Prepare fills it.
            _galleryImagePhotoLimitReached = new GalleryImage
            {
                Name = string.Empty,
                ImageCode = (string)ResourceHelper.GetResourceValue("CameraOff"),
                OrgImage = null,
                LimitText = string.Empty,
                Backgroundcolor = Color.FromHex("#838383")
            };

            // Starts empty; ExecuteCameraCommand adds the add tile before the first photo.
            _images = new ObservableCollection<GalleryImage>();

            // && binds tighter than ||, so this is true when the camera is available and can take
            // photos, or when picking from the gallery is supported on its own.
            _canDisplayGallery =
                CrossMedia.Current.IsCameraAvailable &&
                CrossMedia.Current.IsTakePhotoSupported ||
                CrossMedia.Current.IsPickPhotoSupported;

            // Cleared so CanSubmitForm can become true; ProcessSubmission sets it after a
            // successful API call.
            ReportSubmitted = false;
            _showSubmitToolbarItem = true;

            // Must exist before SetupFormFields, which appends each field to it.
            _form = new List<IValidity>();

            SetupFormFields();

            // The can-execute check repeats the guard inside ExecuteCouncilEmergencyPhoneCommand,
            // so a blank number or a device that can't call leaves the command disabled.
            CouncilEmergencyPhoneCommand = new MvxCommand<string>(ExecuteCouncilEmergencyPhoneCommand, phoneNumber => !string.IsNullOrWhiteSpace(phoneNumber) && _phoneCallTask.CanMakePhoneCall);
            HandleFocusedCommand = new MvxCommand(HandleFocused);
            HandleUnfocusedCommand = new MvxCommand(HandleUnfocused);
            ValidateNameCommand = new MvxCommand(() => { ValidateName(); });
            ValidateEmailCommand = new MvxCommand(() => { ValidateEmail(); });
            ValidateCommentCommand = new MvxCommand(() => { ValidateComment(); });
            // CanExecuteCameraCommand is re-read on each can-execute query. It does not look at
            // how many photos are held.
            CameraCommand = new MvxAsyncCommand(async () => await ExecuteCameraCommand(), () => CanExecuteCameraCommand);
            // Uses a Xamarin.Forms Command so the Validate helpers can call ChangeCanExecute; the
            // submit work runs inside the base class's NavigateImpl.
            SubmitFormCommand = new Command(async () => await NavigateImpl(ExecuteSubmitFormCommand), () => CanSubmitForm);
            // Until Prepare or the address page supplies a location, the map opens on the location
            // service's default position at the app's default zoom.
            InitialLocation = CameraUpdateFactory.NewPositionZoom(_locationService.DefaultMapPosition, Constants.DefaultGoogleMapsCameraZoom);
            CurrentMapSpan = _locationService.GetMapSpanForPosition(_locationService.DefaultMapPosition, 1d);
        }

        /// <summary>
        /// Builds the five validated fields, prefills name, email and phone from earlier
        /// submissions, and registers the fields in _form in the order address, name, email,
        /// category, comment.
        /// </summary>
        private void SetupFormFields()
        {
            _address = new ValidatableObject<string>();
            _address.Validations.Add(new IsNotNullOrWhiteSpaceRule<string> { ValidationMessage = _textValidationAddressRequired });
            _form.Add(_address);

            _name = new ValidatableObject<string>();

            // Whitespace-only stored values are skipped, so the field stays at its default value.
            if (!string.IsNullOrWhiteSpace(_helperSettings.ReportAProblemName))
            {
                _name.Value = _helperSettings.ReportAProblemName;
            }

            // Rules are added in the order they should be checked; both the special-character rule
            // and the 100-character limit show the same invalid-name message.
            _name.Validations.Add(new IsNotNullOrWhiteSpaceRule<string> { ValidationMessage = _textValidationNameRequired });
            _name.Validations.Add(new NoSpecialCharacterRule<string> { ValidationMessage = _textValidationNameInvalid });
            _name.Validations.Add(new MaxLengthRule<string>(100) { ValidationMessage = _textValidationNameInvalid });
            _form.Add(_name);

            _email = new ValidatableObject<string>();

            if (!string.IsNullOrWhiteSpace(_helperSettings.ReportAProblemEmail))
            {
                _email.Value = _helperSettings.ReportAProblemEmail;
            }

            _email.Validations.Add(new IsNotNullOrWhiteSpaceRule<string> { ValidationMessage = _textValidationEmailRequired });
            _email.Validations.Add(new EmailRule<string> { ValidationMessage = _textValidationEmailInvalid });
            // Emails are limited to 255 characters, with the same message as a badly formed
            // address.
            _email.Validations.Add(new MaxLengthRule<string>(255) { ValidationMessage = _textValidationEmailInvalid });
            _form.Add(_email);

            _category = new ValidatableObject<ReportAProblem>();
            // Category uses its own rule type because its value is a ReportAProblem object rather
            // than a string.
            _category.Validations.Add(new ReportAProblemCategoryRule { ValidationMessage = _textValidationCategoryRequired });
            _form.Add(_category);

            _comment = new ValidatableObject<string>();
            _comment.Validations.Add(new IsNotNullOrWhiteSpaceRule<string> { ValidationMessage = _textValidationCommentRequired });
            _form.Add(_comment);

            // The phone number is not validated and is not in _form, so ResetForm leaves it as it
            // is.
            if (!string.IsNullOrWhiteSpace(_helperSettings.ReportAProblemPhoneNumber))
            {
                _phoneNumber = _helperSettings.ReportAProblemPhoneNumber;
            }
        }

        /// <summary>
        /// The command's can-execute already checks the same two conditions; the check is repeated
        /// here so a direct call with a blank number does nothing.
        /// </summary>
        private void ExecuteCouncilEmergencyPhoneCommand(string phoneNumber)
        {
            if (!string.IsNullOrWhiteSpace(phoneNumber) && _phoneCallTask.CanMakePhoneCall)
            {
                _phoneCallTask.MakePhoneCall(phoneNumber);
            }
        }

        /// <summary>
        /// Focus handling is passed entirely to the injected entry focus handler.
        /// </summary>
        private void HandleFocused()
        {
            _entryFocusHandler.HandleFocused();
        }

        private void HandleUnfocused()
        {
            _entryFocusHandler.HandleUnfocused();
        }

        /// <summary>
        /// Runs the field validators in the order address, name, email, category, comment and stops
        /// at the first that fails, so later fields are not re-validated on that pass.
        /// </summary>
        private bool ValidateForm()
        {
            return ValidateAddress() &&
                   ValidateName() &&
                   ValidateEmail() &&
                   ValidateCategory() &&
                   ValidateComment();
        }

        /// <summary>
        /// Each Validate helper follows the same pattern: validate one field, then tell the view
        /// that CanSubmitForm may have changed and refresh the submit command's enabled state.
        /// </summary>
        private bool ValidateAddress()
        {
            var result = _address.Validate();

            // Without these two calls the submit button would keep its old enabled state after the
            // field changes.
            RaisePropertyChanged(nameof(CanSubmitForm));
            SubmitFormCommand.ChangeCanExecute();

            return result;
        }

        private bool ValidateName()
        {
            var result = _name.Validate();

            RaisePropertyChanged(nameof(CanSubmitForm));
            SubmitFormCommand.ChangeCanExecute();

            return result;
        }

        private bool ValidateEmail()
        {
            var result = _email.Validate();

            RaisePropertyChanged(nameof(CanSubmitForm));
            SubmitFormCommand.ChangeCanExecute();

            return result;
        }

        private bool ValidateCategory()
        {
            var result = _category.Validate();

            RaisePropertyChanged(nameof(CanSubmitForm));
            SubmitFormCommand.ChangeCanExecute();

            return result;
        }

        private bool ValidateComment()
        {
            var result = _comment.Validate();

            RaisePropertyChanged(nameof(CanSubmitForm));
            SubmitFormCommand.ChangeCanExecute();

            return result;
        }

        /// <summary>
        /// A field counts only when it is valid and no longer pristine, so the form stays
        /// unsubmittable until every field has been touched, even if the prefilled name and email
        /// would pass their rules.
        /// </summary>
        private bool IsFormValid()
        {
            return !Address.IsPristine &&
                   Address.IsValid &&
                   !Name.IsPristine &&
                   Name.IsValid &&
                   !Email.IsPristine &&
                   Email.IsValid &&
                   !Comment.IsPristine &&
                   Comment.IsValid &&
                   !Category.IsPristine &&
                   Category.IsValid;
        }

        /// <summary>
        /// Runs before Initialize. It keeps the page model and, when the model carries an address
        /// description, fills and validates the address and centres the map on the model's
        /// coordinates.
        /// </summary>
        public override void Prepare(ReportPageModel model)
        {
            base.Prepare(model);

            Model = model;

            // A blank description leaves the address empty and Lat and Lon at 0.
            if (!string.IsNullOrWhiteSpace(Model.AddressDescription))
            {
                Address.Value = Model.AddressDescription;
                ValidateAddress();
                SetSelectedAddress(Model.AddressLatitude, Model.AddressLongitude);
            }

            // The limit text is set here rather than in the constructor; it is a per-instance
            // string assigned to the shared limit tile.
            _galleryImagePhotoLimitReached.LimitText = _textMessageReachedPhotoLimit;
        }

        /// <summary>
        /// Loads categories and may show the current category's extra information, both only on the
        /// first call; it also makes sure a map span exists.
        /// </summary>
        public override async Task Initialize()
        {
            if (!Loaded)
            {

                Categories = await _appStateService.GetCategories();

                // On the first load Category.Value is normally still null, so this alert appears
                // only if a category was already chosen.
                if (Category.Value?.AdditionalInfo != null)
                {
                    await _userDialogs.AlertAsync(Category.Value.AdditionalInfo, null, null);
                }

                Loaded = true;
            }

            // CurrentMapSpan is set in the constructor; this fallback covers a view that has set
            // it back to null.
            if (CurrentMapSpan == null)
            {
                CurrentMapSpan = _locationService.GetMapSpanForPosition(_locationService.DefaultMapPosition, 1d);
            }
        }

        /// <summary>
        /// Cancels the running commands before the base teardown; this also creates fresh command
        /// instances.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            CancelRunningCommands();
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Each time the page appears, in-flight map, category and preview commands are cancelled
        /// and rebuilt, and the camera placeholder is restored if there are no images.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            _mvxLog.Debug("ReportPage_Appearing");
            CancelRunningCommands();

            // Count is never negative, so this is the empty-gallery case.
            if (Images.Count <= 0)
            {
                IsCamera = true;
                IsImage = false;
            }

            IsLoading = false;
        }

        public CameraUpdate InitialLocation
        {
            get
            {
                return _initialLocation;
            }
            set
            {
                Set(ref _initialLocation, value);
            }
        }

        public MapSpan CurrentMapSpan
        {
            get
            {
                return _currentMapSpan;
            }
            set
            {
                Set(ref _currentMapSpan, value);
            }
        }

        public List<Pin> MapPins
        {
            get
            {
                return _mapPins;
            }
            set
            {
                Set(ref _mapPins, value);
            }
        }

        /// <summary>
        /// Submission is blocked while a request is in flight, after a successful submit until the
        /// page is recreated, and while any field is pristine or invalid.
        /// </summary>
        public bool CanSubmitForm => !IsSubmitting && !ReportSubmitted && IsFormValid();

        public bool IsSubmitting
        {
            get
            {
                return _isSubmitting;
            }
            set
            {
                Set(ref _isSubmitting, value);
            }
        }

        public bool ShowSubmitToolbarItem
        {
            get
            {
                return _showSubmitToolbarItem;
            }
            set
            {
                Set(ref _showSubmitToolbarItem, value);
            }
        }

        /// <summary>
        /// The generator supplies change notification; ExecuteSearchCategoryCommand fills it from
        /// the chosen category's AdditionalInfo.
        /// </summary>
        [Reactive]
        public partial string AdditionalThankYouNote { get; set; }

        [Reactive]
        public partial bool ReportSubmitted { get; set; }

        /// <summary>
        /// IsCamera and IsImage are always set as opposite pairs, switching the view between the
        /// camera placeholder and the photo strip.
        /// </summary>
        public bool IsCamera
        {
            get
            {
                return _isCameraVisible;
            }
            set
            {
                Set(ref _isCameraVisible, value);
            }
        }

        public bool IsImage
        {
            get
            {
                return _isImageVisible;
            }
            set
            {
                Set(ref _isImageVisible, value);
            }
        }

        public ReportPageModel Model
        {
            get
            {
                return _model;
            }
            private set
            {
                Set(ref _model, value);
            }
        }

        /// <summary>
        /// Filled once by Initialize; ExecuteSearchCategoryCommand reads Categories.ReportAProblem,
        /// so category search needs Initialize to have run.
        /// </summary>
        public Categories Categories { get; set; }

        public bool Loaded
        {
            get
            {
                return _loaded;
            }
            set
            {
                Set(ref _loaded, value);
            }
        }

        /// <summary>
        /// Lat and Lon go into the report and are passed to the address page as the starting point.
        /// </summary>
        public double Lat
        {
            get
            {
                return _lat;
            }
            set
            {
                Set(ref _lat, value);
            }
        }

        public double Lon
        {
            get
            {
                return _lon;
            }
            set
            {
                Set(ref _lon, value);
            }
        }

        public ValidatableObject<string> Address
        {
            get
            {
                return _address;
            }
            set
            {
                Set(ref _address, value);
            }
        }

        public ValidatableObject<string> Name
        {
            get
            {
                return _name;
            }
            set
            {
                Set(ref _name, value);
            }
        }

        public ValidatableObject<string> Email
        {
            get
            {
                return _email;
            }
            set
            {
                Set(ref _email, value);
            }
        }

        public ValidatableObject<string> Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                Set(ref _comment, value);
            }
        }

        public ValidatableObject<ReportAProblem> Category
        {
            get
            {
                return _category;
            }
            set
            {
                Set(ref _category, value);
            }
        }

        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }
            set
            {
                Set(ref _phoneNumber, value);
            }
        }

        /// <summary>
        /// Computed once in the constructor; CanExecuteCameraCommand uses the same expression but
        /// reads the plugin again on each query.
        /// </summary>
        public bool CanDisplayGallery
        {
            get
            {
                return _canDisplayGallery;
            }
            set
            {
                Set(ref _canDisplayGallery, value);
            }
        }

        public ObservableCollection<GalleryImage> Images
        {
            get
            {
                return _images;
            }
            set
            {
                Set(ref _images, value);
            }
        }

        public ImageSource PreviewImage
        {
            get
            {
                return _previewImage;
            }
            set
            {
                Set(ref _previewImage, value);
            }
        }

        public bool IsValidate
        {
            get
            {
                return _isvalidate;
            }
            set
            {
                Set(ref _isvalidate, value);
            }
        }

        /// <summary>
        /// Replaced by CancelSearchCategoryCommand on every appear and destroy, which notifies
        /// bindings of the new instance.
        /// </summary>
        public IMvxAsyncCommand SearchCategoryCommand
        {
            get
            {
                return _searchCategoryCommand;
            }
            set
            {
                Set(ref _searchCategoryCommand, value);
            }
        }

        /// <summary>
        /// Get-only; it is created once in the constructor.
        /// </summary>
        public Command SubmitFormCommand { get; }

        public IMvxAsyncCommand<Position> MapClickedCommand
        {
            get
            {
                return _mapClickedCommand;
            }
            set
            {
                Set(ref _mapClickedCommand, value);
            }
        }

        /// <summary>
        /// True when the camera exists and can take photos, or when gallery picking is supported.
        /// </summary>
        public bool CanExecuteCameraCommand => CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported || CrossMedia.Current.IsPickPhotoSupported;

        public IMvxAsyncCommand CameraCommand { get; }

        public IMvxCommand CouncilEmergencyPhoneCommand { get; }

        public IMvxCommand HandleFocusedCommand { get; }

        public IMvxCommand HandleUnfocusedCommand { get; }

        public IMvxCommand ValidateNameCommand { get; }

        public IMvxCommand ValidateEmailCommand { get; }

        public IMvxCommand ValidateCommentCommand { get; }

        public IMvxAsyncCommand<Guid> PreviewImageCommand
        {
            get
            {
                return _previewImageCommand;
            }
            set
            {
                Set(ref _previewImageCommand, value);
            }
        }

        /// <summary>
        /// Each of the three commands is cancelled and then replaced, so a cancelled command is
        /// never reused.
        /// </summary>
        private void CancelRunningCommands()
        {
            CancelMapClickedCommand();
            CancelSearchCategoryCommand();
            CancelViewImageCommand();
        }

        /// <summary>
        /// The null-conditional handles the first call, when no command exists yet.
        /// </summary>
        private void CancelSearchCategoryCommand()
        {
            SearchCategoryCommand?.Cancel();

            SearchCategoryCommand = new MvxAsyncCommand(ExecuteSearchCategoryCommand);
        }

        private void CancelMapClickedCommand()
        {
            MapClickedCommand?.Cancel();

            // The tapped Position is ignored; the address page starts from the stored Lat, Lon and
            // Address.
            MapClickedCommand = new MvxAsyncCommand<Position>(async p => await ExecuteMapClickedCommand());
        }

        private void CancelViewImageCommand()
        {
            PreviewImageCommand?.Cancel();

            PreviewImageCommand = new MvxAsyncCommand<Guid>(ExecutePreviewImageCommand);
        }

        /// <summary>
        /// Builds the report from the current form, saves the contact details, and sends it;
        /// failures are logged and swallowed, and IsSubmitting is reset in every case.
        /// </summary>
        public async Task SubmitForm()
        {
            // Both tiles are excluded by reference, so only photos with their original bytes and
            // file names become report files. Category.Value must be set here; ValidateForm
            // ensures that on the submit path.
            var report = new Report
            {
                Files = Images.Where(image =>
                                         image != _galleryImageAddToGallery &&
                                         image != _galleryImagePhotoLimitReached
                               ).Select(image => new ReportFiles
                               {
                                   File = image.OrgImage,
                                   FileName = image.Name
                               }).ToList(),
                Address = Address.Value,
                Lat = Lat,
                Lon = Lon,
                Name = Name.Value,
                Email = Email.Value,
                CategoryId = Category.Value.Id,
                Comments = Comment.Value,
                PhoneNumber = PhoneNumber
            };

            // IsSubmitting is set inside the try so the finally always clears it, even when saving
            // settings throws.
            try
            {
                IsSubmitting = true;

                // The contact details are stored before the API call, so they are kept even if the
                // submission fails.
                _helperSettings.ReportAProblemEmail = Email.Value;
                _helperSettings.ReportAProblemName = Name.Value;
                _helperSettings.ReportAProblemPhoneNumber = PhoneNumber;

                await ProcessSubmission(report);
            }
            catch (Exception e)
            {
                // The report is passed to the logger along with the exception.
                _mvxLog.ErrorException("Failed to submit problem report", e, report);
            }
            finally
            {
                IsSubmitting = false;
            }
        }

        /// <summary>
        /// Only a true result from CreateReport marks the report as submitted, hides the submit
        /// toolbar item and clears the form; a false result changes nothing.
        /// </summary>
        public async Task ProcessSubmission(Report report)
        {
            // After this, ReportSubmitted stays true, which keeps CanSubmitForm false.
            if (await _apiService.CreateReport(report))
            {
                ReportSubmitted = true;
                await RaisePropertyChanged(nameof(ReportSubmitted));

                ShowSubmitToolbarItem = false;

                ResetForm();
            }
        }

        /// <summary>
        /// Restores the camera placeholder, removes every gallery entry including the tiles, and
        /// clears the five validated fields.
        /// </summary>
        private void ResetForm()
        {
            IsCamera = true;
            IsImage = false;

            Images.Clear();

            // Values are nulled before Reset is called on each field. Lat, Lon and PhoneNumber are
            // left unchanged.
            Address.Value = null;
            Name.Value = null;
            Email.Value = null;
            Category.Value = null;
            Comment.Value = null;

            // Runs over every field registered in _form, which holds the same five fields cleared
            // above.
            _form.ForEach(f => f.Reset());
        }

        /// <summary>
        /// Shows a plain alert with the given message; being virtual, a subclass can change how
        /// results are shown.
        /// </summary>
        protected virtual void Result(string msg)
        {
            _userDialogs.Alert(msg);
        }

        /// <summary>
        /// Index 0 is the tile: tapping it starts the photo flow while fewer than four entries
        /// exist. Any other index opens the image viewer and, if the viewer asks for it, deletes
        /// that photo.
        /// </summary>
        private async Task ExecutePreviewImageCommand(Guid imageId)
        {
            // Pairs each entry with its position and takes the first matching ImageId; First
            // throws if no entry has that id.
            var imageIndex = Images
                             .Select((galleryImage, i) => new { galleryImage, i })
                             .First(img => img.galleryImage.ImageId == imageId)
                             .i;

            if (imageIndex == 0)
            {
                // With the limit tile in place Images holds four entries, so tapping the tile does
                // nothing.
                if (Images.Count < 4)
                {
                    await ExecuteCameraCommand();
                }
            }
            else
            {
                // Skip(1) drops the tile, so a photo at Images index k is at viewer index k - 1 as
                // long as the sources are distinct.
                var imagesToView = Images
                                   .Skip(1)
                                   .Select(i => i.Source)
                                   .ToArray();

                // The viewer's starting index is found by matching the source reference rather
                // than by subtracting one.
                var selectedImageSource = imagesToView.First(imageSource => imageSource == Images[imageIndex].Source);

                var startingIndexForViewer = Array.IndexOf(imagesToView, selectedImageSource);

                var viewImageModel = new ViewImageModel
                {
                    Images = imagesToView,
                    SelectedIndex = startingIndexForViewer
                };

                var result = await _navigationService.Navigate<ViewImagePageViewModel, ViewImageModel, ViewImageResultModel>(viewImageModel);

                // DeleteImageIndex is treated as an index into imagesToView, not into Images.
                if (result?.ShouldDeleteImage == true)
                {
                    var imageSourceToDelete = imagesToView[result.DeleteImageIndex];

                    var galleryImage = Images.FirstOrDefault(image => image.Source == imageSourceToDelete);

                    if (galleryImage != null)
                    {
                        // When the limit tile is showing, removing a photo brings the add tile
                        // back at index 0. For example, four entries (limit tile and three photos)
                        // become three photos, then add tile plus two photos.
                        Images.Remove(galleryImage);

                        if (Images.Remove(_galleryImagePhotoLimitReached))
                        {
                            Images.Insert(0, _galleryImageAddToGallery);
                        }

                        // One or fewer entries means only a tile, or nothing, is left, so the
                        // camera placeholder returns.
                        IsCamera = Images.Count <= 1;
                        IsImage = Images.Count > 1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the action-sheet choices the device supports: both, camera only, or gallery
        /// only. It returns null only when camera availability, take-photo support and pick-photo
        /// support are all false.
        /// </summary>
        private string[] GetAvailableMediaOptions()
        {
            if (!CrossMedia.Current.IsCameraAvailable &&
                !CrossMedia.Current.IsTakePhotoSupported &&
                !CrossMedia.Current.IsPickPhotoSupported)
            {
                return null;
            }

            // Camera use needs both availability and take-photo support; anything less falls
            // through to a single choice below.
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported && CrossMedia.Current.IsPickPhotoSupported)
            {
                return new[] { _textActionSheetCamera, _textActionSheetGallery };
            }

            // Whenever the camera pair is incomplete, the gallery is offered as the only choice.
            return CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported ? new[] { _textActionSheetCamera } : new[] { _textActionSheetGallery };
        }

        /// <summary>
        /// Photo flow: choose a source, check permissions, take or pick a photo while announcing
        /// the trip outside the app, check the extension, read and verify the bytes, then put the
        /// photo right after the tile. Format and other errors become alerts, and the loading
        /// dialog is hidden at the end.
        /// </summary>
        private async Task ExecuteCameraCommand()
        {
            try
            {
                var actionSheetOptions = GetAvailableMediaOptions();

                // No supported media source means nothing to offer, so it returns before any
                // dialog.
                if (actionSheetOptions == null || actionSheetOptions.Length == 0)
                {
                    return;
                }

                string dialogResult;

                // With a single option the action sheet is skipped and that option is used
                // directly.
                if (actionSheetOptions.Length > 1)
                {
                    dialogResult = await _userDialogs.ActionSheetAsync(_textActionSheetTitle, _textActionSheetCancel, null, null, actionSheetOptions);
                }
                else
                {
                    dialogResult = actionSheetOptions[0];
                }

                // An empty result or the cancel text means the user dismissed the sheet.
                if (string.IsNullOrEmpty(dialogResult) || string.Equals(dialogResult, _textActionSheetCancel))
                {
                    return;
                }

                // The permission result also decides whether a taken photo is saved to the album.
                var permissionCheckResult = await CheckMediaPermissions(dialogResult);

                if (!permissionCheckResult.PermissionGranted)
                {
                    return;
                }

                // Published before the media plugin leaves the app; each path that continues past
                // this point publishes a matching false message.
                _messenger.Publish(new NavigatingExternallyMessage(this) { NavigationStarted = true });

                MediaFile photo;

                try
                {
                    // Any result other than the camera text is treated as the gallery. Both paths
                    // request photos no larger than 1024 on their longest side and keep metadata.
                    photo = dialogResult == _textActionSheetCamera
                        ? await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            PhotoSize = PhotoSize.MaxWidthHeight,
                            MaxWidthHeight = 1024,
                            Directory = "PriteTia",
                            SaveMetaData = true,
                            SaveToAlbum = permissionCheckResult.SaveToAlbum
                        })
                        : await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = PhotoSize.MaxWidthHeight,
                            MaxWidthHeight = 1024,
                            SaveMetaData = true,
                        });
                }
                catch (MediaPermissionException)
                {
                    // A permission failure inside the media plugin ends the flow without showing
                    // the generic error alert; listeners still hear that the app is back.
                    _messenger.Publish(new NavigatingExternallyMessage(this) { NavigationStarted = false });
                    return;
                }

                // A null photo, such as a cancelled capture, returns below after this message has
                // already been sent.
                _messenger.Publish(new NavigatingExternallyMessage(this) { NavigationStarted = false });

                if (photo == null)
                {
                    return;
                }

                // The extension is checked first; the bytes are checked later in ProcessImage.
                var extension = GetFileExtension(photo);

                // An extension on this list still has to pass the JPEG or PNG header check in
                // ProcessImage; anything else ends in the InvalidFileFormatException handler
                // below.
                if (!SupportedImageFileExtensions.Contains(extension))
                {
                    await _userDialogs.AlertAsync(_textMessageSupportedImageFiles);

                    return;
                }

                // Shown only once the photo is known to have a supported extension; the finally
                // block hides it.
                _loadingDialogService.Show(this);

                var image = await ProcessImage(photo);

                // The first photo brings in the add tile, so index 0 is always a tile once any
                // photo exists.
                if (Images.Count == 0)
                {
                    Images.Add(_galleryImageAddToGallery);
                }

                // New photos go right after the tile, so the newest photo comes first in the
                // strip.
                Images.Insert(1, image);

                // Tile plus three photos makes four entries, at which point the add tile is
                // swapped for the limit tile.
                if (Images.Count == 4)
                {
                    Images.RemoveAt(0);
                    Images.Insert(0, _galleryImagePhotoLimitReached);
                }

                IsCamera = false;
                IsImage = true;
            }
            catch (InvalidFileFormatException)
            {
                // Raised by ProcessImage when neither header check passes; it shows the same
                // message as an unsupported extension.
                await _userDialogs.AlertAsync(_textMessageSupportedImageFiles);
            }
            catch (Exception)
            {
                await _userDialogs.AlertAsync(_textErrorUnknownTitle, _textErrorUnknownMessage);
            }
            finally
            {
                // The finally also runs after early returns where Show was never called;
                // HideCalled decides whether Hide is called.
                if (!_loadingDialogService.HideCalled)
                {
                    _loadingDialogService.Hide(this);
                }
            }
        }

        /// <summary>
        /// Returns a lowercase extension with a leading dot. On iOS it is read from an "&amp;ext="
        /// parameter in AlbumPath when present, otherwise from the file path.
        /// </summary>
        private string GetFileExtension(MediaFile file)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (!string.IsNullOrEmpty(file.AlbumPath))
                {
                    // The search is case-insensitive and uses the last occurrence. For example,
                    // AlbumPath "...&ext=PNG" gives ".png".
                    var extPositionAtEndOfPath = file.AlbumPath.LastIndexOf("&ext=", StringComparison.CurrentCultureIgnoreCase);

                    if (extPositionAtEndOfPath > -1)
                    {
                        // Everything after the marker is taken, so any text after the extension
                        // value would also be included.
                        var extension = file.AlbumPath.ToLower().Substring(extPositionAtEndOfPath + "&ext=".Length);

                        if (!extension.StartsWith("."))
                        {
                            extension = $".{extension}";
                        }

                        return extension;
                    }
                }
            }

            // Path.GetExtension already includes the dot, for example "/tmp/IMG_1.JPG" gives
            // ".jpg".
            return Path.GetExtension(file.Path.ToLower());
        }

        /// <summary>
        /// Chooses the permission check by platform; any platform other than Android uses the iOS
        /// logic.
        /// </summary>
        private Task<ReportPageCheckPermissionsResult> CheckMediaPermissions(string action)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                return CheckMediaPermissionsForAndroid(action);
            }

            return CheckMediaPermissionsForiOs(action);
        }

        /// <summary>
        /// Requests camera and storage for the camera choice, or storage alone for the gallery, and
        /// fails with one alert if any request is not granted. On success the photo is also saved
        /// to the album.
        /// </summary>
        private async Task<ReportPageCheckPermissionsResult> CheckMediaPermissionsForAndroid(string action)
        {
            Permission[] permissions;
            var messageToDisplay = string.Empty;

            if (string.Equals(action, _textActionSheetCamera))
            {
                permissions = new[] { Permission.Camera, Permission.Storage };
                messageToDisplay = _textMessageBothCameraAndStoragePermissionsRequired;
            }
            else
            {
                permissions = new[] { Permission.Storage };
                messageToDisplay = _textMessageGalleryPermissionRequired;
            }

            // Each permission in the list is requested once and recorded by type; there is one
            // entry per requested permission.
            var permissionCheck = new Dictionary<Permission, PermissionStatus>();

            foreach (var permission in permissions)
            {
                if (permission == Permission.Camera)
                {
                    // These are requests rather than status checks, so the platform prompts
                    // whenever permission is not already granted.
                    permissionCheck.Add(Permission.Camera, await _permissions.RequestPermissionAsync<CameraPermission>());
                }

                if (permission == Permission.Storage)
                {
                    permissionCheck.Add(Permission.Storage, await _permissions.RequestPermissionAsync<StoragePermission>());
                }
            }

            // Any status other than Granted, including one that is only partly allowed, counts as
            // a failure.
            if (permissionCheck.Any(kvp => kvp.Value != PermissionStatus.Granted))
            {
                await _userDialogs.AlertAsync(messageToDisplay);
                return new ReportPageCheckPermissionsResult
                {
                    PermissionGranted = false,
                    SaveToAlbum = false
                };
            }

            return new ReportPageCheckPermissionsResult
            {
                PermissionGranted = true,
                SaveToAlbum = true
            };
        }

        /// <summary>
        /// The camera choice needs camera permission; any other choice uses the photos-library
        /// path.
        /// </summary>
        private Task<ReportPageCheckPermissionsResult> CheckMediaPermissionsForiOs(string action)
        {
            if (string.Equals(action, _textActionSheetCamera))
            {
                return CheckMediaPermissionsForiOsCamera();
            }

            return CheckMediaPermissionsForiOsGallery();
        }

        /// <summary>
        /// Camera permission is required and checked before it is requested. Photos permission is
        /// then tried but is optional: without it the photo is still taken but not saved to the
        /// album.
        /// </summary>
        private async Task<ReportPageCheckPermissionsResult> CheckMediaPermissionsForiOsCamera()
        {
            var cameraCheck = await _permissions.CheckPermissionStatusAsync<CameraPermission>();
            var hasCameraPermission = cameraCheck == PermissionStatus.Granted;

            if (!hasCameraPermission)
            {
                hasCameraPermission = await _permissions.RequestPermissionAsync<CameraPermission>() == PermissionStatus.Granted;

                if (!hasCameraPermission)
                {
                    await _userDialogs.AlertAsync(_textMessageCameraPermissionRequired);

                    return new ReportPageCheckPermissionsResult
                    {
                        PermissionGranted = false,
                        SaveToAlbum = false
                    };
                }
            }

            // This step is reached only once camera permission is granted.
            var photosCheck = await _permissions.CheckPermissionStatusAsync<PhotosPermission>();
            var hasPhotosPermission = photosCheck == PermissionStatus.Granted;

            if (!hasPhotosPermission)
            {
                hasPhotosPermission = await _permissions.RequestPermissionAsync<PhotosPermission>() == PermissionStatus.Granted;
            }

            // PermissionGranted is true on this path; SaveToAlbum reflects whether photos access
            // was granted.
            return new ReportPageCheckPermissionsResult
            {
                PermissionGranted = true,
                SaveToAlbum = hasPhotosPermission
            };
        }

        /// <summary>
        /// Photos permission is required to pick; the alert appears only after a request has been
        /// refused.
        /// </summary>
        private async Task<ReportPageCheckPermissionsResult> CheckMediaPermissionsForiOsGallery()
        {
            var photosCheck = await _permissions.CheckPermissionStatusAsync<PhotosPermission>();
            var photosGranted = photosCheck == PermissionStatus.Granted;

            if (!photosGranted)
            {
                photosGranted = await _permissions.RequestPermissionAsync<PhotosPermission>() == PermissionStatus.Granted;

                if (!photosGranted)
                {
                    await _userDialogs.AlertAsync(_textMessageGalleryPermissionRequired);
                }
            }

            // Picked photos already come from the library, so SaveToAlbum is always false here.
            return new ReportPageCheckPermissionsResult
            {
                PermissionGranted = photosGranted,
                SaveToAlbum = false
            };
        }

        /// <summary>
        /// Shows the loading indicator and plays a click, validates the form, submits only if every
        /// field passes, then hides the indicator whatever the outcome.
        /// </summary>
        private async Task ExecuteSubmitFormCommand()
        {
            _userDialogs.ShowLoading();

            _soundService.KeyboardClick();

            // On failure the first failing field shows its message and nothing is sent.
            if (ValidateForm())
            {
                await SubmitForm();
            }

            // IsLoading is cleared as well as the user-dialog indicator.
            IsLoading = false;
            _userDialogs.HideLoading();
        }

        /// <summary>
        /// Opens the address page with the current coordinates and address, and uses the result
        /// only when it is marked valid.
        /// </summary>
        private async Task ExecuteMapClickedCommand()
        {
            IsLoading = true;

            var enterAddressModel = new EnterReportAddressModel
            {
                Latitude = Lat,
                Longitude = Lon,
                Address = Address.Value
            };

            var result = await _navigationService.Navigate<EnterReportAddressPageViewModel, EnterReportAddressModel, EnterReportAddressModel>(enterAddressModel);

            // A null result, from a page that returned nothing, leaves the address unchanged.
            if (result?.IsValid == true)
            {
                Address.Value = result.Address;
                ValidateAddress();
                SetSelectedAddress(result.Latitude, result.Longitude);
            }

            IsLoading = false;
        }

        /// <summary>
        /// Stores the coordinates, centres the map on them with a 1 km radius, and places a pin
        /// with an empty label at the centre.
        /// </summary>
        private void SetSelectedAddress(double lat, double lon)
        {
            Lat = lat;
            Lon = lon;

            // The pin is placed at CurrentMapSpan.Center, which is the Position built from Lat and
            // Lon.
            CurrentMapSpan = MapSpan.FromCenterAndRadius(new Position(Lat, Lon), Distance.FromKilometers(1d));
            MapPins = _locationService.GetPinListForPosition(CurrentMapSpan.Center, string.Empty);
        }

        /// <summary>
        /// Opens category selection with the current choice, or -1 when none is chosen, limited to
        /// bins-page categories when the page model asks for it. It updates the category and
        /// thank-you note, then validates the category.
        /// </summary>
        private async Task ExecuteSearchCategoryCommand()
        {
            // Needs Categories from Initialize and Model from Prepare; both are dereferenced
            // without null checks.
            var enterCategoryModel = new SelectCategoryPageModel
            {
                SelectedCategoryId = Category.Value?.Id ?? -1,
                ReportAProblemCategories = Model.LimitCategoriesToBinMode ? Categories.ReportAProblem
                                                                                       .Where(p => p.ShowOnBinsPage)
                                                                                       .ToArray() : Categories.ReportAProblem.ToArray()
            };

            var result = await _navigationService.Navigate<SelectCategoryPageViewModel, SelectCategoryPageModel, SelectCategoryPageResultModel>(enterCategoryModel);

            if (result != null)
            {
                AdditionalThankYouNote = string.Empty;
                // The result is looked up in the full list; an unknown id gives null, and
                // duplicate ids make SingleOrDefault throw.
                Category.Value = Categories.ReportAProblem.SingleOrDefault(p => p.Id == result.SelectedCategoryId);

                // The thank-you note is set only for categories that have extra information and
                // are shown on the bins page; otherwise it stays empty after being cleared above.
                if (!string.IsNullOrWhiteSpace(Category.Value?.AdditionalInfo) && Category.Value.ShowOnBinsPage)
                {
                    AdditionalThankYouNote = Category.Value.AdditionalInfo;
                }
            }

            // Runs even when selection was cancelled, so leaving the page without a choice still
            // refreshes the category's validation message and the submit state.
            ValidateCategory();
        }

        /// <summary>
        /// Reads the whole photo into memory after confirming a JPEG or PNG header. It returns a
        /// gallery entry that keeps the raw bytes for upload and an image source that reads from
        /// them.
        /// </summary>
        private async Task<GalleryImage> ProcessImage(MediaFile file)
        {
            byte[] imageAsBytes;
            var fileName = Path.GetFileName(file.Path);

            using (var fileStream = file.GetStream())
            {
                using (var binaryReader = new BinaryReader(fileStream))
                {
                    // The PNG check runs only when the JPEG check fails; both seek to the start
                    // themselves, so their order does not matter.
                    if (!HasValidJpegHeader(fileStream, binaryReader) && !HasValidPngHeader(fileStream, binaryReader))
                    {
                        throw new InvalidFileFormatException();
                    }

                    // The header checks moved the stream position, so it is rewound before the
                    // full read.
                    fileStream.Seek(0, SeekOrigin.Begin);

                    imageAsBytes = new byte[fileStream.Length];
                    await fileStream.ReadAsync(imageAsBytes, 0, imageAsBytes.Length);
                }
            }

            // The factory makes a new MemoryStream on each call, so the image can be loaded more
            // than once from the same bytes.
            var imageSource = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));

            return new GalleryImage
            {
                Name = fileName,
                Source = imageSource,
                OrgImage = imageAsBytes,
                Backgroundcolor = Color.Gray,
            };
        }

        /// <summary>
        /// Needs at least four bytes; it reads two little-endian 16-bit values from the start of
        /// the stream.
        /// </summary>
        private bool HasValidJpegHeader(Stream stream, BinaryReader binaryReader)
        {
            if (stream.Length < 4)
            {
                return false;
            }

            stream.Seek(0, SeekOrigin.Begin);

            // BinaryReader reads little-endian, so the bytes FF D8 give the value 0xD8FF.
            var soi = binaryReader.ReadUInt16();
            var marker = binaryReader.ReadUInt16();

            // The mask requires the third byte to be 0xFF and the fourth byte to have its top
            // three bits set. For example FF D8 FF E1 gives 0xE1FF, and 0xE1FF & 0xE0FF = 0xE0FF,
            // so it passes; FF D8 FF DB gives 0xC0FF, so it fails.
            return soi == 0xD8FF && (marker & 0xE0FF) == 0xE0FF;
        }

        /// <summary>
        /// Needs at least eight bytes and compares them in order with PngHeader.
        /// </summary>
        private bool HasValidPngHeader(Stream stream, BinaryReader binaryReader)
        {
            if (stream.Length < 8)
            {
                return false;
            }

            stream.Seek(0, SeekOrigin.Begin);

            // ReadBytes advances the stream by eight bytes; ProcessImage rewinds it before the
            // full read.
            var pngHeader = binaryReader.ReadBytes(8);

            return pngHeader.SequenceEqual(PngHeader);
        }
    }
}
