/*
 * Lists the rules (criteria) of the element chosen in shared app state as checkbox rows. Each row
 * starts checked when the current plan task already has a criteria record for that rule, and a "N
 * criteria selected" label is kept. OnAppearing builds the rows through SetUpUI, then subscribes
 * to the select and deselect messages that RuleCheckbox rows send. Each message writes or deletes
 * a plan task criteria record and recounts from stored data. OnDisappearing removes both
 * subscriptions, so the two calls bracket the time the view model reacts to checkbox messages.
 */
using Newtonsoft.Json.Linq;
using Ninject;
using JalraTo.Models;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class PlanAssessmentTaskLACriteriaViewModel : PlanBaseViewModel
    {
        #region fields
        /// <summary>
        /// The services are resolved from the app's Ninject container as each instance is built,
        /// not passed through the constructor.
        /// </summary>
        private readonly IRuleDataService _ruleDataService = App.Container.Get<IRuleDataService>();
        private readonly IElementDataService _elementDataService = App.Container.Get<IElementDataService>();
        private readonly IPlanTaskDataService _planTaskDataService = App.Container.Get<IPlanTaskDataService>();
        private readonly IPlanTaskUtilService _planTaskUtilService = App.Container.Get<IPlanTaskUtilService>();
        #endregion

        #region properties
        private object _selectedLearningAim;
        public object SelectedLearningAim
        {
            get => _selectedLearningAim;
            set => SetProperty(ref _selectedLearningAim, value);
        }
        
        private object _selectedLearningAimPickerTitle;
        public object SelectedLearningAimPickerTitle
        {
            get => _selectedLearningAimPickerTitle;
            set => SetProperty(ref _selectedLearningAimPickerTitle, value);
        }

        private string _pickerTitle = "";
        public string PickerTitle
        {
            get { return _pickerTitle; }
            set => SetProperty(ref _pickerTitle, value);
        }

        private string _criteriaTitle;
        public string CriteriaTitle
        {
            get => _criteriaTitle;
            set => SetProperty(ref _criteriaTitle, value);
        }

        /// <summary>
        /// The setter stores the collection without raising a change notification, unlike the other
        /// properties.
        /// </summary>
        private ObservableCollection<object> _learningAimStandardPickerList;
        public ObservableCollection<object> LearningAimStandardPickerList
        {
            get => _learningAimStandardPickerList;
            set
            {
                _learningAimStandardPickerList = value;
            }
        }

        private object _selectedLearningAimUnit;
        public object SelectedLearningAimUnit
        {
            get => _selectedLearningAimUnit;
            set => SetProperty(ref _selectedLearningAimUnit, value);
        }

        private ObservableCollection<object> _units;
        public ObservableCollection<object> Units
        {
            get => _units;
            set => SetProperty(ref _units, value);
        }
        private int _learningAimID;
        public int LearningAimID
        {
            get => _learningAimID;
            set => SetProperty(ref _learningAimID, value);
        }

        private string _criteriaSelectedText;
        public string CriteriaSelectedText
        {
            get => _criteriaSelectedText;
            set => SetProperty(ref _criteriaSelectedText, value);
        }

        private bool _showCheckboxes;
        public bool ShowCheckboxes
        {
            get => _showCheckboxes;
            set => SetProperty(ref _showCheckboxes, value);
        }

        /// <summary>
        /// The number of the selected element's rules that have a criteria record on the current
        /// plan task. SetUpUI and RecalculateCount set it, and it feeds CriteriaSelectedText.
        /// </summary>
        private int OverallCount;

        #endregion

        #region constructor
        public PlanAssessmentTaskLACriteriaViewModel()
        {
        }

        ~PlanAssessmentTaskLACriteriaViewModel()
        {
        }
        #endregion

        #region methods
        public void OnAppearing()
        {
            var planTaskMobileID = _appStateHolder.PlanTaskMobileID;
            SetUpUI();

            // The handler reads PlanTaskMobileID again when each message arrives, so it acts on
            // whichever plan task is current at that moment.
            MessagingCenter.Subscribe<RuleCheckbox, bool>(this, "Rule_CheckBox_Selected", (sender, flag) =>
            {
                var planTaskMobileID = _appStateHolder.PlanTaskMobileID;
                CheckBoxSelection(planTaskMobileID, sender, flag);
            });

            MessagingCenter.Subscribe<RuleCheckbox, bool>(this, "Rule_CheckBox_DeSelected", (sender, flag) =>
            {
                var planTaskMobileID = _appStateHolder.PlanTaskMobileID;
                CheckBoxDeSelection(planTaskMobileID, sender, flag);
            });
        }

        /// <summary>
        /// Checks the row, stores a criteria record linking the plan task to the rule, then
        /// recounts from the store so the label follows persisted data.
        /// </summary>
        private void CheckBoxSelection(int planTaskMobileId, RuleCheckbox ruleCheckbox, bool flag)
        {
            ruleCheckbox.IsChecked = true;
            _planTaskDataService.InsertPlanTaskCriteria(planTaskMobileId, ruleCheckbox.RuleID);
            RecalculateCount();
        }

        /// <summary>
        /// Unchecks the row, deletes the plan task's criteria record for this rule, then recounts
        /// from the store.
        /// </summary>
        private void CheckBoxDeSelection(int planTaskMobileId, RuleCheckbox ruleCheckbox, bool flag)
        {
            ruleCheckbox.IsChecked = false;
            _planTaskDataService.DeletePlanTaskCriteria(planTaskMobileId, ruleCheckbox.RuleID);
            RecalculateCount();
        }

        public void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<RuleCheckbox, bool>(this, "Rule_CheckBox_Selected");
            MessagingCenter.Unsubscribe<RuleCheckbox, bool>(this, "Rule_CheckBox_DeSelected");
            SelectedLearningAimUnit = null;
        }

        private void SetUpUI()
        {
            ShowCheckboxes = _appStateHolder.PlanTaskAddCriteria;

            var overAllCount = 0;
            // A LearningAimStandard passed as the navigation parameter takes precedence over the
            // one held in app state.
            if (Parameter is LearningAimStandard learningAimStandard)
            {
                LearningAimID = learningAimStandard.LearningAim.ID;
            }
            else
            {
                LearningAimID = _appStateHolder.PlanTaskLearningAimStandard.LearningAim.ID;
            }

            Plan = _planUtilService.LoadPlan();

            SelectedLearningAimUnit = null;
            LearningAimStandard selectedLearningAimSelected = null;

            // This call sets CriteriaTitle as a side effect; its return value is not kept.
            FetchOutcomeTitle();

            Units = new ObservableCollection<object>();

            // Rules are looked up by the element's MobileID, so the element is fetched by its ID
            // first.
            var elementMobileID = _elementDataService.GetElementByElementID(_appStateHolder.PlanTaskSelectedElementID).MobileID;
            var ruleItems = _ruleDataService.GetRulesByElementMobileID(elementMobileID);

            foreach (var rule in ruleItems)
            {
                // Each check queries the plan task's criteria again, giving one query per rule.
                var checkBool = CheckCriteriaExists(rule.ID);

                // For example, Ref "2.1" and PlainText "Describe the task" give "2.1. Describe the
                // task".
                var ruleText = rule.Ref + ". " + rule.PlainText;
                Units.Add(new RuleCheckbox { RuleID = rule.ID, RuleName = ruleText, IsChecked = checkBool });
                if (checkBool)
                {
                    overAllCount++;
                }
            }
            // Raises a change for Units again after the rows are added to the new collection.
            OnPropertyChanged("Units");

            SelectedLearningAim = selectedLearningAimSelected;

            OverallCount = overAllCount;
            // For example, 2 checked rules give "(2 criteria selected )".
            CriteriaSelectedText = "(" + OverallCount.ToString() + " criteria selected )";

            Enabled = _planUtilService.WithAssessorCanEdit(Plan);
        }

        /// <summary>
        /// Rebuilds the count from the stored criteria records instead of the in-memory rows,
        /// fetching the element and its rules again.
        /// </summary>
        private void RecalculateCount()
        {
            var overAllCount = 0;
            var elementMobileID = _elementDataService.GetElementByElementID(_appStateHolder.PlanTaskSelectedElementID).MobileID;
            var ruleItems = _ruleDataService.GetRulesByElementMobileID(elementMobileID);

            foreach (var rule in ruleItems)
            {
                if (CheckCriteriaExists(rule.ID))
                {
                    overAllCount++;
                }
            }

            OverallCount = overAllCount;
            CriteriaSelectedText = "(" + OverallCount.ToString() + " criteria selected )";
        }

        /// <summary>
        /// Sets CriteriaTitle to "Ref - Title", for example "A1 - Plan work". If no element
        /// matches, it returns "" and leaves CriteriaTitle unchanged.
        /// </summary>
        private string FetchOutcomeTitle()
        {
            var outcome = _elementDataService.GetElementByElementID(_appStateHolder.PlanTaskSelectedElementID);
            if (outcome != null)
            {
                return CriteriaTitle = outcome.Ref + " - " + outcome.Title;
            }
            return "";
        }

        /// <summary>
        /// True when at least one criteria record of the current plan task has this rule ID.
        /// Duplicate records still give true.
        /// </summary>
        private bool CheckCriteriaExists(int ruleID)
        {
            var planTaskMobileID = _appStateHolder.PlanTaskMobileID;
            var ptRuleUnitElementInfo = _planTaskUtilService.GetCriteriaPlanTaskMobileID(planTaskMobileID).Where(pt => pt.RuleID == ruleID).ToList();

            return (ptRuleUnitElementInfo.Count > 0);
        }
        #endregion
    }
}
