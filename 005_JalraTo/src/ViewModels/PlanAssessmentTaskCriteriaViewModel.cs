/*
 * Shows either the units and outcomes or the criteria of the plan task whose mobile ID is held in
 * the shared app state, and two filter buttons switch between the two lists. OnAppearing resets
 * the app-state mode flags and runs SetUpUI. SetUpUI loads the plan, works out whether it may be
 * edited, switches to unit/outcome mode and rebuilds the rows through UpdateListUi. Each mode
 * command writes its own set of app-state flags before rebuilding. The add button and the criteria
 * rows navigate onward, passing this view model as the caller. When the task's method is a
 * written-questions method, the rows come from the task's written question form instead, and
 * OnDisappearing saves the plan unless views are being popped.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using JalraTo.Models;
using JalraTo.Views;

using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

using Meldaro.Models.Database;
using Meldaro.Models.Models;

using Ninject;
using Meldaro.Enums;
using Rule = Meldaro.Models.Database.Rule;
using MethodCategory = Meldaro.Enums.MethodCategory;

namespace JalraTo.ViewModels
{
    public class PlanAssessmentTaskCriteriaViewModel : PlanBaseViewModel
    {
        /// <summary>
        /// Services are resolved from the Ninject container when the instance is created, not
        /// passed in through the constructor.
        /// </summary>
        private readonly IPlanTaskUtilService _planTaskUtilService = App.Container.Get<IPlanTaskUtilService>();

        private readonly IMethodDataService _methodDataService = App.Container.Get<IMethodDataService>();
        private readonly IWrittenQuestionFormDataService _writtenQuestionFormDataService = App.Container.Get<IWrittenQuestionFormDataService>();
        private readonly IRuleDataService _ruleDataService = App.Container.Get<IRuleDataService>();

        /// <summary>
        /// Set by each UpdateListUi run. SetUpUI reads it afterwards for ShowAddButtons, so it
        /// always holds the task from the latest rebuild.
        /// </summary>
        private PlanTask PlanTask;

        // buttons for filtering
        public Button OutcomeUnitButton;

        /// <summary>
        /// Both button fields are assigned from outside this class, and UpdateListUi recolours them
        /// only once both are non-null.
        /// </summary>
        public Button CriteriaButton;

        public ICommand AddCriteriaButtonCommand => new Command(OnAddCriteriaButton);

        private string _addCriteriaButtonTitle;

        public ICommand SelectRulePerCriteriaCommand => new Command<object>(OnSelectRulePerCriteria);

        public ICommand OutcomeUnitButtonCommand => new Command(OnOutcomeUnitPressedCommand);
        public ICommand CriteriaButtonCommand => new Command(OnCriteriaPressedCommand);

        public string AddCriteriaButtonTitle
        {
            get => _addCriteriaButtonTitle;
            set
            {
                SetProperty(ref _addCriteriaButtonTitle, value);
            }
        }

        private bool _nonWrittenQuestion;

        public bool NonWrittenQuestion
        {
            get => _nonWrittenQuestion;
            set
            {
                SetProperty(ref _nonWrittenQuestion, value);
            }
        }

        private bool _outcomeUnitSelected;

        public bool OutcomeUnitSelected
        {
            get => _outcomeUnitSelected;
            set
            {
                SetProperty(ref _outcomeUnitSelected, value);
            }
        }

        private bool _criteriaSelected;

        public bool CriteriaSelected
        {
            get => _criteriaSelected;
            set
            {
                SetProperty(ref _criteriaSelected, value);
            }
        }

        /// <summary>
        /// The setter raises no change notification, so code that replaces the collection must call
        /// OnPropertyChanged itself, as UpdateListUi does at its end.
        /// </summary>
        private ObservableCollection<object> _outcomeUnitCriteriaUI;

        public ObservableCollection<object> OutcomeUnitCriteriaUI
        {
            get => _outcomeUnitCriteriaUI;
            set
            {
                _outcomeUnitCriteriaUI = value;
            }
        }

        private List<PlanTaskOutcomeUnitCriteria> _outcomeUnitCriteriaList;

        public List<PlanTaskOutcomeUnitCriteria> OutcomeUnitCriteriaList
        {
            get => _outcomeUnitCriteriaList;
            set
            {
                _outcomeUnitCriteriaList = value;
            }
        }

        private bool _showAddButtons;

        public bool ShowAddButtons
        {
            get => _showAddButtons;
            set => SetProperty(ref _showAddButtons, value);
        }

        ~PlanAssessmentTaskCriteriaViewModel()
        {

        }

        #region ctor

        public PlanAssessmentTaskCriteriaViewModel()
        {
            Title = "Plan Task Criteria";
        }

        /// <summary>
        /// The tapped row arrives as object and is cast to CriteriaRule. A null row does nothing;
        /// otherwise the row and this view model go to the navigation to
        /// AssessmentPerCriteriaViewModel.
        /// </summary>
        public async void OnSelectRulePerCriteria(object obj)
        {
            CriteriaRule item = (CriteriaRule)obj;
            if (item != null)
                await _navigationService.NavigateToAsync<AssessmentPerCriteriaViewModel>(item, this);
        }

        /// <summary>
        /// Ignored while Enabled is false, so a plan that cannot be edited never reaches
        /// PlanAssessmentTaskLAViewModel from here.
        /// </summary>
        private async void OnAddCriteriaButton()
        {
            if (Enabled)
            {
                await _navigationService.NavigateToAsync<PlanAssessmentTaskLAViewModel>(this);
            }
        }


        public void OnAppearing()
        {
            // When the app state reports views being popped, the list, the mode flags and Enabled
            // are all left as they were.
            if (!_appStateHolder.PoppingViews)
            {
                _appStateHolder.PlanTaskUnitOutcome = false;
                _appStateHolder.PlanTaskCriteria = false;
                SetUpUI();

                // Assigned after SetUpUI and without its logged-in check, so this is the value
                // Enabled keeps once the page has appeared.
                Enabled = _planUtilService.WithAssessorCanEdit(Plan);
            }
        }

        public void OnDisappearing()
        {
            Debug.WriteLine("COMMON >>> PlanProjectCriteriaViewModel.OnDisappearing");

            // Uses the same PoppingViews condition as OnAppearing, so the plan is saved only on
            // the appearances that also rebuilt it.
            if (!_appStateHolder.PoppingViews)
            {
                _planUtilService.SavePlan(Plan);
            }
        }

        #endregion

        #region private methods

        private void SetUpUI()
        {
            Debug.WriteLine("PlanProjectCriteriaViewModel.SetUpUI");

            OutcomeUnitSelected = true;
            CriteriaSelected = false;

            // Nothing below except the ShowAddButtons line runs when LoadPlan returns null.
            Plan = _planUtilService.LoadPlan(0);
            if (Plan != null)
            {
                // Editing needs both a logged-in assessor and WithAssessorCanEdit allowing it for
                // this plan.
                if (_appStateHolder.IsAssessorLoggedIn())
                    Enabled = _planUtilService.WithAssessorCanEdit(Plan);
                else
                    Enabled = false;

                // Switching to unit/outcome mode already rebuilds the rows, so UpdateListUi then
                // runs a second time with the same flags.
                OnOutcomeUnitPressedCommand();
                UpdateListUi();

                UpdatePanelAndButtons();

                
            }


            // Must come after the rebuild because PlanTask and NonWrittenQuestion are set there.
            // For example, Enabled true, a non-written method and AssessmentTemplateID 5 give
            // false, while the same task with ID null or 0 gives true.
            ShowAddButtons = Enabled && NonWrittenQuestion && PlanTask != null && (PlanTask.AssessmentTemplateID == 0 || PlanTask.AssessmentTemplateID == null);

        }

        /// <summary>
        /// Reloads PlanTask, decides the written-question case, recolours the filter buttons and
        /// then refills OutcomeUnitCriteriaUI from either the unit/outcome/criteria lists or the
        /// written question form.
        /// </summary>
        private void UpdateListUi()
        {
            NonWrittenQuestion = true;

            int planTaskMobileID = (int)_appStateHolder?.PlanTaskMobileID;
            PlanTask = _planTaskUtilService.LoadPlanTask(planTaskMobileID);

            // No task, a MethodID of 0 or less, or an ID that finds no method all leave
            // NonWrittenQuestion true; only a found method of category WrittenQuestions makes it
            // false.
            if (PlanTask != null && PlanTask.MethodID > 0)
            {
                Method method = _methodDataService.GetPrimaryMethodByID(PlanTask.MethodID);

                if (method != null)
                {
                    NonWrittenQuestion = method.MethodCategory != MethodCategory.WrittenQuestions;
                }
            }
            else
            {
                NonWrittenQuestion = true;
            }
            
            List<PlanTaskRuleUnitElement> list = new List<PlanTaskRuleUnitElement>();

            // The active filter gets blue text on a light tint and the other turns black on
            // transparent.
            if (OutcomeUnitButton != null && CriteriaButton != null)
            {
                if (OutcomeUnitSelected)
                {
                    OutcomeUnitButton.TextColor = Color.Blue;
                    OutcomeUnitButton.BackgroundColor = Color.FromHex("#E5EAFB");

                    CriteriaButton.TextColor = Color.Black;
                    CriteriaButton.BackgroundColor = Color.Transparent;
                }

                if (CriteriaSelected)
                {
                    CriteriaButton.TextColor = Color.Blue;
                    CriteriaButton.BackgroundColor = Color.FromHex("#E5EAFB");

                    OutcomeUnitButton.TextColor = Color.Black;
                    OutcomeUnitButton.BackgroundColor = Color.Transparent;
                }
            }

           
            // In unit/outcome mode, units come first and are followed by outcomes.
            if (OutcomeUnitSelected)
            {
                // add units
                list.AddRange(_planTaskUtilService.GetUnitsPlanTaskMobileID(planTaskMobileID));

                // add outcomes
                list.AddRange(_planTaskUtilService.GetOutcomesPlanTaskMobileID(planTaskMobileID));
            }

            if (CriteriaSelected)
            {
                // Criteria mode replaces the list outright instead of appending to it.
                list = _planTaskUtilService.GetCriteriaPlanTaskMobileID(planTaskMobileID);
            }

            // A new collection on every rebuild means stale rows never carry over between modes.
            OutcomeUnitCriteriaUI = new ObservableCollection<object>();

            if (NonWrittenQuestion)
            {
                if (list != null)
                {
                    foreach (PlanTaskRuleUnitElement dto in list)
                    {
                        // UnitID stays nullable, while ElementID and RuleID are cast to int.
                        OutcomeUnitCriteriaUI.Add(new PlanTaskOutcomeUnitCriteria
                        {
                            ElementID = (int)dto?.ElementID,
                            UnitID = dto?.UnitID,
                            RuleID = (int)dto?.RuleID,
                            Title = dto?.Title
                        });
                    }
                }
            }
            // written questions in Plan Task > Criteria
            else
            {
                // Reached only when PlanTask was loaded and its method was found to be a
                // written-questions one, so PlanTask is non-null here.
                int formId = (int)PlanTask.WrittenQuestionFormID;

                foreach (Rule rule in _writtenQuestionFormDataService.GetWrittenQuestionCriteriasByFormId(formId))
                {
                    Rule ruleWithLASpec = _ruleDataService.GetLearningAimRuleByRuleID(rule.ID);

                    // These rows belong to no element or unit, hence ElementID 0 and UnitID null.
                    // The title joins the rule's Ref with the plain text of its learning-aim rule,
                    // e.g. "2.1" and "Explain risks" give "2.1 Explain risks".
                    OutcomeUnitCriteriaUI.Add(new PlanTaskOutcomeUnitCriteria()
                    {
                        ElementID = 0,
                        UnitID = null,
                        RuleID = rule.ID,
                        Title = rule.Ref + " " + ruleWithLASpec.PlainText
                    });
                }
            }

            // critical!
            OnPropertyChanged(nameof(OutcomeUnitCriteriaUI));
        }

        /// <summary>
        /// Unit/outcome mode sets PlanTaskUnitOutcome and PlanTaskAddUnitOutcome and clears the two
        /// criteria flags; OnCriteriaPressedCommand does the opposite.
        /// </summary>
        private void OnOutcomeUnitPressedCommand()
        {
            AddCriteriaButtonTitle = "+ Add unit/outcome";

            _appStateHolder.PlanTaskCriteria = false;
            _appStateHolder.PlanTaskUnitOutcome = true;
            _appStateHolder.PlanTaskAddUnitOutcome = true;
            _appStateHolder.PlanTaskAddCriteria = false;

            OutcomeUnitCriteriaUI = new ObservableCollection<object>();

            OutcomeUnitSelected = true;
            CriteriaSelected = false;

            UpdateListUi();
        }

        /// <summary>
        /// Mirrors OnOutcomeUnitPressedCommand: the add title and all four app-state flags flip to
        /// criteria mode before the rows are rebuilt.
        /// </summary>
        private void OnCriteriaPressedCommand()
        {
            AddCriteriaButtonTitle = "+ Add criteria";

            _appStateHolder.PlanTaskCriteria = true;
            _appStateHolder.PlanTaskUnitOutcome = false;
            _appStateHolder.PlanTaskAddUnitOutcome = false;
            _appStateHolder.PlanTaskAddCriteria = true;

            OutcomeUnitCriteriaUI = new ObservableCollection<object>();

            OutcomeUnitSelected = false;
            CriteriaSelected = true;

            UpdateListUi();
        }

        #endregion
    }
}
