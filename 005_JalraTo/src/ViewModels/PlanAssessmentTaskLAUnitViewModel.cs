/*
 * Lists the units of the current learning aim as rows that can attach a unit to the current plan
 * task, and fills a picker with the learner's learning aims and standards. SetUpUI builds the
 * picker, the rows and a "N unit selected" label from the data services and shared app state.
 * OnAppearing runs SetUpUI, then subscribes to the checkbox messages sent by UnitLearningAim rows;
 * these insert or delete plan task unit records and recount. Selecting a row or tapping its
 * chevron navigates to PlanAssessmentTaskOutcomeViewModel with that row as the parameter.
 * OnDisappearing unsubscribes both messages and clears the selected row.
 */
using Ninject;
using JalraTo.Models;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class PlanAssessmentTaskLAUnitViewModel : PlanBaseViewModel
    {
        #region fields
        private readonly ILearningAimDataService _learningAimDataService = App.Container.Get<ILearningAimDataService>();
        private readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();
        private readonly IPlanTaskDataService _planTaskDataService = App.Container.Get<IPlanTaskDataService>();
        private readonly IPlanTaskUtilService _planTaskUtilService = App.Container.Get<IPlanTaskUtilService>();
        #endregion

        #region properties
        /// <summary>
        /// The total number of the current plan task's unit records that match a unit of the
        /// current learning aim. UpdateCount changes it only while ShowCheckboxes is true.
        /// </summary>
        private int OverAllCount;

        private object _selectedLearningAim;
        public object SelectedLearningAim
        {
            get => _selectedLearningAim;
            set => SetProperty(ref _selectedLearningAim, value);
        }
        /// <summary>
        /// Each read of this property builds a new Command that wraps the handler.
        /// </summary>
        public ICommand SelectionChangedCommand
        {
            get
            {
                return new Command<object>(OnSelectionChangedCommand);
            }
        }

        public ICommand NavigateChevronCommand
        {
            get
            {
                return new Command<object>(OnNavigateChevronCommand);
            }
        }

        /// <summary>
        /// Ignores any argument that is not a UnitLearningAim. Before navigating, it stores the
        /// unit's MobileID in app state as PlanTaskSelectedUnit, then passes the row and this view
        /// model to the navigation service.
        /// </summary>
        private async void OnNavigateChevronCommand(object obj)
        {

            if (obj is UnitLearningAim unitLearningAim)
            {
                if (unitLearningAim != null)
                {
                    _appStateHolder.PlanTaskSelectedUnit = unitLearningAim.Unit.MobileID;
                    await _navigationService.NavigateToAsync<PlanAssessmentTaskOutcomeViewModel>(unitLearningAim, this);
                }
            }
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

        /// <summary>
        /// The setter raises no change notification, so SetUpUI raises the notification for Units
        /// itself once the rows are added.
        /// </summary>
        private ObservableCollection<object> _units;
        public ObservableCollection<object> Units
        {
            get => _units;
            set => _units = value;
        }

        private int _learningAimID;
        public int LearningAimID
        {
            get => _learningAimID;
            set => SetProperty(ref _learningAimID, value);
        }

        private string _unitSelectedText;
        public string UnitSelectedText
        {
            get => _unitSelectedText;
            set => SetProperty(ref _unitSelectedText, value);
        }

        private bool _showCheckboxes;
        public bool ShowCheckboxes
        {
            get => _showCheckboxes;
            set => SetProperty(ref _showCheckboxes, value);
        }
        #endregion

        #region constructor
        public PlanAssessmentTaskLAUnitViewModel()
        {
        }

        ~PlanAssessmentTaskLAUnitViewModel()
        {
        }
        #endregion

        #region methods
        public void OnAppearing()
        {
            var planTaskMobileID = _appStateHolder.PlanTaskMobileID;
            SetUpUI();

            // The handlers read PlanTaskMobileID again when each message arrives instead of using
            // the value read above.
            MessagingCenter.Subscribe<UnitLearningAim, bool>(this, "UnitLearningAim_CheckBox_Selected", (sender, flag) =>
            {
                var planTaskMobileID = _appStateHolder.PlanTaskMobileID;
                CheckBoxSelection(planTaskMobileID, sender, flag);
            });

            MessagingCenter.Subscribe<UnitLearningAim, bool>(this, "UnitLearningAim_CheckBox_DeSelected", (sender, flag) =>
            {
                var planTaskMobileID = _appStateHolder.PlanTaskMobileID;
                CheckBoxDeSelection(planTaskMobileID, sender, flag);
            });
        }

        /// <summary>
        /// Checks the row, stores a plan task unit record keyed by the unit's ID, not its MobileID,
        /// then recomputes the selected count.
        /// </summary>
        private void CheckBoxSelection(int planTaskMobileId, UnitLearningAim unitLearningAim, bool flag)
        {
            unitLearningAim.IsChecked = true;
            _planTaskDataService.InsertPlanTaskUnit(planTaskMobileId, unitLearningAim.Unit.ID);
            UpdateCount();
        }

        /// <summary>
        /// Unchecks the row, deletes the plan task unit record for the unit's ID, then recomputes
        /// the selected count.
        /// </summary>
        private void CheckBoxDeSelection(int planTaskMobileId, UnitLearningAim unitLearningAim, bool flag)
        {
            unitLearningAim.IsChecked = false;
            _planTaskDataService.DeletePlanTaskUnit(planTaskMobileId, unitLearningAim.Unit.ID);
            UpdateCount();
        }

        public void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<UnitLearningAim, bool>(this, "UnitLearningAim_CheckBox_Selected");
            MessagingCenter.Unsubscribe<UnitLearningAim, bool>(this, "UnitLearningAim_CheckBox_DeSelected");
            SelectedLearningAimUnit = null;
        }

        /// <summary>
        /// Navigates only while a row is selected, and clears that selection before the navigation
        /// is awaited.
        /// </summary>
        public async void OnSelectionChangedCommand(object obj)
        {
            var unitLearningAim = (UnitLearningAim)obj;
            if (SelectedLearningAimUnit != null)
            {
                SelectedLearningAimUnit = null;
                await _navigationService.NavigateToAsync<PlanAssessmentTaskOutcomeViewModel>(unitLearningAim, this);
            }
        }

        private void SetUpUI()
        {
            // The app state flag decides both whether rows show checkboxes and whether outcome and
            // unit counts are computed.
            ShowCheckboxes = _appStateHolder.PlanTaskAddUnitOutcome;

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

            // The picker is filled only when a user record exists for the plan's learner.
            var user = _userDataService.GetUserById(Plan.LearnerID);
            LearningAimStandardPickerList = new ObservableCollection<object>();
            if (user != null && LearningAimStandardPickerList != null)
            {
                var learningAimsWithStandards = _learningAimDataService.GetLearningAimWithStandardByUserID(user.ID);
                // Every learning aim with a standard goes into the picker. The entry whose
                // LearningAim.ID equals LearningAimID becomes the selection; if several match, the
                // last one wins.
                foreach (var learningAimsWithStandard in learningAimsWithStandards)
                {
                    LearningAimStandardPickerList.Add(learningAimsWithStandard);

                    if (LearningAimID == learningAimsWithStandard.LearningAim.ID)
                    {
                        selectedLearningAimSelected = learningAimsWithStandard;
                    }
                }

                SelectedLearningAim = selectedLearningAimSelected;
                // The picker title comes from the standard of the learning aim fetched again by
                // the selected entry's ID.
                var learningAim = _learningAimDataService.GetLearningAimByLAID(((LearningAimStandard)SelectedLearningAim).LearningAim.ID);
                PickerTitle = learningAim.Standard.Title;
            }
            // Needed because the LearningAimStandardPickerList setter does not notify bindings.
            OnPropertyChanged("LearningAimStandardPickerList");

            Units = new ObservableCollection<object>();
            // Rows come from every unit of every learning aim returned for LearningAimID; a null
            // result or null unit list is skipped.
            var learningAims = _learningAimDataService.GetLearningAimsByLAID(LearningAimID);
            if (learningAims != null)
            {
                foreach (var learningAim in learningAims)
                {
                    if (learningAim.Units != null)
                    {
                        foreach (var learningAimUnit in learningAim.Units)
                        {
                            // The count is reset for each unit, so a row's Count holds only its
                            // own unit's outcome records.
                            var overAllCount = 0;
                            var planTaskMobileID = _appStateHolder.PlanTaskMobileID;
                            // The row starts checked when the plan task has at least one unit
                            // record with this UnitID.
                            var ptStaffUnitInfo = _planTaskUtilService.GetUnitsPlanTaskMobileID(planTaskMobileID).Where(pt => pt.UnitID == learningAimUnit.UnitID).ToList();

                            var ptStaffUnitInfoCheckBool = (ptStaffUnitInfo.Count > 0);

                            UnitLearningAim unitLearningAim;
                            // Sums the plan task's outcome records over the unit's elements. For
                            // example, elements 7 and 9 with two records on 7 and one on 9 give
                            // Count "3"; a total of zero shows "". In the other branch the total
                            // stays 0, so Count is always "".
                            if (ShowCheckboxes)
                            {
                                foreach (var e in learningAimUnit.Unit.Elements)
                                {
                                    // The plan task's outcomes are fetched again for each element.
                                    var ptRuleUnitElementInfo = _planTaskUtilService.GetOutcomesPlanTaskMobileID(planTaskMobileID).Where(pt => pt.ElementID == e.ID).ToList();
                                    overAllCount += ptRuleUnitElementInfo.Count;
                                }

                                unitLearningAim = new UnitLearningAim
                                {
                                    LearningAimID = LearningAimID,
                                    Unit = learningAimUnit.Unit,
                                    UnitText = learningAimUnit.Unit.Display + " - " + learningAimUnit.Unit.PlainTitle,
                                    Progress = "Progress: " + learningAimUnit.Progress + "%",
                                    Count = (overAllCount > 0) ? overAllCount.ToString() : "",
                                    IsVisible = true,
                                    IsChecked = ptStaffUnitInfoCheckBool
                                };
                            }
                            else
                            {
                                unitLearningAim = new UnitLearningAim
                                {
                                    LearningAimID = LearningAimID,
                                    Unit = learningAimUnit.Unit,
                                    UnitText = learningAimUnit.Unit.Display + " - " + learningAimUnit.Unit.PlainTitle,
                                    Progress = "Progress: " + learningAimUnit.Progress + "%",
                                    Count = (overAllCount > 0) ? overAllCount.ToString() : "",
                                    IsVisible = true,
                                    IsChecked = ptStaffUnitInfoCheckBool
                                };
                            }

                            Units.Add(unitLearningAim);
                        }
                    }
                }
                OnPropertyChanged("Units");
            }

            // Sets the same entry chosen while filling the picker, or null when the user or a
            // matching entry was not found.
            SelectedLearningAim = selectedLearningAimSelected;

            // Sets the selected-unit label from stored records once the rows are built.
            UpdateCount();

            // Whether editing is allowed follows WithAssessorCanEdit for the loaded plan.
            Enabled = _planUtilService.WithAssessorCanEdit(Plan);
        }

        /// <summary>
        /// Does nothing when checkboxes are hidden, leaving the count and label as they were.
        /// Otherwise it counts matching unit records, so duplicate records, or a unit that appears
        /// under two learning aims, are counted more than once. For example, 2 recorded units give
        /// "(2 unit selected )".
        /// </summary>
        private void UpdateCount()
        {
            if (ShowCheckboxes)
            {
                var learningAims = _learningAimDataService.GetLearningAimsByLAID(LearningAimID);
                OverAllCount = 0;
                if (learningAims != null)
                {
                    foreach (var learningAim in learningAims)
                    {
                        if (learningAim.Units != null)
                        {
                            foreach (var learningAimUnit in learningAim.Units)
                            {
                                var ptStaffUnitInfo = _planTaskUtilService.GetUnitsPlanTaskMobileID(_appStateHolder.PlanTaskMobileID).Where(pt => pt.UnitID == learningAimUnit.UnitID).ToList();
                                OverAllCount += ptStaffUnitInfo.Count;
                            }
                        }
                    }
                }
                UnitSelectedText = "(" + OverAllCount.ToString() + " unit selected )";
            }
        }
        #endregion
    }
}
