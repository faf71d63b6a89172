/*
 * Backs the page where assessor, learner and travel times, the visit type and the off-the-job flag
 * are entered before an assessment is signed. OnAppearing loads the assessment, copies its numbers
 * into the string properties the page binds to, and sets which panels are shown and editable from
 * the user's role and the signatures already present. SaveUIAndAssessment parses those strings
 * back and saves the assessment. It runs before every Back or Next and on disappearing.
 * OnNextButton then either moves on to AssessmentSignatureViewModel or warns that a learner time
 * is missing.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Ninject;
using Meldaro.Enums;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Views;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class AssessmentSignatureDetailsViewModel : AssessmentBaseViewModel
    {
        /// <summary>
        /// Set to true after the missing-learner-time alert, so the next Next press clears it and
        /// goes to signing without repeating the time check. Each fresh OnAppearing resets it to
        /// false.
        /// </summary>
        private bool ShowMessageOnce;
        public ICommand BackButtonCommand => new Command(OnBackButton);
        public ICommand NextButtonCommand => new Command(OnNextButton);
        private readonly ISettingDataService _settingDataService
            = App.Container.Get<ISettingDataService>();
        private readonly IOrganisationUtilService _organisationUtilService
    = App.Container.Get<IOrganisationUtilService>();

        private bool _assessorAvailable;
        public bool AssessorAvailable
        {
            get { return _assessorAvailable; }
            set { SetProperty(ref _assessorAvailable, value); }
        }
        private bool _learnerOffTheJobAvailable;
        public bool LearnerOffTheJobAvailable
        {
            get { return _learnerOffTheJobAvailable; }
            set { SetProperty(ref _learnerOffTheJobAvailable, value); }
        }
        private bool _learnerOffTheJob;
        public bool LearnerOffTheJob
        {
            get { return _learnerOffTheJob; }
            set { SetProperty(ref _learnerOffTheJob, value); }
        }

        private bool _learnerAvailable;
        public bool LearnerAvailable
        {
            get { return _learnerAvailable; }
            set { SetProperty(ref _learnerAvailable, value); }
        }

        private bool _employerAvailable;
        public bool EmployerAvailable
        {
            get { return _employerAvailable; }
            set { SetProperty(ref _employerAvailable, value); }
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

        private int _visitSelectedIndex;
        public int VisitSelectedIndex
        {
            get { return _visitSelectedIndex; }
            set { SetProperty(ref _visitSelectedIndex, value); }
        }

        private string _assessorAssessmentTime;
        public string AssessorAssessmentTime
        {
            get { return _assessorAssessmentTime; }
            set { SetProperty(ref _assessorAssessmentTime, value); }
        }

        private string _assessorTravelTime;
        public string AssessorTravelTime
        {
            get { return _assessorTravelTime; }
            set { SetProperty(ref _assessorTravelTime, value); }
        }

        private string _learnerAssessmentTime;
        public string LearnerAssessmentTime
        {
            get { return _learnerAssessmentTime; }
            set { SetProperty(ref _learnerAssessmentTime, value); }
        }

        private bool _enableVisitType;
        public bool EnableVisitType
        {
            get { return _enableVisitType; }
            set { SetProperty(ref _enableVisitType, value); }
        }

        private ObservableCollection<string> _visitType;
        public ObservableCollection<string> VisitType
        {
            get { return _visitType; }
            set { SetProperty(ref _visitType, value); }
        }

        public AssessmentSignatureDetailsViewModel()
        {
            Title = "Assessment Signature Details";
        }

        private async void OnBackButton(object obj)
        {
            // Saves here because OnDisappearing saves only when PoppingViews is false.
            SaveUIAndAssessment();
            await _navigationService.GoBackAsync();
        }

        private async void OnNextButton(object obj)
        {
            // Saving first parses the learner time text into Assessment.LearnerTime, which the
            // checks below read.
            SaveUIAndAssessment();
            if (ShowMessageOnce)
            {
                ShowMessageOnce = false;
                await _navigationService.NavigateToAsync<AssessmentSignatureViewModel>(this);
                return;
            }
            // This organisation setting decides whether a learner time above zero is needed before
            // moving on.
            bool LearnerAssessmentTimeRequired = _organisationUtilService.GetOrganisationSettingFlag("LearnerAssessmentTime");
            // Assessor roles move on if they have not signed yet, if the assessment can't be
            // passed around, or if the learner has already signed. Only the remaining case is
            // checked for learner time.
            if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.TeacherAssessor)
            {
                if (Assessment.AssessorSignature == null)
                {
                    await _navigationService.NavigateToAsync<AssessmentSignatureViewModel>(this);
                    return;
                } 
                //If no one else to sign let them past
                else if (!_assessmentUtilService.CanPassAround(Assessment))
                {
                    await _navigationService.NavigateToAsync<AssessmentSignatureViewModel>(this);
                    return;
                } else if (Assessment.LearnerSignature == null)
                {
                    // This is reached only when the assessor has signed, the assessment can be
                    // passed around and the learner has not signed. With the setting on, a
                    // LearnerTime of 0 or less falls through to the alert.
                    if (LearnerAssessmentTimeRequired)
                    {

                        if (Assessment.LearnerTime > 0)
                        {
                            await _navigationService.NavigateToAsync<AssessmentSignatureViewModel>(this);
                            return;
                        }
                    }
                    else
                    {
                        await _navigationService.NavigateToAsync<AssessmentSignatureViewModel>(this);
                        return;
                    }

                } else
                {
                    await _navigationService.NavigateToAsync<AssessmentSignatureViewModel>(this);
                    return;
                }
        } else
            {
                //If no one else to sign let them past
                if (!_assessmentUtilService.CanPassAround(Assessment))
                {
                    await _navigationService.NavigateToAsync<AssessmentSignatureViewModel>(this);
                    return;
                }

                // This is the same learner time rule as the assessor branch, applied whether or
                // not the learner has signed.
                if (LearnerAssessmentTimeRequired)
                {
                    
                    if (Assessment.LearnerTime > 0)
                    {
                        await _navigationService.NavigateToAsync<AssessmentSignatureViewModel>(this);
                        return;
                    }
                }
                else
                {
                    await _navigationService.NavigateToAsync<AssessmentSignatureViewModel>(this);
                    return;
                }

            }
           
            // Reached only when learner time is required and not above zero. For example, with the
            // setting on and LearnerTime 0, the alert shows, and the next Next press proceeds
            // because of this flag.
            ShowMessageOnce = true;
            await MainPage.DisplayAlert("Learner time", "You must enter a learner time to continue.", "Okay");
           
            
        }

        public void OnAppearing()
        {
            // Values are reloaded only when PoppingViews is false. Otherwise the properties keep
            // what they held, including unsaved edits.
            if (!_appStateHolder.PoppingViews)
            {
                LearnerOffTheJobAvailable = _organisationUtilService.GetOrganisationSettingFlag("RecordTimeSpentOffTheJob");
                ShowMessageOnce = false;
                Assessment = _assessmentUtilService.LoadAssessment(0);
                // A null assessment counts as not off the job.
                LearnerOffTheJob = Assessment != null && Assessment.IsOffTheJob;
                if (Assessment != null)
                {


             
                // Everything below runs only when an assessment was loaded. With null, the
                // role-based visibility and enable flags keep their earlier values.
                UpdatePanelAndButtons();
                VisitType = new ObservableCollection<string>() { "Not specified", "Remote session", "Face to face" };
                // Stored visit types 1 to 3 map to picker indexes 0 to 2. Zero or a negative value
                // shows "Not specified". For example, stored 3 gives index 2, "Face to face".
                VisitSelectedIndex = Assessment.VisitType > 0 ? Assessment.VisitType - 1 : 0;
                // Times are shown as plain integer strings and parsed back in SaveUIAndAssessment.
                AssessorTravelTime = Assessment.TravelTime.ToString();
                AssessorAssessmentTime = Assessment.AssessorTime.ToString();
                LearnerAssessmentTime = Assessment.LearnerTime.ToString();
                if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.TeacherAssessor)
                {
                    //Assessor may be asked to pass around for learner
                    if (_assessmentUtilService.CanPassAround(Assessment))
                    {
                        // The assessor panel and visit type are editable until the assessor signs.
                        // The learner panel opens only after the assessor has signed and stays
                        // open until the learner signs, so signing happens in that order.
                        EnableAssessor = Assessment != null && Assessment.AssessorSignature == null;
                        EnableVisitType = EnableAssessor;
                        EnableLearner = Assessment != null && Assessment.AssessorSignature != null && Assessment.LearnerSignature == null;
                        AssessorAvailable = true;
                        LearnerAvailable = true;
                    }
                    else
                    {
                        // Without pass-around, both panels are shown but read-only.
                        AssessorAvailable = true;
                        LearnerAvailable = true;
                        EnableAssessor = false;
                        EnableLearner = false;
                        EnableVisitType = false;
                    }

                }
                else
                {
                    // The assessor panel is hidden for other roles. The learner panel and visit
                    // type stay editable until the learner has signed, then become read-only.
                    if (Assessment.LearnerSignature == null)
                    {
                        AssessorAvailable = false;
                        LearnerAvailable = true;
                        EnableAssessor = false;
                        EnableLearner = true;
                        EnableVisitType = true;
                    }
                    else
                    {
                        AssessorAvailable = false;
                        LearnerAvailable = true;
                        EnableAssessor = false;
                        EnableLearner = false;
                        EnableVisitType = false;
                    }
                }
                }
            }
        }

        /// <summary>
        /// Close pops back with PoppingViews set, so OnDisappearing would skip the save; what was
        /// typed is saved first.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            OnDisappearing();
            base.OnNavigationCloseButton();
        }

        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                // Edits are saved on disappearing only when views aren't being popped. Back and
                // Next have already saved for themselves.
                SaveUIAndAssessment();
            }
        }

        private void SaveUIAndAssessment()
        {
            if (Assessment != null)
            {
                // This reverses the mapping in OnAppearing: index 0 is saved as 1. A stored 0
                // therefore becomes 1 after the first save.
                Assessment.VisitType = VisitSelectedIndex + 1;
                // Parsing uses the current culture with NumberStyles.Number, so surrounding
                // spaces, a sign and group separators are accepted; "1,200" in an English culture
                // gives 1200. Text that doesn't parse, including empty text, is stored as 0.
                if (int.TryParse(AssessorAssessmentTime, NumberStyles.Number, null, out int assessorIntTime))
                {
                    Assessment.AssessorTime = assessorIntTime > Int32.MaxValue ? Int32.MaxValue : assessorIntTime;
                }
                else
                {
                    Assessment.AssessorTime = 0;
                }

                // Learner time follows the same parse-or-zero rule, and a time of 0 here later
                // triggers the learner time alert when the setting requires one.
                int learnerIntTime = 0;
                if (int.TryParse(LearnerAssessmentTime, NumberStyles.Number, null, out learnerIntTime))
                {
                    Assessment.LearnerTime = learnerIntTime > Int32.MaxValue ? Int32.MaxValue : learnerIntTime;
                }
                else
                {
                    Assessment.LearnerTime = 0;
                }

                int travelIntTime = 0;
                // Travel time uses the same parse-or-zero rule.
                if (int.TryParse(AssessorTravelTime, NumberStyles.Number, null, out travelIntTime))
                {
                    Assessment.TravelTime = travelIntTime > Int32.MaxValue ? Int32.MaxValue : travelIntTime;
                }
                else
                {
                    Assessment.TravelTime = 0;
                }
                // The off-the-job flag is saved even when the page hides its switch, keeping the
                // value loaded in OnAppearing.
                Assessment.IsOffTheJob = LearnerOffTheJob;
                // The returned assessment replaces the held one, so later saves and the checks in
                // OnNextButton use what SaveAssessment gives back.
                Assessment = _assessmentUtilService.SaveAssessment(Assessment);
            }
        }
    }
}
