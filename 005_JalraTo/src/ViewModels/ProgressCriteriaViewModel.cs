/*
 * Builds the list of learning-aim rules shown for one unit of a learning aim. When the page
 * appears, OnAppearing takes a UnitLearningAim from Parameter, records its learning aim and unit
 * IDs, loads the matching learning aims and calls UpdateList, which fills OutcomesUI with the rule
 * records for that unit. Picking an item in the unit picker copies that item's learning aim and
 * unit IDs into LearningAimId and LearningAimUnitId. The two button commands only write a line to
 * the console.
 */
using Ninject;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using JalraTo.Models;
using JalraTo.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace JalraTo.ViewModels
{
    public class ProgressCriteriaViewModel : BaseViewModel
    {
        #region "Private Fields"
        /// <summary>
        /// Injected Services
        /// </summary>
        private readonly ILearningAimDataService _learningAimDataService = App.Container.Get<ILearningAimDataService>();
        private readonly IRuleDataService _ruleDataService = App.Container.Get<IRuleDataService>();

        private int _learningAimId;
        private string _learningAimUnitId;
        private object _selectedLearningAimUnit;
        private object _selectedLearningAimPickerTitle;
        private List<LearningAim> _learningAimList;
        private ObservableCollection<object> _learningAimUnitsPickerListUI;
        private ObservableCollection<object> _outcomesUI;
        private string _rulesSelectedText;
        /// <summary>
        /// Each read of this property builds a new Command that wraps OnSelectButtonCommand.
        /// </summary>
        public ICommand SelectButtonCommand => new Command(OnSelectButtonCommand);


        #endregion

        #region "Commands"

        private void OnSelectButtonCommand(object obj)
        {
            Console.WriteLine("ProgressCriteriaViewModel - OnSelectButtonCommand");
        }

        public ICommand ShowButtonCommand => new Command<object>(OnShowButtonCommand);

        private void OnShowButtonCommand(object obj)
        {
            Console.WriteLine("ProgressCriteriaViewModel - OnShowButtonCommand");
        }

        #endregion

        #region "Public Properties"

        public int LearningAimId
        {
            get => _learningAimId;
            set
            {
                SetProperty(ref _learningAimId, value);
            }
        }
        public string LearningAimUnitId
        {
            get => _learningAimUnitId;
            set
            {
                SetProperty(ref _learningAimUnitId, value);
            }
        }

        /// <summary>
        /// Bound to the unit picker. Any non-null value must be an OutcomePicker, or the cast below
        /// throws. Selecting an item also overwrites LearningAimId and LearningAimUnitId with that
        /// item's IDs, while setting null leaves them unchanged.
        /// </summary>
        public object SelectedLearningAimUnit
        {
            get => _selectedLearningAimUnit;
            set
            {
                SetProperty(ref _selectedLearningAimUnit, value);

                OutcomePicker selectedItem = (OutcomePicker)value;

                if (selectedItem != null)
                {
                    LearningAimId = selectedItem.LearningAimUnit.LearningAimID;
                    LearningAimUnitId = selectedItem.LearningAimUnit.UnitID;
                }
            }
        }
        public object SelectedLearningAimPickerTitle
        {
            get => _selectedLearningAimPickerTitle;
            set
            {
                SetProperty(ref _selectedLearningAimPickerTitle, value);
            }
        }

        public List<LearningAim> LearningAimList
        {
            get => _learningAimList;
            set
            {
                SetProperty(ref _learningAimList, value);
            }
        }

        public ObservableCollection<object> LearningAimUnitsPickerListUI
        {
            get => _learningAimUnitsPickerListUI;
            set
            {
                SetProperty(ref _learningAimUnitsPickerListUI, value);
            }
        }

        /// <summary>
        /// The setter raises no change notification, so whoever replaces the collection must raise
        /// OnPropertyChanged for it by name.
        /// </summary>
        public ObservableCollection<object> OutcomesUI
        {
            get => _outcomesUI;
            set
            {
                _outcomesUI = value;
            }
        }

        public string RulesSelectedText
        {
            get => _rulesSelectedText;
            set
            {
                SetProperty(ref _rulesSelectedText, value);
            }
        }


        #endregion

        #region "Constructor"

        public ProgressCriteriaViewModel()
        {
        }

        #endregion

        /// <summary>
        /// Clears the picker selection first. Setting it to null skips the ID copy in its setter,
        /// so the IDs below come only from Parameter. When Parameter is not a UnitLearningAim,
        /// nothing is loaded and OutcomesUI keeps whatever it held before.
        /// </summary>
        public void OnAppearing()
        {
            // Reset UI Elements
            SelectedLearningAimUnit = null;

            UnitLearningAim incoming = Parameter as UnitLearningAim;

            if (Parameter is UnitLearningAim unitLearningAim)
            {
                LearningAimId = unitLearningAim.LearningAimID;
                LearningAimUnitId = unitLearningAim.Unit.ID;
                // This must run before UpdateList, which walks LearningAimList.
                LearningAimList = _learningAimDataService.GetLearningAimsByLAID(LearningAimId);

                UpdateList();
            }
        }

        public void OnDisappearing()
        {
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Replaces OutcomesUI with a fresh collection. It walks each learning aim in
        /// LearningAimList, each unit whose UnitID equals LearningAimUnitId and each non-null
        /// element of that unit, and for each of the element's rules adds the learning-aim rule
        /// with the matching RuleID. For example, an element with rules 7 and 9 adds the records
        /// with RuleID 7 and 9, in that order. When no record matches, a null entry is added.
        /// </summary>
        private void UpdateList()
        {
            // Create a list for Rules Collection View
            OutcomesUI = new ObservableCollection<object>();
            // Fetched once, before the loops, so each lookup below searches this in-memory list
            // instead of calling the service again.
            var learningAimRules = _learningAimDataService.GetLearningAimRulesByLAID(LearningAimId);

            // Get Rules for Unit
            foreach (var awarded in LearningAimList)
            {
                if (awarded.Units != null)
                {
                    foreach (var units in awarded.Units)
                    {
                        // This is the Unit we want
                        if (units.UnitID == LearningAimUnitId && units.Unit.Elements is not null)
                        {
                            foreach (var element in units.Unit.Elements)
                            {
                                // Add to UI List
                                if (element is not null)
                                {
                                    foreach (var rule in element.Rules)
                                    {
                                        var learningAimRule = learningAimRules.FirstOrDefault(r => r.RuleID == rule.ID);
                                        OutcomesUI.Add(learningAimRule);
                                    }
                                }
                            }
                        }
                    }
                }

            }

            // Needed because the new collection was assigned through a setter that raises no
            // notification.
            OnPropertyChanged("OutcomesUI");
        }
        
        
        ~ProgressCriteriaViewModel()
        {
        }

    }
}
