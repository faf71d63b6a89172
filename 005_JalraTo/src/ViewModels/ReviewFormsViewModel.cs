/*
 * Runs the review step that lists custom data forms for one of three audiences (assessor, learner
 * or employer) and moves on to feedback or signature. When views are not being popped, OnAppearing
 * loads the review and counts enabled steps from organisation flags for the step indicator. It
 * then sets editability, picks a tab from who is logged in and who holds the review, and sets tab
 * visibility. Each tab command writes the Showing*CDF flags and SelectedPublishOption into shared
 * app state, rebuilds CustomDataFormListUI for that publish option and recolours the buttons. The
 * sections page reads the same Showing*CDF flags when deciding whether to validate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Meldaro.Configuration.Models;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Models;
using Meldaro.Enums;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using Ninject;

namespace JalraTo.ViewModels
{
    public class ReviewFormsViewModel : ReviewBaseViewModel
    {
        // CDF
        public Button AssessorButton;
        /// <summary>
        /// These button fields, with AssessorButton above, are public and assigned from outside.
        /// SetUpButtonsAndUI dereferences all three, so they must be set before OnAppearing
        /// triggers a tab command.
        /// </summary>
        public Button LearnerButton;
        public Button EmployerButton;
        private ObservableCollection<object> _selectedCDF;
        readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();
        readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        readonly ICustomFormDataDataService _customFormDataDataService = App.Container.Get<ICustomFormDataDataService>();
        readonly ICustomFormDataUtilService _customFormDataUtilService = App.Container.Get<ICustomFormDataUtilService>();

        public ICommand NextButtonCommand => new Command(OnNextButtonCommand);
        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);

        private ObservableCollection<CustomDataFormUI> _customDataFormListUI;
        public ICommand SelectCDFButtonCommand => new Command(OnSelectCDFButtonCommand);
        public ICommand AssessorButtonCommand => new Command(OnAssessorPressedCommand);
        public ICommand LearnerButtonCommand => new Command(OnLearnerPressedCommand);
        public ICommand EmployerButtonCommand => new Command(OnEmployerPressedCommand);

        public ICommand TestButtonCommand => new Command(OnTestPressedCommand);
        public ICommand ShowErrorButtonCommand => new Command(OnShowErrorButtonCommand);

        /// <summary>
        /// Validates the tapped form against the current SelectedPublishOption, which the last tab
        /// command set, so it checks the form as the shown audience.
        /// </summary>
        private async void OnShowErrorButtonCommand(object obj)
        {
            var customDataForm = obj as CustomDataFormUI;
            if (customDataForm != null && Review != null)
            {
                if (customDataForm != null && !_customFormDataUtilService.ValidateForm(Review, customDataForm.Form, _appStateHolder.SelectedPublishOption))
                {
                    await MainPage.DisplayAlert("Invalid Sections", "Invalid mandatory sections exist in this form", "Okay");
                    _errorUtilService.DisplayCDFAlert(MainPage);
                }
            }
        }

        /// <summary>
        /// Builds both upload lists for the review, the evidence and the form data, and writes them
        /// to the console. No state changes.
        /// </summary>
        private void OnTestPressedCommand(object obj)
        {
            List<UploadCDFEvidence> evidence = _customFormDataDataService.GetAllCustomFormDataEvidenceForReviewUpload(Review);
            _utilService.OutputObjectToConsole(evidence);

            List<CustomFormDataUpload> customFormDataUploads = _customFormDataDataService.GetAllCustomFormDataForReviewUpload(Review);
            _utilService.OutputObjectToConsole(customFormDataUploads);


        }

        /// Selection Changed
        
        public void ExecuteSelectionCommand(object obj)
        {
            
        }

        public ICommand SelectionChangedCommand => new Command(ExecuteSelectionCommand);

        public ObservableCollection<object> SelectedCDF
        {
            get => _selectedCDF;
            set => SetProperty(ref _selectedCDF, value);
        }

        /// <summary>
        /// The setter does not notify. Each SetUp*CDF method raises OnPropertyChanged after filling
        /// the new list.
        /// </summary>
        public ObservableCollection<CustomDataFormUI> CustomDataFormListUI
        {
            get => _customDataFormListUI;
            set
            {
                _customDataFormListUI = value;
            }
        }
        // CDF Review Screen

        public ReviewFormsViewModel()
        {
            Title = "Custom Data Forms";
        }

        /// <summary>
        /// Both leaving commands reset SelectedPublishOption to Unset, so it no longer reflects the
        /// last tab once this page is left.
        /// </summary>
        private async void OnBackButtonCommand(object obj)
        {
            _appStateHolder.SelectedPublishOption = PublishOption.Unset;
            await _navigationService.GoBackAsync();
        }

        private async void OnNextButtonCommand(object obj)
        {
            _appStateHolder.SelectedPublishOption = PublishOption.Unset;
            // The feedback step is reached only when this flag is set, which matches OnAppearing
            // counting it in the total.
            if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback"))
            {
                await _navigationService.NavigateToAsync<ReviewFeedbackViewModel>(this);
            }
            else
            {
                await _navigationService.NavigateToAsync<ReviewSignatureViewModel>(this);
            }
        }

        public async void OnSelectCDFButtonCommand(object obj)
        {
            var customDataForm = obj as CustomDataFormUI;
            if (customDataForm != null && customDataForm != null)
            {
                // The sections page takes the form ID from this parameter and stores it as
                // CDF_FormSelectedID only when CDFPoppingViews is false.
                _appStateHolder.CDFPoppingViews = false;
                await _navigationService.NavigateToAsync<ReviewFormSectionsViewModel>(customDataForm.FormID, this);
            }
        }

        /// <summary>
        /// Exactly one flag is set true in each tab command. The flags are written before the setup
        /// calls because SetUpButtonsAndUI reads them.
        /// </summary>
        private void OnAssessorPressedCommand()
        {
            _appStateHolder.ShowingAssessorCDF = true;
            _appStateHolder.ShowingLearnerCDF = false;
            _appStateHolder.ShowingEmployerCDF = false;
            SetUpAssessorCDF();
            SetUpButtonsAndUI();
        }

        private void OnLearnerPressedCommand()
        {
            _appStateHolder.ShowingAssessorCDF = false;
            _appStateHolder.ShowingLearnerCDF = true;
            _appStateHolder.ShowingEmployerCDF = false;
            SetUpLearnerCDF();
            SetUpButtonsAndUI();
        }

        private void OnEmployerPressedCommand()
        {
            _appStateHolder.ShowingAssessorCDF = false;
            _appStateHolder.ShowingLearnerCDF = false;
            _appStateHolder.ShowingEmployerCDF = true;
            SetUpEmployerCDF();
            SetUpButtonsAndUI();
        }

        public void OnAppearing()
        {
            // When PoppingViews is true the whole setup is skipped, so the existing list, tab and
            // counter stay as they were.
            if (_appStateHolder.PoppingViews == false)
            {
                Review = _reviewUtilService.LoadReview(0);

                // Calculate circle size
                int circleSize = 0;

                bool ReviewDisplayReviewSingleUnit = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewSingleUnit");
                circleSize += ReviewDisplayReviewSingleUnit == true ? 1 : 0;
                bool ReviewDisplayReviewAllUnits = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewAllUnits");
                circleSize += ReviewDisplayReviewAllUnits == true ? 1 : 0;
                bool ReviewDisplayAttachments = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAttachments");
                circleSize += ReviewDisplayAttachments == true ? 1 : 0;
                bool ReviewDisplayAgreedAction = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAgreedAction");
                circleSize += ReviewDisplayAgreedAction == true ? 1 : 0;
                bool CDFForReview = _customFormDataService.CDFAvailableForReviews(Review);
                circleSize += CDFForReview == true ? 1 : 0;

                if (circleSize == 1)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg");
                }
                else if (circleSize == 2)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.two_circle.svg");
                }
                else if (circleSize == 3)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.three_circle.svg");
                }
                else if (circleSize == 4)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.four_circle.svg");
                }
                else
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.five_circle.svg");
                }

                bool ReviewDisplayFeedback = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback");
                circleSize += ReviewDisplayFeedback == true ? 1: 0;
                // Continuing the example with feedback on, 3 + 1 + 1 gives "of 5". Feedback and
                // signature are added only after the image is chosen.
                circleSize++; // Add 1 for the Signature Screen

                CircleOutOfValue = $"of {circleSize}";

                // Setup Editable
                User withWho = _reviewUtilService.WhosReviewWith(Review);
                Enabled = _reviewUtilService.CanEditReviewCDF(withWho, Review);

                // For an assessor login, the tab follows whoever holds the review. If the holder
                // is neither assessor, learner nor employer, no tab command runs and the previous
                // flags and list remain.
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    if (_reviewUtilService.ReviewWithAssessor(Review))
                    {
                        // Show the Assessor Form
                        OnAssessorPressedCommand();
                    }
                    else
                    {
                        if (withWho.Role == RoleType.Learner)
                        {
                            // Show the Learner Form
                            OnLearnerPressedCommand();
                        }
                        else if (withWho.Role == RoleType.Employer)
                        {
                            // Show the Employer Form
                            OnEmployerPressedCommand();
                        }
                    }

                    ShowAssessorFormButton = true;
                    ShowLearnerFormButton = true;
                    // The employer tab is visible only when the review has an EmployerID above
                    // zero.
                    ShowEmployerFormButton = Review.EmployerID > 0 ? true : false;

                }
                else if (_appStateHolder.IsLearnerLoggedIn())
                {
                    // A learner login always opens on the learner tab. For any other login, no tab
                    // command runs here and the tab visibility properties are left unchanged.
                    OnLearnerPressedCommand();
                    ShowAssessorFormButton = true;
                    ShowLearnerFormButton = true;
                    ShowEmployerFormButton = Review.EmployerID > 0 ? true : false;
                }
                UpdatePanelAndButtons();

                _reviewUtilService.CDFValidateForReview(Review);
            }
        }

        /// <summary>
        /// The active tab gets blue text on the fixed highlight colour; the other two get black on
        /// transparent. Later blocks overwrite earlier ones, so if several flags were true the
        /// employer styling would win. If none are true, nothing changes.
        /// </summary>
        private void SetUpButtonsAndUI()
        {
            if (_appStateHolder.ShowingAssessorCDF)
            {
                AssessorButton.TextColor = Color.Blue;
                AssessorButton.BackgroundColor = Color.FromHex("#E5EAFB");
                LearnerButton.TextColor = Color.Black;
                LearnerButton.BackgroundColor = Color.Transparent;
                EmployerButton.TextColor = Color.Black;
                EmployerButton.BackgroundColor = Color.Transparent;
            }
            if (_appStateHolder.ShowingLearnerCDF)
            {
                LearnerButton.TextColor = Color.Blue;
                LearnerButton.BackgroundColor = Color.FromHex("#E5EAFB");
                AssessorButton.TextColor = Color.Black;
                AssessorButton.BackgroundColor = Color.Transparent;
                EmployerButton.TextColor = Color.Black;
                EmployerButton.BackgroundColor = Color.Transparent;
            }
            if (_appStateHolder.ShowingEmployerCDF)
            {
                EmployerButton.TextColor = Color.Blue;
                EmployerButton.BackgroundColor = Color.FromHex("#E5EAFB");
                AssessorButton.TextColor = Color.Black;
                AssessorButton.BackgroundColor = Color.Transparent;
                LearnerButton.TextColor = Color.Black;
                LearnerButton.BackgroundColor = Color.Transparent;
            }
        }

        private void SetUpAssessorCDF()
        {
            CustomDataFormListUI = new ObservableCollection<CustomDataFormUI>();

            // Stored before the Review check, so the publish option changes even when no review is
            // loaded.
            _appStateHolder.SelectedPublishOption = PublishOption.ReviewAssessor;

            if (Review != null)
            {
                // Get List of All Valid Assessor CDFs for Context of Review
                List<CustomForm> customForms = _customFormDataService.GetAllCustomFormsForPublishOption(Review, PublishOption.ReviewAssessor);
                foreach (CustomForm form in customForms)
                {
                    bool showWarning = false;
                    // Warnings appear when the review is with an assessor, or when the logged-in
                    // user is an internal verifier, whoever holds the review.
                    if (_reviewUtilService.WhosReviewWith(Review).Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.InternalVerifier)
                    {
                        showWarning = !_customFormDataUtilService.ValidateForm(Review, form, PublishOption.ReviewAssessor);
                    }
                    // Rows carry no Control. FormID is what OnSelectCDFButtonCommand passes on,
                    // and a null title shows as an empty string.
                    CustomDataFormListUI.Add(new CustomDataFormUI { Control = null, Form = form, FormID = form.ID, Title = form.Title ?? "", ShowWarning = showWarning });
                }

                OnPropertyChanged("CustomDataFormListUI");
            }
        }

        private void SetUpLearnerCDF()
        {
            CustomDataFormListUI = new ObservableCollection<CustomDataFormUI>();

            _appStateHolder.SelectedPublishOption = PublishOption.ReviewLearner;

            if (Review != null)
            {
                List<CustomForm> customForms = _customFormDataService.GetAllCustomFormsForPublishOption(Review, PublishOption.ReviewLearner);
                foreach (CustomForm form in customForms)
                {
                    // Null form entries are skipped in the learner list.
                    if (form != null)
                    {
                        bool showWarning = false;
                        if (_reviewUtilService.WhosReviewWith(Review).Role == RoleType.Learner)
                        {
                            showWarning = !_customFormDataUtilService.ValidateForm(Review, form, PublishOption.ReviewLearner);
                        }
                        CustomDataFormListUI.Add(new CustomDataFormUI { Control = null, Form = form, FormID = form.ID, Title = form.Title ?? "", ShowWarning = showWarning });
                    }
                }

                OnPropertyChanged("CustomDataFormListUI");
            }
        }

        private void SetUpEmployerCDF()
        {
            CustomDataFormListUI = new ObservableCollection<CustomDataFormUI>();

            _appStateHolder.SelectedPublishOption = PublishOption.ReviewEmployer;

            if (Review != null)
            {
                // Get List of All Valid Employer CDFs for Context of Review
                List<CustomForm> customForms = _customFormDataService.GetAllCustomFormsForPublishOption(Review, PublishOption.ReviewEmployer);
                foreach (CustomForm form in customForms)
                {
                    bool showWarning = false;
                    // Employer warnings are computed only while the review is with the employer.
                    if (_reviewUtilService.WhosReviewWith(Review).Role == RoleType.Employer)
                    {
                        showWarning = !_customFormDataUtilService.ValidateForm(Review, form, PublishOption.ReviewEmployer);
                    }
                    CustomDataFormListUI.Add(new CustomDataFormUI { Control = null, Form = form, FormID = form.ID, Title = form.Title ?? "", ShowWarning = showWarning });
                }

                OnPropertyChanged("CustomDataFormListUI");
            }
        }

        public void OnDisappearing()
        {
        }

        // CDF

        private bool _showAssessorFormButton;
        /// <summary>
        /// These three visibility flags are set in OnAppearing according to who is logged in and
        /// whether the review has an employer.
        /// </summary>
        public bool ShowAssessorFormButton
        {
            get { return _showAssessorFormButton; }
            set { SetProperty(ref _showAssessorFormButton, value); }
        }
        private bool _showLearnerFormButton;
        public bool ShowLearnerFormButton
        {
            get { return _showLearnerFormButton; }
            set { SetProperty(ref _showLearnerFormButton, value); }
        }
        private bool _showEmployerFormButton;
        public bool ShowEmployerFormButton
        {
            get { return _showEmployerFormButton; }
            set { SetProperty(ref _showEmployerFormButton, value); }
        }
        private bool _enableAssessor;
        public bool EnableAssessor
        {
            get { return _enableAssessor; }
            set { SetProperty(ref _enableAssessor, value); }
        }
        private bool _enableLearner;
        public bool EnableLearner
        {
            get { return _enableLearner; }
            set { SetProperty(ref _enableLearner, value); }
        }
        private bool _enableEmployer;
        public bool EnableEmployer
        {
            get { return _enableEmployer; }
            set { SetProperty(ref _enableEmployer, value); }
        }
    }
}
