/*
 * Loads one assessment when the page appears and fills the summary fields: title, created date,
 * primary method, evaluation type, the secondary and support method names, and the learner's name
 * and profile image path. The page offers one of two flows depending on `Assessment.Started`. A
 * new assessment shows Start and an editable title. Start saves it with a UTC start time and opens
 * the criteria page. A started assessment shows Next, which picks the written-question list or the
 * criteria page from the primary method's category. Title edits are only written through Submit or
 * Start, and `OnDisappearing` saves the assessment unless the app is popping views.
 */
using Ninject;
using Meldaro.Enums;
using Meldaro.Extensions;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using JalraTo.Models;
using JalraTo.Services.Interfaces;
using JalraTo.Views;
using SignaturePad.Forms;
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Timers;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using MethodCategory = Meldaro.Enums.MethodCategory;

namespace JalraTo.ViewModels
{
    public class AssessmentOverviewViewModel : AssessmentBaseViewModel
    {
        #region AssessmentBaseViewModel Properties
        /// <summary>
        /// Background of the title entry: white while title editing is unlocked, transparent
        /// otherwise.
        /// </summary>
        private Color _TitleEntryColour;
        private string _assessmentTitle;
        private string _primaryMethodString;
        private string _secondaryMethodsString;
        private string _supportMethodsString;
        private string _evaluationTypeString;
        private string _userFullName;
        private string _profileImagePath;
        private bool _showNextButtonVisible;
        private bool _showStartButtonVisible;
        private bool _startAssessmentButtonActive;
        private bool _showEditAssessmentTitle;
        private bool _canEditAssessmentTitle;
        private DateTime _createdDate;


        /// <summary>
        /// Each read of these expression-bodied command properties returns a new Command that wraps
        /// the handler.
        /// </summary>
        public ICommand EditAssessmentButton => new Xamarin.Forms.Command(OnEditAssessmentButton);

        public ICommand SecondaryMethodsButton { get; }

        public ICommand StartAssessmentButton => new Xamarin.Forms.Command(OnStartAssessmentButton);

        public ICommand SubmitAssessmentButton => new Xamarin.Forms.Command(OnSubmitAssessmentButton);

        public ICommand ContinueLaterButton { get;}

        public ICommand NextButtonCommand => new Xamarin.Forms.Command(OnNextButtonCommand);
        public ICommand BackButtonCommand => new Xamarin.Forms.Command(OnBackButtonCommand);

        public Color TitleEntryColour { get => _TitleEntryColour; set => this.SetProperty(ref _TitleEntryColour, value); }
        public string AssessmentTitle { get => _assessmentTitle; set => this.SetProperty(ref _assessmentTitle, value); }
        public string PrimaryMethodString { get => _primaryMethodString; set => this.SetProperty(ref _primaryMethodString, value); }
        public string SecondaryMethodsString { get => _secondaryMethodsString; set => this.SetProperty(ref _secondaryMethodsString, value); }
        public string SupportMethodsString { get => _supportMethodsString; set => this.SetProperty(ref _supportMethodsString, value); }
        public string EvaluationTypeString { get => _evaluationTypeString; set => this.SetProperty(ref _evaluationTypeString, value); }

        public string UserFullName { get => _userFullName; set => this.SetProperty(ref _userFullName, value); }
        public string ProfileImagePath { get => _profileImagePath; set => this.SetProperty(ref _profileImagePath, value); }

        public bool ShowNextButtonVisible { get => _showNextButtonVisible; set => this.SetProperty(ref _showNextButtonVisible, value); }
        public bool ShowStartButtonVisible { get => _showStartButtonVisible; set => this.SetProperty(ref _showStartButtonVisible, value); }
        public bool StartAssessmentButtonActive { get => _startAssessmentButtonActive; set => this.SetProperty(ref _startAssessmentButtonActive, value); }

        public bool ShowEditAssessmentTitle { get => _showEditAssessmentTitle; set => this.SetProperty(ref _showEditAssessmentTitle, value); }

        public bool CanEditAssessmentTitle { get => _canEditAssessmentTitle; set => this.SetProperty(ref _canEditAssessmentTitle, value); }

        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set { this.SetProperty(ref _createdDate, value); }
        }

        #endregion AssessmentBaseViewModel Properties

        #region ServiceRetrieval
        /// <summary>
        /// Both services are resolved from the app's Ninject container while the fields initialise,
        /// before the constructor body runs.
        /// </summary>
        private readonly IMethodDataService _methodDataService = App.Container.Get<IMethodDataService>();
        private readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();

        #endregion ServiceRetrieval

        /// <summary>
        /// Every button starts hidden and the title starts locked; `SetupUI` sets the real states
        /// once `OnAppearing` has loaded the assessment.
        /// </summary>
        public AssessmentOverviewViewModel()
        {
            Title = "Assessment Overview";
            CanEditAssessmentTitle = false;
            StartAssessmentButtonActive = false;
            ShowNextButtonVisible = false;
            ShowStartButtonVisible = false;
        }

        #region AssessmentBaseViewModel Methods
        private void OnBackButtonCommand(object obj)
        {
            GoBackTo();
        }

        /// <summary>
        /// The primary method's category picks the next page: `WrittenQuestions` goes to the
        /// written-question list and every other category goes to the criteria page. This view
        /// model is passed along as the navigation parameter.
        /// </summary>
        private async void OnNextButtonCommand(object obj)
        {

            Method method = _methodDataService.GetPrimaryMethodByID(Assessment.MethodID);

            if (method.MethodCategory == MethodCategory.WrittenQuestions)
            {
                await _navigationService.NavigateToAsync<AssessmentWrittenQuestionListViewModel>(this);
            }
            else
            {
                await _navigationService.NavigateToAsync<AssessmentCriteriaViewModel>(this);
            }
        }

        private void GoBackTo()
        {
            NavigateBackToAssessmentLists(); 
        }

        /// <summary>
        /// If nothing was loaded, a new Assessment is created first. The typed title is then copied
        /// in, the title is locked, and the assessment is marked started with a UTC start time. It
        /// is saved before navigating.
        /// </summary>
        private async void OnStartAssessmentButton(object obj)
        {
            if (this.Assessment == null)
            {
                Assessment = new Meldaro.Models.Database.Assessment();
            }

            Assessment.Title = AssessmentTitle;
            CanEditAssessmentTitle = false;
            Assessment.Started = true;
            Assessment.StartOn = DateTime.UtcNow;

            _assessmentUtilService.SaveAssessment(Assessment);

            await _navigationService.NavigateToAsync<AssessmentCriteriaViewModel>(this);
        }

        /// <summary>
        /// Only unlocks the title entry; nothing is stored until Submit or Start copies
        /// `AssessmentTitle` into the model.
        /// </summary>
        private void OnEditAssessmentButton(object obj)
        {
            TitleEntryColour = Color.White;
            CanEditAssessmentTitle = true;
        }

        /// <summary>
        /// Copies the edited title into the model, saves it, then locks and clears the entry again.
        /// </summary>
        private void OnSubmitAssessmentButton(object obj)
        {
            Assessment.Title = AssessmentTitle;
            _assessmentUtilService.SaveAssessment(Assessment);
            TitleEntryColour = Color.Transparent;
            CanEditAssessmentTitle = false;
        }
        /// <summary>
        /// Builds the learner's display name and a profile image path under
        /// Documents/ProfileImages, named from the selected server and the learner ID. For example,
        /// server 2 and learner 15 give "s2_u15_mugshot.dat". Only the path is built; whether the
        /// file exists is not checked here.
        /// </summary>
        private void RefreshLearner()
        {
            if (Assessment != null)
            {

                User learner = _userDataService.GetUserById(Assessment.LearnerID);

                if (learner != null)
                {
                    UserFullName = learner.FirstName + " " + learner.LastName;

                    string impPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ProfileImages");
                    string profileFile = "s" + _appStateHolder.SelectedServer.ToString() + "_u" + learner.ID.ToString() + "_mugshot.dat";
                    string filePath = Path.Combine(impPath, profileFile);

                    ProfileImagePath = filePath;
                }
            }
        }
        #endregion AssessmentBaseViewModel Methods

        /// <summary>
        /// A navigation parameter is cast to int and used as the assessment ID to load; with no
        /// parameter, ID 0 is passed instead.
        /// </summary>
        public void OnAppearing()
        {

            if (this.Parameter != null)
            {
                Assessment = _assessmentUtilService.LoadAssessment((int)this.Parameter);
            }
            else
            {
                Assessment = _assessmentUtilService.LoadAssessment(0);
            }

            SetupUI();

        }

        /// <summary>
        /// The save is skipped while `_appStateHolder.PoppingViews` is set.
        /// </summary>
        public void OnDisappearing()
        {
            if(!_appStateHolder.PoppingViews)
            {
                _assessmentUtilService.SaveAssessment(Assessment);
            }
        }

        /// <summary>
        /// Copies the loaded assessment into the bound properties and sets button states; the
        /// learner is refreshed even when no assessment was loaded.
        /// </summary>
        private void SetupUI()
        {
            if (Assessment != null)
            {
                AssessmentTitle = Assessment.Title;
                CreatedDate = Assessment.CreatedOn;

                Method PrimaryMethod = _methodDataService.GetPrimaryMethodByID(Assessment.MethodID);

                if (PrimaryMethod != null)
                {
                    PrimaryMethodString = PrimaryMethod.Name;
                }

                // These are three separate checks; an assessment type other than these three
                // leaves `EvaluationTypeString` at whatever it held before.
                if (Assessment.AssessmentType == AssessmentType.Holistic)
                {
                    EvaluationTypeString = "Holistic";
                }

                if (Assessment.AssessmentType == AssessmentType.PerCriteria)
                {
                    EvaluationTypeString = "Per Criteria";
                }

                if (Assessment.AssessmentType == AssessmentType.WrittenQuestion)
                {
                    EvaluationTypeString = "Written Question";
                }

                // The string is reset before building so repeated calls don't append twice. Each
                // name is followed by ", ", so IDs for "A" and "B" give "A, B, " with a trailing
                // separator.
                SecondaryMethodsString = "";
                if (Assessment.SecondaryMethods != null)
                {
                    foreach (int methodID in Assessment.SecondaryMethods)
                    {
                        Method method = _methodDataService.GetPrimaryMethodByID(methodID);
                        SecondaryMethodsString = SecondaryMethodsString + method.Name + ", ";
                    }
                }


                SupportMethodsString = "";
                if (Assessment.SupportMethods != null)
                {
                    foreach (int methodID in Assessment.SupportMethods)
                    {
                        Method method = _methodDataService.GetPrimaryMethodByID(methodID);
                        SupportMethodsString = SupportMethodsString + method.Name + ", ";
                    }
                }

                // A started assessment can only move on with Next; an unstarted one shows Start
                // and the edit-title option, but the title stays locked until Edit is pressed.
                if (Assessment.Started)
                {

                    ShowNextButtonVisible = true;
                    ShowStartButtonVisible = false;
                    ShowEditAssessmentTitle = false;
                    CanEditAssessmentTitle = false;
                    TitleEntryColour = Color.Transparent;
                    StartAssessmentButtonActive = false;
                }
                else
                {
                    ShowNextButtonVisible = false;
                    ShowStartButtonVisible = true;
                    ShowEditAssessmentTitle = true;
                    CanEditAssessmentTitle = false;
                    TitleEntryColour = Color.Transparent;
                    StartAssessmentButtonActive = true;
                    
                }

                // Runs only when an assessment was loaded.
                UpdatePanelAndButtons();
            }
            // Called outside the null check; `RefreshLearner` checks `Assessment` itself.
            RefreshLearner();

        }

    }
}
