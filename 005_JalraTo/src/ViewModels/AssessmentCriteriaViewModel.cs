/*
 * Builds the list of the current assessment's criteria for display and controls movement to the
 * next assessment steps. SetUpUI reloads the assessment from the util service, both in the
 * constructor and whenever the page appears, unless views are being popped. It turns each stored
 * criterion into a CriteriaRule entry labelled from its rule and unit. OnDisappearing saves the
 * assessment under the same popping condition. The Next command checks an organisation setting and
 * warns once about missing criteria before letting a second press continue.
 */
using FFImageLoading.Svg.Forms;
using Ninject;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using JalraTo.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// View Model for the Criteria for this Assessment
    /// </summary>
    public class AssessmentCriteriaViewModel : AssessmentBaseViewModel
    {
        // Properties
        private readonly IRuleDataService _ruleDataService = App.Container.Get<IRuleDataService>();
        private readonly IUnitDataService _unitDataService = App.Container.Get<IUnitDataService>();
        private readonly Meldaro.Services.Util.Interfaces.IOrganisationUtilService _organisationUtilService = App.Container.Get<Meldaro.Services.Util.Interfaces.IOrganisationUtilService>();

        /// <summary>
        /// Set when the missing-criteria alert has been shown, so the following Next press goes
        /// through; reset to false whenever navigation proceeds.
        /// </summary>
        private bool ShowMessageOnce;

        private bool _showPerCriteriaEvidence;
        public bool ShowPerCriteriaEvidence
        {
            get { return _showPerCriteriaEvidence; }
            set { SetProperty(ref _showPerCriteriaEvidence, value); }
        }

        private ObservableCollection<object> _criteriaRuleUI;
        /// <summary>
        /// The setter raises no change notification; SetUpUI raises it by name after filling the
        /// new collection.
        /// </summary>
        public ObservableCollection<object> CriteriaRuleUI
        {
            get { return _criteriaRuleUI; }
            set { _criteriaRuleUI = value; }
        }

        // Commands
        public ICommand BackButtonCommand => new Command(OnBackButton);
        public ICommand NextButtonCommand => new Command(OnNextButton);
        public ICommand AddCriteriaButtonCommand => new Command(OnAddCriteriaButton);
        public ICommand SelectRulePerCriteriaCommand => new Command<object>(OnSelectRulePerCriteria);

        #region Constructors and Destructors

        /// <summary>
        /// Constructor, setup the properties and the UI
        /// </summary>
        public AssessmentCriteriaViewModel()
        {
            Title = "Assessment Criteria";
            ShowMessageOnce = false;
            SetUpUI();
        }

        ~AssessmentCriteriaViewModel()
        {
        }

        public async void OnSelectRulePerCriteria(object obj)
        {
            // A null parameter passes the cast and is skipped by the check below; any other type
            // makes the cast throw InvalidCastException.
            CriteriaRule criteriaRule = (CriteriaRule)obj;
            if (criteriaRule != null)
            {
                await _navigationService.NavigateToAsync<AssessmentPerCriteriaViewModel>(criteriaRule, this);
            }
        }

        #endregion Constructors and Destructors

        #region Event Handlers

        /// <summary>
        /// Go to the learning aim view to add criteria
        /// </summary>
        private async void OnAddCriteriaButton()
        {
            // Enabled is recomputed by CanEditAssessment in SetUpUI, so criteria cannot be added
            // to an assessment that cannot be edited.
            if (Enabled)
            {
                await _navigationService.NavigateToAsync<AssessmentLearningAimViewModel>(this);
            }
        }

        /// <summary>
        /// Go back to the previous view
        /// </summary>
        private async void OnBackButton(object obj)
        {
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Check criteria are provided when required and go to the next view
        /// </summary>
        private async void OnNextButton(object obj)
        {
            var organisationAssessmentCriteriaRequired = _organisationUtilService.GetOrganisationSettingFlag("AssessmentCriteriaRequired");

            // Example: setting on, Criteria an empty list, flag false, so the alert shows and the
            // flag is set; the next press takes the else branch and navigates anyway. A null
            // Criteria list skips the alert.
            if(!ShowMessageOnce & organisationAssessmentCriteriaRequired && (Assessment.Criteria != null) && (Assessment.Criteria.Count <= 0))
            {
                ShowMessageOnce = true;
                await MainPage.DisplayAlert("Criteria required", "You must provide at least one piece of criteria.", "Okay");
            }
            else
            {
                ShowMessageOnce = false;
                await _navigationService.NavigateToAsync<AssessmentWrittenEvidenceViewModel>(this);
            }

        }

        /// <summary>
        /// Method to determine what happens when this page appears
        /// </summary>
        public void OnAppearing()
        {
            // Skipping the reload while views are popping keeps the current Assessment and list as
            // they are.
            if (!_appStateHolder.PoppingViews)
            {
                SetUpUI();
            }
        }

        /// <summary>
        /// Method to determine what happens when this page disappears
        /// </summary>
        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                // The save uses the same popping guard as the reload in OnAppearing.
                _assessmentUtilService.SaveAssessment(Assessment);
            }
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Method to set up the UI before showing this page
        /// </summary>
        private void SetUpUI()
        {
            // Each call replaces the Assessment reference with a fresh load and rebuilds the list
            // from scratch.
            Assessment = _assessmentUtilService.LoadAssessment(0);
            if (Assessment != null)
            {
                // Only PerCriteria assessments show evidence per criterion.
                ShowPerCriteriaEvidence = (Assessment.AssessmentType == AssessmentType.PerCriteria);
                CriteriaRuleUI = new ObservableCollection<object>();
                if (Assessment.Criteria != null)
                {
                    foreach (AssessmentCriteria assessmentCriteria in Assessment.Criteria)
                    {
                        if (assessmentCriteria != null)
                        {
                            // The attachment count is refreshed on every setup and is 0 when
                            // Attachments is null.
                            assessmentCriteria.NumberOfAttachments = (assessmentCriteria.Attachments != null) ? assessmentCriteria.Attachments.Count() : 0;
                            Rule learningAimRule = _ruleDataService.GetLearningAimRuleByRuleID(assessmentCriteria.RuleID);
                            // A criterion whose rule or unit cannot be found is left out of the
                            // displayed list but stays in Assessment.Criteria.
                            if (learningAimRule != null)
                            {
                                Unit unitForUnitMobileId = _unitDataService.GetUnitByUnitMobileId(learningAimRule.UnitMobileID);
                                if (unitForUnitMobileId != null)
                                {
                                    // The label joins unit and rule text. For example, Display
                                    // "Unit 1", Ref "1.2" and PlainText "Describe X" give "Unit 1,
                                    // 1.2 Describe X".
                                    CriteriaRuleUI.Add(new CriteriaRule { RuleID = learningAimRule.ID, RuleName = unitForUnitMobileId.Display + ", " + learningAimRule.Ref + " " + learningAimRule.PlainText, AssessmentCriteria = assessmentCriteria });
                                }
                            }
                        }
                    }
                    // Raised only when Criteria is not null; otherwise the new empty collection is
                    // assigned without notifying the view.
                    OnPropertyChanged("CriteriaRuleUI");
                }

                // Editability is worked out again on each setup, before the panel and buttons are
                // updated.
                Enabled = _assessmentUtilService.CanEditAssessment(Assessment);
                UpdatePanelAndButtons();
            }
        }

        #endregion Methods
    }
}
