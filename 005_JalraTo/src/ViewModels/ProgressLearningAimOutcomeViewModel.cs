/*
 * Shows the outcomes of one unit of a learning aim and lets the user switch units or open a unit's
 * criteria. OnAppearing takes a UnitLearningAim from Parameter and records its aim and unit IDs.
 * It then loads the aim's records from the learning aim data service and fills the unit picker and
 * the outcome list. Picking another unit in the picker updates those IDs and Parameter and
 * rebuilds the outcome list, so the IDs, LearningAimList and Parameter are shared by the picker,
 * the list and navigation. Choosing an outcome navigates to the criteria view model and passes it
 * Parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Ninject;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using JalraTo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class ProgressLearningAimOutcomeViewModel : BaseViewModel
    {
        private object _selectedLearningAim;
        /// <summary>
        /// Zero means no aim is known, and UpdatePickerList and UpdateList build nothing while it
        /// stays zero.
        /// </summary>
        private int _learningAimId;
        /// <summary>
        /// Unit ID of the unit whose outcomes are listed. It is compared with each unit's UnitID to
        /// choose the selected picker item and the elements that become outcome groups.
        /// </summary>
        private string _learningAimUnitId;
        private object _selectedLearningAimUnit;
        private object _selectedLearningAimPickerTitle;
        /// <summary>
        /// Learning aims fetched for LearningAimId in OnAppearing. Both list builders walk their
        /// units, so it must be set before either of them runs.
        /// </summary>
        private List<LearningAim> _learningAimList;
        private ObservableCollection<object> _learningAimUnitsPickerListUI;
        private ObservableCollection<object> _outcomesUI;
        private string _rulesSelectedText;
        private readonly ILearningAimDataService _learningAimDataService = App.Container.Get<ILearningAimDataService>();

        public object SelectedLearningAim
        {
            get => _selectedLearningAim;
            set => SetProperty(ref _selectedLearningAim, value);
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

        public object SelectedLearningAimUnit
        {
            get => _selectedLearningAimUnit;
            set
            {
                SetProperty(ref _selectedLearningAimUnit, value);
                //update the ID to search for on the next page.
                var learningAim = (OutcomePicker)value;
                if (learningAim != null)
                {
                    // This is computed before LearningAimUnitId is overwritten below, because the
                    // comparison needs the old value. When UpdatePickerList selects the unit
                    // already being shown, this is false and the list is not rebuilt from here.
                    var otherUnit = learningAim.LearningAimUnit.UnitID != LearningAimUnitId;
                    LearningAimId = learningAim.LearningAimUnit.LearningAimID;
                    LearningAimUnitId = learningAim.LearningAimUnit.UnitID;
                    // Another unit picked: the outcomes listed and the criteria page follow it.
                    // OnAppearing selects the listed unit and builds its list itself.
                    if (otherUnit)
                    {
                        // Carries the aim ID and the Unit, the same two values OnAppearing reads
                        // from a UnitLearningAim parameter.
                        Parameter = new UnitLearningAim { LearningAimID = LearningAimId, Unit = learningAim.LearningAimUnit.Unit };
                        UpdateList();
                    }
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
        /// The setter raises no change notification, so UpdateList raises OutcomesUI itself once
        /// the new collection is filled.
        /// </summary>
        public ObservableCollection<object> OutcomesUI
        {
            get => _outcomesUI;
            set => _outcomesUI = value;
        }

        public string RulesSelectedText
        {
            get => _rulesSelectedText;
            set => SetProperty(ref _rulesSelectedText, value);
        }

        #region Commands

        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public ICommand SelectionChangedCommand => new Command<object>(OnSelectionChangedCommand);

        private async void OnSelectionChangedCommand(object obj)
        {
            Console.WriteLine("OnSelectionChangedCommand");
            // A null selection opens nothing. The criteria page lists the criteria of the chosen
            // outcome's unit, the UnitLearningAim of the unit picked on this page.
            if (obj != null)
            {
                await _navigationService.NavigateToAsync<ProgressCriteriaViewModel>(Parameter, this);
            }
        }

        /// <summary>
        /// Both overloads ignore their argument and return a command that runs
        /// OnSelectButtonCommand with the command parameter.
        /// </summary>
        public ICommand SelectButtonCommand(OutcomeGroup obj)
        {
            Console.WriteLine("SelectButtonCommand");
            return new Command<object>(OnSelectButtonCommand);
        }

        public ICommand SelectButtonCommand(object obj)
        {
            Console.WriteLine("OnSelectionChangedCommand");
            return new Command<object>(OnSelectButtonCommand);
        }

        #endregion

        public ProgressLearningAimOutcomeViewModel()
        {
        }

        ~ProgressLearningAimOutcomeViewModel()
        {
        }

        public void OnAppearing()
        {
            //cleanup
            SelectedLearningAimUnit = null;

            // Any Parameter other than a UnitLearningAim, including null, leaves the IDs and both
            // lists as they were.
            var learningAim = Parameter as UnitLearningAim;
            if (learningAim != null)
            {
                LearningAimId = learningAim.LearningAimID;
                LearningAimUnitId = learningAim.Unit.ID;

                // get learning aim list to populate the picker and stats for the unit with childen .
                LearningAimList = _learningAimDataService.GetLearningAimsByLAID(LearningAimId);

                // The picker is filled first and selects the item for LearningAimUnitId. Because
                // that is the same unit, the setter does not rebuild the list, so the following
                // UpdateList call builds it exactly once.
                UpdatePickerList();
                UpdateList();
            }
        }

        public void OnDisappearing()
        {
        }

        /// <summary>
        /// Passes the tapped OutcomeGroup itself as the criteria page's parameter, whereas
        /// SelectionChangedCommand passes Parameter.
        /// </summary>
        public async void OnSelectButtonCommand(object obj)
        {
            var learningAim = (OutcomeGroup) obj;
            await _navigationService.NavigateToAsync<ProgressCriteriaViewModel>(obj, this);
        }

        private void UpdatePickerList()
        {
            // An existing collection is cleared rather than replaced, so the picker stays bound to
            // the same instance.
            if (LearningAimUnitsPickerListUI == null)
            {
                LearningAimUnitsPickerListUI = new ObservableCollection<object>();
            }
            else
            {
                LearningAimUnitsPickerListUI.Clear();
            }

            if (LearningAimId != 0)
            {
                foreach (var learningAim in LearningAimList)
                {
                    if (learningAim.Units != null)
                    {
                        foreach (var item in learningAim.Units)
                        {
                            var progressLAU = item.Progress;
                            var progressUnit = item.Unit.Display;
                            var progressOutcome = item.Unit.PlainTitle;
                            // Example: a unit with Progress 40, Display U1 and PlainTitle Intro
                            // appears in the picker as 40% - U1 - Intro.
                            var pickerItem = new OutcomePicker
                            {
                                LearningAimUnit = item,
                                PickerString = progressLAU + "% - " + progressUnit + " - " +
                                               progressOutcome
                            };
                            LearningAimUnitsPickerListUI.Add(pickerItem);
                            if (LearningAimUnitId == item.UnitID)
                            {
                                // Selects the item for the current unit. If several aims list that
                                // unit, the last matching item stays selected.
                                SelectedLearningAimUnit = pickerItem;
                            }
                        }
                    }
                }
            }
        }

        private void UpdateList()
        {
            if (LearningAimId != 0)
            {
                // A new collection is built on every call, and the view hears about it only
                // through the OnPropertyChanged call after the loops.
                OutcomesUI = new ObservableCollection<object>();
                // Per-aim rule progress, fetched once and matched to each element's rules by
                // RuleID.
                var learningAimRules = _learningAimDataService.GetLearningAimRulesByLAID(LearningAimId);
                foreach (var learningAim in LearningAimList)
                {
                    if (learningAim.Units != null)
                    {
                        foreach (var item in learningAim.Units)
                        {
                            // Only the current unit's elements become outcome groups; every other
                            // unit is skipped.
                            if (item.UnitID == LearningAimUnitId && item.Unit.Elements != null)
                            {
                                foreach (var element in item.Unit.Elements)
                                {
                                    if (element == null)
                                        continue;
                                    //Create checkbox list for rules.
                                    var checkboxList = new List<RuleCheckbox>();
                                    if (element != null)
                                        foreach (var rule in element.Rules)
                                        {
                                            var ruleName = rule.Ref + ". " + rule.PlainText;
                                            //using normal rule shouldn't be required any longer as this is linked to a leaning aim. We can get the rule text from the learning aim ID relation so grabbing here using a specific function.
                                            var learningAimRule = learningAimRules.FirstOrDefault(r => r.RuleID == rule.ID);
                                            // Example: a learning aim rule with Covered 2, Needed
                                            // 5 and Progress 40 gives RatioString 2/5 and
                                            // ProgressString 40%.
                                            checkboxList.Add(new RuleCheckbox
                                            {
                                                RuleID = rule.ID,
                                                RuleName = ruleName,
                                                IsChecked = true,
                                                IsCompleted = learningAimRule.IsCompleted,
                                                Needed = learningAimRule.Needed,
                                                Covered = learningAimRule.Covered,
                                                ProgressString =
                                                    string.Format("{0}%", learningAimRule.Progress),
                                                RatioString =
                                                    string.Format("{0}/{1}", learningAimRule.Covered,
                                                        learningAimRule.Needed)
                                            });
                                        }

                                    //Title and progress.
                                    var progress = item.Progress;

                                    // The heading uses the unit's progress rather than a figure
                                    // per element, so every group of one unit shows the same
                                    // percentage. For example, 60% - 1. Health and safety.
                                    var title = $"{progress}% - {element.Ref}. {element.PlainTitle}";
                                    OutcomesUI.Add(new OutcomeGroup(title, checkboxList));
                                }
                            }
                        }
                    }
                }

                OnPropertyChanged("OutcomesUI");
            }
        }
    }
}
