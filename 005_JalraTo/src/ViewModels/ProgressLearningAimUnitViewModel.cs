/*
 * Lists the units of one learning aim for the selected learner and lets the user switch aims
 * through a picker or open a unit's outcomes. The constructor runs SetUpUI, which settles the aim
 * ID from Parameter or from the app state holder. SetUpUI then fills the picker with the learner's
 * aims and their standards, selects the current aim, sets the picker title and builds the units.
 * Picking another aim later updates LearningAimID and the title and rebuilds Units. Choosing a
 * unit navigates to the outcome view model with that UnitLearningAim.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Ninject;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using JalraTo.Models;
using Xamarin.Forms;
using Element = Meldaro.Models.Database.Element;
using Rule = Meldaro.Models.Database.Rule;

namespace JalraTo.ViewModels
{
    public class ProgressLearningAimUnitViewModel : BaseViewModel
    {
        private object _selectedLearningAim;
        private object _selectedLearningAimPickerTitle;
        private string _pickerTitle = "";
        private ObservableCollection<object> _learningAimStandardPickerList;
        private object _selectedLearningAimUnit;
        private ObservableCollection<object> _units;
        private int _learningAimID;

        public ICommand SelectionChangedCommand => new Command<object>(OnSelectionChangedCommand);

        #region Properties.

        public object SelectedLearningAim
        {
            get => _selectedLearningAim;
            set
            {
                // Picking another aim lists its units under its standard's title.
                if (SetProperty(ref _selectedLearningAim, value) && value is LearningAimStandard picked && picked.LearningAim.ID != LearningAimID)
                {
                    LearningAimID = picked.LearningAim.ID;
                    PickerTitle = picked.Standard.Title;
                    UpdateUnits();
                }
            }
        }

        public object SelectedLearningAimPickerTitle
        {
            get => _selectedLearningAimPickerTitle;
            set => SetProperty(ref _selectedLearningAimPickerTitle, value);
        }

        public string PickerTitle
        {
            get => _pickerTitle;
            set => SetProperty(ref _pickerTitle, value);
        }

        /// <summary>
        /// The setter raises no notification, so SetUpUI raises LearningAimStandardPickerList
        /// itself after filling the new collection.
        /// </summary>
        public ObservableCollection<object> LearningAimStandardPickerList
        {
            get => _learningAimStandardPickerList;
            set => _learningAimStandardPickerList = value;
        }

        public object SelectedLearningAimUnit
        {
            get => _selectedLearningAimUnit;
            set => SetProperty(ref _selectedLearningAimUnit, value);
        }

        /// <summary>
        /// The setter raises no notification. UpdateUnits replaces this collection and raises Units
        /// only when the data service returned a list.
        /// </summary>
        public ObservableCollection<object> Units
        {
            get => _units;
            set => _units = value;
        }

        public int LearningAimID
        {
            get => _learningAimID;
            set => SetProperty(ref _learningAimID, value);
        }

        #endregion

        #region Constructor and Destructor

        private readonly ILearningAimDataService _learningAimDataService = App.Container.Get<ILearningAimDataService>();

        private readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();

        public ProgressLearningAimUnitViewModel()
        {
            // The page's lists are built here at construction; OnAppearing adds nothing to them.
            SetUpUI();
        }

        ~ProgressLearningAimUnitViewModel()
        {
        }

        #endregion

        public void OnAppearing()
        {
        }

        public void OnDisappearing()
        {
            //cleanup
            SelectedLearningAimUnit = null;
        }

        //Command methods

        public async void OnSelectionChangedCommand(object obj)
        {
            // The outcome page's OnAppearing reads its Parameter as a UnitLearningAim, and this
            // passes one built by UpdateUnits.
            var item = (UnitLearningAim) obj;
            if (obj != null)
            {
                await _navigationService.NavigateToAsync<ProgressLearningAimOutcomeViewModel>(item, this);
            }
        }

        //methods

        private void SetUpUI()
        {
            //Are we selecting a new learning aim, or a unit/outcome ID to look at?
            var learningAim = Parameter as LearningAimStandard;
            // Without a LearningAimStandard parameter, the aim comes from the app state holder's
            // ProgressLearningAimStandard.
            if (learningAim != null)
            {
                LearningAimID = learningAim.LearningAim.ID;
            }
            else
            {
                LearningAimID = _appStateHolder.ProgressLearningAimStandard.LearningAim.ID;
            }

            SelectedLearningAimUnit = null;


            // set up pickers. get the learner, taking into account who is logged in.
            //1.
            var learnerID = _appStateHolder.SelectedLearner.ID;
            LearningAimStandard selectedLearningAimStandard = null;
            // The learner selected in app state is looked up again by ID. If no learner is found,
            // the picker stays empty and no aim is selected.
            var learner = _userDataService.GetUserById(learnerID);
            LearningAimStandardPickerList = new ObservableCollection<object>();
            if (learner != null)
            {
                if (LearningAimStandardPickerList != null)
                {
                    var list = _learningAimDataService.GetLearningAimWithStandardByUserID(learner.ID);
                    foreach (var item in list)
                    {
                        LearningAimStandardPickerList.Add(item);
                        // Remembers the learner's entry for the current aim. If several entries
                        // match, the last one is kept.
                        if (LearningAimID == item.LearningAim.ID)
                        {
                            selectedLearningAimStandard = item;
                        }
                    }

                    // This entry has the same aim ID, so the setter stores the selection without
                    // rebuilding the units.
                    SelectedLearningAim = selectedLearningAimStandard;
                    // The picker title comes from a separate lookup of the selected aim by its ID.
                    var learningAimStandard = _learningAimDataService.GetLearningAimByLAID(((LearningAimStandard) SelectedLearningAim).LearningAim.ID);
                    PickerTitle = learningAimStandard.Standard.Title;
                }
            }
            OnPropertyChanged("LearningAimStandardPickerList");

            //2.
            UpdateUnits();

            //link the combobox.
            SelectedLearningAim = selectedLearningAimStandard;
        }

        /// <summary>
        /// The units of the aim LearningAimID names, with their progress.
        /// </summary>
        private void UpdateUnits()
        {
            //Get the units and rules for the selcted learning aim.
            Units = new ObservableCollection<object>();

            var learningAims = _learningAimDataService.GetLearningAimsByLAID(LearningAimID);
            // When the service returns null, Units stays as a new empty collection and no
            // notification is raised.
            if (learningAims != null)
            {
                foreach (var item in learningAims)
                {
                    if (item.Units != null)
                    {
                        foreach (var item2 in item.Units)
                        {
                            if (item2.Unit.Elements != null)
                            {
                                foreach (Element element in item2.Unit.Elements)
                                {
                                    var checkboxList = new List<RuleCheckbox>();
                                    if (element != null)
                                    {
                                        foreach (Rule rule in element.Rules)
                                        {
                                            var ruleName = rule.Ref + ". " + rule.PlainText;
                                            checkboxList.Add(new RuleCheckbox
                                            {
                                                RuleID = rule.ID,
                                                RuleName = ruleName,
                                                IsChecked = true
                                            });
                                        }
                                    }
                                }
                            }

                            // Example: Display U2, PlainTitle Safety and Progress 75 give UnitText
                            // U2 - Safety and Progress Progress: 75%.
                            var title = item2.Unit.Display + " - " + item2.Unit.PlainTitle;
                            var progress = "Progress: " + item2.Progress + "%";
                            var count = "";

                            // Carries the current LearningAimID and the Unit, the two values the
                            // outcome page reads from its parameter.
                            var unit = new UnitLearningAim
                            {
                                LearningAimID = LearningAimID,
                                Unit = item2.Unit,
                                UnitText = title,
                                Progress = progress,
                                Count = count,
                                IsVisible = true,
                            };
                            Units.Add(unit);
                        }
                    }
                }
                OnPropertyChanged("Units");
            }
        }
    }
}
