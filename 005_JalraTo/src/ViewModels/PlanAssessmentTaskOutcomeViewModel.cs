/*
 * Lets the user choose which outcomes (unit elements) of one learning aim unit belong to the
 * current plan task, and can open the assessment criteria screen for a chosen outcome. OnAppearing
 * reads the task and learning aim context from the shared app state holder. It then loads the plan
 * and builds the title and the outcome checkbox list. It also subscribes to checkbox messages,
 * which OnDisappearing removes again. Checkbox messages insert or delete plan task elements
 * through the data service and refresh the selected-count text. Each row's checked state and
 * criteria count are read back from what the plan task already stores, keyed by the plan task
 * mobile ID in app state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Ninject;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Models;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class PlanAssessmentTaskOutcomeViewModel : PlanBaseViewModel
    {
        /// <summary>
        /// Field initializers resolve the services from the Ninject container when the view model
        /// is constructed.
        /// </summary>
        private readonly ILearningAimDataService _learningAimDataService = App.Container.Get<ILearningAimDataService>();
        private readonly IUnitDataService _unitDataService = App.Container.Get<IUnitDataService>();
        private readonly IPlanTaskDataService _planTaskDataService = App.Container.Get<IPlanTaskDataService>();
        private readonly IPlanTaskUtilService _planTaskUtilService = App.Container.Get<IPlanTaskUtilService>();
        
        private OutcomeCheckbox _selectedOutcomeCheckbox;
        private int _learningAimId;
        private string _learningAimUnitId;
        private string _outcomeTitle;
        private object _selectedLearningAimUnit;
        private object _selectedLearningAimPickerTitle;
        
        private List<LearningAim> _learningAimList;
        private ObservableCollection<object> _learningAimUnitsPickerListUI;
        private ObservableCollection<OutcomeCheckbox> _outcomesUI;
        private string _outcomeSelectedText;
        private List<AssessmentCriteria> _newAssessmentCriteria;
        private bool _showCheckboxes;
        private bool _canNavigateToCriteria;

        /// <summary>
        /// Each read of these properties creates a new Command instance.
        /// </summary>
        public ICommand SelectionChangedCommand => new Command<object>(OnSelectionChangedCommand);
        public ICommand NavigateChevronCommand => new Command<object>(OnNavigateChevronCommand);

        /// <summary>
        /// Only acts when criteria may be added and the argument is an OutcomeCheckbox. It records
        /// the element ID in app state, then navigates with the checkbox as parameter and this view
        /// model as the second argument.
        /// </summary>
        private async void OnNavigateChevronCommand(object obj)
        {
            if (CanNavigateToCriteria)
            {
                var outcome = obj as OutcomeCheckbox;
                if (outcome != null && outcome != null)
                {
                    _appStateHolder.PlanTaskSelectedElementID = outcome.ElementID;
                    await _navigationService.NavigateToAsync<PlanAssessmentTaskLACriteriaViewModel>(outcome, this);
                }
            }
        }

        public OutcomeCheckbox SelectedOutcomeCheckbox
        {
            get => _selectedOutcomeCheckbox;
            set => SetProperty(ref _selectedOutcomeCheckbox, value);
        }

        public int LearningAimId
        {
            get => _learningAimId;
            set => SetProperty(ref _learningAimId, value);
        }

        public string LearningAimUnitId
        {
            get => _learningAimUnitId;
            set => SetProperty(ref _learningAimUnitId, value);
        }

        public string OutcomeTitle
        {
            get => _outcomeTitle;
            set => SetProperty(ref _outcomeTitle, value);
        }

        /// <summary>
        /// A null value only clears the selection. A non-null value is cast to OutcomePicker, so
        /// any other type throws InvalidCastException; otherwise it copies the aim and unit IDs and
        /// rebuilds the outcome list.
        /// </summary>
        public object SelectedLearningAimUnit
        {
            get => _selectedLearningAimUnit;
            set
            {
                SetProperty(ref _selectedLearningAimUnit, value);
                var t = (OutcomePicker)value;

                if (t != null)
                {
                    LearningAimId = t.LearningAimUnit.LearningAimID;
                    LearningAimUnitId = t.LearningAimUnit.UnitID;
                    UpdateList();
                }
            }
        }

        public object SelectedLearningAimPickerTitle
        {
            get => _selectedLearningAimPickerTitle;
            set => SetProperty(ref _selectedLearningAimPickerTitle, value);
        }
        
        public List<LearningAim> LearningAimList
        {
            get => _learningAimList;
            set => SetProperty(ref _learningAimList, value);
        }

        public ObservableCollection<object> LearningAimUnitsPickerListUI
        {
            get => _learningAimUnitsPickerListUI;
            set => SetProperty(ref _learningAimUnitsPickerListUI, value);
        }

        /// <summary>
        /// This setter raises no change notification, so UpdateList calls OnPropertyChanged itself
        /// after replacing and filling the collection.
        /// </summary>
        public ObservableCollection<OutcomeCheckbox> OutcomesUI
        {
            get => _outcomesUI;
            set => _outcomesUI = value;
        }

        public string OutcomeSelectedText
        {
            get => _outcomeSelectedText;
            set => SetProperty(ref _outcomeSelectedText, value);
        }

        public List<AssessmentCriteria> NewAssessmentCriteria
        {
            get => _newAssessmentCriteria;
            set => SetProperty(ref _newAssessmentCriteria, value);
        }
        /// <summary>
        /// Relies on SelectedOutcomeCheckbox being non-null when criteria navigation is allowed;
        /// clearing SelectedLearningAimUnit first does not rebuild the list, because the setter
        /// ignores null.
        /// </summary>
        public async void OnSelectionChangedCommand(object obj)
        {
            if (CanNavigateToCriteria)
            {
                SelectedLearningAimUnit = null;
                _appStateHolder.PlanTaskSelectedElementID = SelectedOutcomeCheckbox.ElementID;
                await _navigationService.NavigateToAsync<PlanAssessmentTaskLACriteriaViewModel>(SelectedOutcomeCheckbox, this);
            }
        }   

        public bool ShowCheckboxes
        {
            get => _showCheckboxes;
            set => SetProperty(ref _showCheckboxes, value);
        }

        public bool CanNavigateToCriteria
        {
            get => _canNavigateToCriteria;
            set => SetProperty(ref _canNavigateToCriteria, value);
        }


        public PlanAssessmentTaskOutcomeViewModel()
        {
        }

        ~PlanAssessmentTaskOutcomeViewModel()
        {
        }

        /// <summary>
        /// Order matters: the plan must be loaded before Plan.Criteria is read, and LearningAimList
        /// must be filled before UpdateList iterates it.
        /// </summary>
        public void OnAppearing()
        {
            var mobileId = _appStateHolder.PlanTaskMobileID;
            CanNavigateToCriteria = _appStateHolder.PlanTaskAddCriteria;
            ShowCheckboxes = _appStateHolder.PlanTaskAddUnitOutcome;
            
            // The handlers read PlanTaskMobileID from app state when each message arrives, rather
            // than using the value captured above.
            MessagingCenter.Subscribe<OutcomeCheckbox, bool>(this,
                "Outcome_CheckBox_Selected", 
                (sender, flag) =>
                {
                    var planTaskMobileId = _appStateHolder.PlanTaskMobileID;
                    CheckBoxSelection(planTaskMobileId, sender, flag);
                });

            MessagingCenter.Subscribe<OutcomeCheckbox, bool>(this,
                "Outcome_CheckBox_DeSelected", 
                (sender, flag) =>
                {
                    var planTaskMobileId = _appStateHolder.PlanTaskMobileID;
                    CheckBoxDeSelection(planTaskMobileId, sender, flag);
                });
            
            Plan = _planUtilService.LoadPlan(0);

            SelectedLearningAimUnit = null;
            var planTask = _appStateHolder.PlanTaskSelectedUnit;
            // A UnitLearningAim parameter takes priority and is written back to app state, so a
            // later appearance without that parameter reuses the same aim and unit.
            if (Parameter is UnitLearningAim unitLearningAim)
            {
                LearningAimId = unitLearningAim.LearningAimID;
                LearningAimUnitId = unitLearningAim.Unit.ID;
                
                _appStateHolder.LearningAimId = LearningAimId;
                _appStateHolder.LearningAimUnitId = LearningAimUnitId;
            }
            else
            {
                LearningAimId = _appStateHolder.LearningAimId;
                LearningAimUnitId = _appStateHolder.LearningAimUnitId;
            }
            
            LearningAimList = _learningAimDataService.GetLearningAimsByLAID(LearningAimId);
            
            UpdatePickerList();
            UpdateList();

            NewAssessmentCriteria = Plan.Criteria;

            CountSelectedOutcomes();
            
            // Enabled comes from the plan utility's WithAssessorCanEdit check on the loaded plan.
            Enabled = _planUtilService.WithAssessorCanEdit(Plan);
        }

        /// <summary>
        /// Selection inserts by ElementID, but deselection deletes by ElementMobileID; in both
        /// cases the count is then re-queried from storage rather than adjusted in memory.
        /// </summary>
        private void CheckBoxSelection(int planTaskMobileId, OutcomeCheckbox outcomeCheckbox, bool flag)
        {
            outcomeCheckbox.IsChecked = true;
            _planTaskDataService.InsertPlanTaskElement(planTaskMobileId, outcomeCheckbox.ElementID);
            CountSelectedOutcomes();
        }
        
        private void CheckBoxDeSelection(int planTaskMobileId, OutcomeCheckbox outcomeCheckbox, bool flag)
        {
            outcomeCheckbox.IsChecked = false;
            _planTaskDataService.DeletePlanTaskElement(planTaskMobileId, outcomeCheckbox.ElementMobileID);
            CountSelectedOutcomes();
        }

        public void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<OutcomeCheckbox, bool>(this, "Outcome_CheckBox_Selected");
            MessagingCenter.Unsubscribe<OutcomeCheckbox, bool>(this, "Outcome_CheckBox_DeSelected");
        }

        /// <summary>
        /// Reuses the existing collection when there is one, clearing it so that bound pickers keep
        /// the same instance, then refreshes OutcomeTitle.
        /// </summary>
        private void UpdatePickerList()
        {
            if (LearningAimUnitsPickerListUI == null)
            {
                LearningAimUnitsPickerListUI = new ObservableCollection<object>();
            }
            else
            {
                LearningAimUnitsPickerListUI.Clear();
            }

            FetchOutcomeTitle();
        }

        /// <summary>
        /// The title joins unit display and title, e.g. "U1" and "Safety" give "U1 - Safety". When
        /// no unit is found it returns an empty string and leaves OutcomeTitle unchanged.
        /// </summary>
        private string FetchOutcomeTitle()
        {
            var t = _unitDataService.GetUnitByUnitMobileId(_appStateHolder.PlanTaskSelectedUnit);
            if (t != null)
            {
                OutcomeTitle = t.Display + " - " + t.Title;
                return OutcomeTitle;
            }

            return "";

        }

        private void UpdateList()
        {
            // Does nothing while no learning aim is known (ID 0), so OutcomesUI keeps its previous
            // value, which may be null.
            if (LearningAimId != 0)
            {
                OutcomesUI = new ObservableCollection<OutcomeCheckbox>();

                foreach (var learningAim in LearningAimList)
                {
                    if (learningAim.Units != null)
                    {
                        foreach (var unit in learningAim.Units)
                        {
                            // Only elements of the unit whose UnitID equals LearningAimUnitId
                            // become rows; one row is added per element, in stored order.
                            if (unit.UnitID == LearningAimUnitId && unit.Unit.Elements != null)
                            {
                                foreach (var element in unit.Unit.Elements)
                                {
                                    var add = _appStateHolder.PlanTaskAddCriteria;
                                    var count = 0;
                                    var isChecked = CheckElementExists(element.ID);
                                    // Criteria are only counted when adding criteria is allowed;
                                    // in that case element.Rules is iterated and must be non-null.
                                    if (add)
                                    {
                                        foreach (var rule in element.Rules)
                                        {
                                            // Counts the element's rules that already have
                                            // criteria on this plan task, e.g. three rules with
                                            // two stored give "2"; zero gives an empty string, so
                                            // no count is shown.
                                            if (CheckCriteriaExists(rule.ID))
                                            {
                                                count++;
                                            }
                                        }
                                    }

                                    // For example, Ref "1" and PlainTitle "Plan work" give "1.
                                    // Plan work".
                                    var outcomeName = $"{element.Ref}. {element.PlainTitle}";
                                    OutcomesUI.Add(new OutcomeCheckbox
                                    {
                                        ElementID = element.ID, 
                                        ElementMobileID = element.MobileID,
                                        UnitMobileID = element.UnitMobileID, 
                                        OutcomeName = outcomeName, 
                                        IsChecked = isChecked, 
                                        Count = count > 0 ? count.ToString() : ""
                                    });
                                }
                            }
                        }
                    }
                }

                OnPropertyChanged("OutcomesUI");
                CountSelectedOutcomes();
            }
        }

        /// <summary>
        /// The count covers every element stored for the plan task, not just those shown in the
        /// list, e.g. three stored elements give "(3 outcome(s) selected)".
        /// </summary>
        private void CountSelectedOutcomes()
        {
            var mobileId = _appStateHolder.PlanTaskMobileID;

            var selectedOutcomeCount = _planTaskDataService.GetElementsPlanTaskMobileID(mobileId).Count;
            OutcomeSelectedText = "(" + selectedOutcomeCount.ToString() + " outcome(s) selected)";
        }

        /// <summary>
        /// Each call re-fetches all outcomes of the plan task, so UpdateList makes one such query
        /// per element.
        /// </summary>
        private bool CheckElementExists(int elementId)
        {
            var planTaskMobileId = _appStateHolder.PlanTaskMobileID;
            var existingPlanElement = _planTaskUtilService.GetOutcomesPlanTaskMobileID(planTaskMobileId)
                .Where(pt => pt.ElementID == elementId).ToList();
            return existingPlanElement.Count > 0;
        }

        /// <summary>
        /// Each call likewise re-fetches all criteria of the plan task, which happens once per rule
        /// while rows are built.
        /// </summary>
        private bool CheckCriteriaExists(int ruleID)
        {
            var planTaskMobileId = _appStateHolder.PlanTaskMobileID;
            var existingPlanElement = _planTaskUtilService.GetCriteriaPlanTaskMobileID(planTaskMobileId)
                .Where(pt => pt.RuleID == ruleID).ToList();
            return existingPlanElement.Count > 0;
        }
    }
}
