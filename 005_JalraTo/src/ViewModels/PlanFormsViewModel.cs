/*
 * Shows the assessor's custom data forms for the current plan and routes to a form's sections, to
 * the issues page or back. OnAppearing does its work only when the shared PoppingViews flag is not
 * set. It then loads the plan, sets the step indicator, selects the assessor tab, builds the form
 * list and revalidates the plan's forms. SetUpAssessorCDF also stores PublishOption.PlanAssessor
 * in shared state; the error button validates with this option, and Back and Next reset it to its
 * default. The three tab buttons are public fields that must be assigned before OnAppearing,
 * because the highlighting code dereferences them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using FFImageLoading.Svg.Forms;
using Ninject;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Models;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class PlanFormsViewModel : PlanBaseViewModel
    {
        public Button AssessorButton;
        public Button LearnerButton;
        public Button EmployerButton;
        /// <summary>
        /// These services are resolved from the Ninject container when the view model is
        /// constructed.
        /// </summary>
        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();
        private readonly ICustomFormDataDataService _customFormDataDataService = App.Container.Get<ICustomFormDataDataService>();
        private readonly ICustomFormDataUtilService _customFormDataUtilService = App.Container.Get<ICustomFormDataUtilService>();

        public PlanFormsViewModel()
        {
            Title = "Custom Data Forms";
        }

        /// <summary>
        /// Each command property builds a new Command on every read.
        /// </summary>
        public ICommand NextButtonCommand => new Command(OnNextButtonCommand);
        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);
        public ICommand SelectCDFButtonCommand => new Command(OnSelectCDFButtonCommand);
        public ICommand AssessorButtonCommand => new Command(OnAssessorPressedCommand);
        public ICommand LearnerButtonCommand => new Command(OnLearnerPressedCommand);
        public ICommand EmployerButtonCommand => new Command(OnEmployerPressedCommand);
        public ICommand TestButtonCommand => new Command(OnTestPressedCommand);
        public ICommand ShowErrorButtonCommand => new Command(OnShowErrorButtonCommand);

        /// <summary>
        /// Validates the tapped form against the publish option held in shared state; the first
        /// alert is awaited, so the CDF error alert appears only after it is dismissed.
        /// </summary>
        private async void OnShowErrorButtonCommand(object obj)
        {
            var cdf = obj as CustomDataFormUI;
            if (cdf != null && cdf != null)
            {
                if (!_customFormDataUtilService.ValidateForm(Plan, cdf.Form, _appStateHolder.SelectedPublishOption))
                {
                    await MainPage.DisplayAlert("Invalid Sections",  "Invalid mandatory sections exist in this form", "Okay");

                    _errorUtilService.DisplayCDFAlert(MainPage);
                }
            }
        }

        private void OnTestPressedCommand(object obj)
        {
            // Writes the plan's evidence and form-data upload collections to the console.
            var formDataEvidenceUploads = _customFormDataDataService.GetAllCustomFormDataEvidenceForPlanUpload(Plan);
            _utilService.OutputObjectToConsole(formDataEvidenceUploads);
            var formDataUploads = _customFormDataDataService.GetAllCustomFormDataForPlanUpload(Plan);
            _utilService.OutputObjectToConsole(formDataUploads);
        }

        private ObservableCollection<object> _selectedCDF;
        public ObservableCollection<object> SelectedCDF
        {
            get => _selectedCDF;
            set => SetProperty(ref _selectedCDF, value);
        }

        public void ExecuteSelectionCommand(object obj)
        {
            if (obj != null) { var objList = (ObservableCollection<object>)obj; }
        }

        public ICommand SelectionChangedCommand => new Command(ExecuteSelectionCommand);

        private ObservableCollection<CustomDataFormUI> _customDataFormListUI;
        public ObservableCollection<CustomDataFormUI> CustomDataFormListUI
        {
            get => _customDataFormListUI;
            // A plain setter with no notification; SetUpAssessorCDF raises the change itself after
            // filling the list.
            set => _customDataFormListUI = value;
        }

        private bool _showAssessorFormButton;
        public bool ShowAssessorFormButton
        {
            get => _showAssessorFormButton;
            set => SetProperty(ref _showAssessorFormButton, value);
        }

        private bool _showLearnerFormButton;
        public bool ShowLearnerFormButton
        {
            get => _showLearnerFormButton;
            set => SetProperty(ref _showLearnerFormButton, value);
        }

        private bool _showEmployerFormButton;
        public bool ShowEmployerFormButton
        {
            get => _showEmployerFormButton;
            set => SetProperty(ref _showEmployerFormButton, value);
        }

        private bool _enableAssessor;
        public bool EnableAssessor
        {
            get => _enableAssessor;
            set => SetProperty(ref _enableAssessor, value);
        }

        private bool _enableLearner;
        public bool EnableLearner
        {
            get => _enableLearner;
            set => SetProperty(ref _enableLearner, value);
        }

        private bool _enableEmployer;
        public bool EnableEmployer
        {
            get => _enableEmployer;
            set => SetProperty(ref _enableEmployer, value);
        }


        private async void OnBackButtonCommand(object obj)
        {
            // Cleared when leaving in either direction, since SetUpAssessorCDF set it to the
            // assessor option when the page appeared.
            _appStateHolder.SelectedPublishOption = default(PublishOption);
            await _navigationService.GoBackAsync();
        }

        private async void OnNextButtonCommand(object obj)
        {
            _appStateHolder.SelectedPublishOption = default(PublishOption);
            await _navigationService.NavigateToAsync<PlanIssuesViewModel>(this);
        }

        public async void OnSelectCDFButtonCommand(object obj)
        {
            if (obj is CustomDataFormUI)
            {
                var cdf = (CustomDataFormUI)obj;

                if (cdf != null)
                {
                    // Cleared before opening the sections; the data table pages set it back to
                    // true when they disappear.
                    _appStateHolder.CDFPoppingViews = false;
                    await _navigationService.NavigateToAsync<PlanFormSectionsViewModel>(cdf.FormID, this);
                }
            }
        }

        private void OnAssessorPressedCommand()
        {
        }

        private void OnLearnerPressedCommand()
        {
        }

        private void OnEmployerPressedCommand()
        {
        }

        public void OnAppearing()
        {
            // Skipped while views are being popped, so returning here keeps the current list and
            // indicator as they were.
            if (!_appStateHolder.PoppingViews) 
            {
                Plan = _planUtilService.LoadPlan(0);

                // Worked example: both hide flags are true, so cdfCount starts at 2 and becomes 3
                // when CDFs are available for the plan, which picks the three-circle image;
                // otherwise the two-circle image is used.
                int cdfCount = 0;
                var hideAssessorCDF = true;
                var hideLearnerCDF = true;
                cdfCount += hideAssessorCDF ? 1 : 0;
                cdfCount += hideLearnerCDF ? 1 : 0;
                var cdfsAvailable = _customFormDataService.CDFAvailableForPlans(Plan);
                cdfCount += cdfsAvailable ? 1 : 0;

                if (cdfCount == 1)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg");
                }
                else if (cdfCount == 2)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.two_circle.svg");
                }
                else if (cdfCount == 3)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.three_circle.svg");
                }
                else
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.four_circle.svg");
                }



                var hideEvidenceCDF = true;
                var hideStudyAreaCDF = true;

                // Three more are added (the study area flag is counted twice), so the label reads
                // "of 6" when CDFs are available and "of 5" when they are not.
                cdfCount += hideEvidenceCDF ? 1 : 0;
                cdfCount += hideStudyAreaCDF ? 1 : 0;
                cdfCount += hideStudyAreaCDF ? 1 : 0;

                CircleOutOfValue = $"of {cdfCount}";

                Enabled = _planUtilService.CanEditPlanCDF(Plan);

                // Only the assessor flag is set, so SetUpButtonsAndUI highlights the assessor
                // button and resets the other two.
                _appStateHolder.ShowingAssessorCDF = true;
                _appStateHolder.ShowingLearnerCDF = false;
                _appStateHolder.ShowingEmployerCDF= false;
            
                ShowAssessorFormButton = true;
                ShowLearnerFormButton = false;
                ShowEmployerFormButton = false;

                SetUpAssessorCDF();
                SetUpButtonsAndUI();
                UpdatePanelAndButtons();

                var forms = _customFormDataService.GetAssignedCustomForms(Plan);

                // Existing CDF error messages are cleared before the plan's forms are validated
                // again.
                _errorUtilService.ClearCDFErrorMessages();
                _planUtilService.CDFValidateForPlan(Plan);
            }
        }

        private void SetUpButtonsAndUI()
        {
            // The three blocks do not exclude each other; because each one sets all three buttons,
            // the last block whose flag is set decides the final colours.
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

            _appStateHolder.SelectedPublishOption = PublishOption.PlanAssessor;
            var cdfs = _customFormDataService.GetAllCustomFormsForPublishOption(Plan, PublishOption.PlanAssessor, true);

            foreach (var cdf in cdfs)
            {
                var showWarning = false;
                // Warnings are worked out only when the assessor can edit the plan; otherwise
                // every form is listed without a warning.
                if (_planUtilService.WithAssessorCanEdit(Plan))
                {
                    showWarning = !_customFormDataUtilService.ValidateForm(Plan, cdf, PublishOption.PlanAssessor);
                }

                // The form-data MobileID is looked up for every listed form, and the lookup uses
                // the plan's MobileID together with the form's ID.
                var cdfMobileID = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(Plan.MobileID, cdf.ID);
                
                CustomDataFormListUI.Add(new CustomDataFormUI
                {
                    Control = null,
                    Form = cdf,
                    FormID = cdf.ID,
                    Title = cdf.Title ?? "",
                    ShowWarning = showWarning,
                });
            }

            OnPropertyChanged("CustomDataFormListUI");
        }

        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
            }

        }
    }
}
