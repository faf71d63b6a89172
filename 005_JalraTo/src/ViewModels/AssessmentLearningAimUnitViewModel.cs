/*
 * Shows the units of one learning aim for the assessment's learner, each with its progress and how
 * many of its rules already have criteria, alongside a picker of the learner's learning aims. The
 * constructor does all loading through SetUpUI. It takes the aim from Parameter or, failing that,
 * from the LearningAimStandard the previous screen stored in the app state holder, then loads the
 * assessment and learner, fills the picker and builds Units. Picking a unit stores its MobileID in
 * app state and opens AssessmentLearningAimOutcomeViewModel with the UnitLearningAim as its
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Ninject;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using JalraTo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Element = Meldaro.Models.Database.Element;
using Rule = Meldaro.Models.Database.Rule;

namespace JalraTo.ViewModels
{
    public class AssessmentLearningAimUnitViewModel : AssessmentBaseViewModel
    {
        /// <summary>
        /// Both data services are resolved from the app's Ninject container in field initializers,
        /// so they exist before the constructor calls SetUpUI.
        /// </summary>
        private readonly Meldaro.Services.Database.Interfaces.ILearningAimDataService _learningAimDataService =
        Ninject.ResolutionExtensions.Get<Meldaro.Services.Database.Interfaces.ILearningAimDataService>((Ninject.Syntax.IResolutionRoot)App.Container);

        private readonly Meldaro.Services.Database.Interfaces.IUserDataService _userDataService =
        Ninject.ResolutionExtensions.Get<Meldaro.Services.Database.Interfaces.IUserDataService>((Ninject.Syntax.IResolutionRoot)App.Container);

        private object _selectedLearningAim;
        private object _selectedLearningAimPickerTitle;
        /// <summary>
        /// Starts as an empty string, so the title is not null before SetUpUI sets the standard
        /// title.
        /// </summary>
        private string _pickerTitle = "";
        private ObservableCollection<object> _learningAimStandardPickerList;

        private object _selectedLearningAimUnit;
        private ObservableCollection<object> _units;

        private int _learningAimID;

        public ICommand SelectionChangedCommand => new Command<object>(OnSelectionChangedCommand);

        public object SelectedLearningAim
        {
            get
            {
                return _selectedLearningAim;
            }

            set
            {
                SetProperty(ref _selectedLearningAim, value);
            }
        }

        public object SelectedLearningAimPickerTitle
        {
            get
            {
                return _selectedLearningAimPickerTitle;
            }

            set
            {
                SetProperty(ref _selectedLearningAimPickerTitle, value);
            }
        }

        public String PickerTitle
        {
            get
            {
                return _pickerTitle;
            }

            set
            {
                SetProperty(ref _pickerTitle, value);
            }
        }

        /// <summary>
        /// The setter raises no change notice; SetUpUI raises it by name after filling the list.
        /// </summary>
        public ObservableCollection<object> LearningAimStandardPickerList
        {
            get
            {
                return _learningAimStandardPickerList;
            }

            set
            {
                _learningAimStandardPickerList = value;
            }
        }

        public object SelectedLearningAimUnit
        {
            get
            {
                return _selectedLearningAimUnit;
            }

            set
            {
                SetProperty(ref _selectedLearningAimUnit, value);
            }
        }

        /// <summary>
        /// As with the picker list, SetUpUI raises the change for Units itself, and only when
        /// learning aims were found.
        /// </summary>
        public ObservableCollection<object> Units
        {
            get
            {
                return _units;
            }

            set
            {
                _units = value;
            }
        }

        public int LearningAimID
        {
            get
            {
                return _learningAimID;
            }

            set
            {
                SetProperty(ref _learningAimID, value);
            }
        }

        public AssessmentLearningAimUnitViewModel()
        {
            SetUpUI();
        }

        ~AssessmentLearningAimUnitViewModel()
        {
        }

        public void OnAppearing()
        {
        }

        public void OnDisappearing()
        {
            // Cleared so no unit is shown as selected when the list is shown again.
            SelectedLearningAimUnit = null;
        }

        /// <summary>
        /// Acts only on a UnitLearningAim and only while SelectedLearningAimUnit is set; the
        /// outcome screen reads the passed UnitLearningAim in its OnAppearing to find the aim and
        /// unit.
        /// </summary>
        public async void OnSelectionChangedCommand(object obj)
        {
            if (obj is UnitLearningAim)
            {
                UnitLearningAim la = (UnitLearningAim)obj;
                if (SelectedLearningAimUnit != null)
                {
                    _appStateHolder.PlanTaskSelectedUnit = la.Unit.MobileID;
                    await _navigationService.NavigateToAsync<AssessmentLearningAimOutcomeViewModel>(la, this);
                }
            }
        }

        private void SetUpUI()
        {
            // Parameter is read during construction. When it isn't a LearningAimStandard, the one
            // stored by AssessmentLearningAimViewModel before navigating is used, which must then
            // be a non-null LearningAimStandard for the cast and ID read to work.
            if (Parameter is LearningAimStandard)
            {
                LearningAimStandard la = (LearningAimStandard)Parameter;
                LearningAimID = la.LearningAim.ID;
            }
            else
            {
                LearningAimStandard la = (LearningAimStandard)_appStateHolder.AssessmentLearningAimStandard;
                LearningAimID = la.LearningAim.ID;
            }

            // Loaded with 0 as the argument, as on the other assessment screens;
            // CheckCriteriaExists reads its criteria while Units is built.
            Assessment = _assessmentUtilService.LoadAssessment(0);

            SelectedLearningAimUnit = null;

            LearningAimStandard selected_learningaim = null;

            // The picker lists the learner's aims, so with no user found it stays empty and
            // SelectedLearningAim ends up null.
            User user = _userDataService.GetUserById(Assessment.LearnerID);

            LearningAimStandardPickerList = new ObservableCollection<object>();

            if (user != null)
            {
                if (LearningAimStandardPickerList != null)
                {
                    List<LearningAimStandard> learningAim2Standard = _learningAimDataService.GetLearningAimWithStandardByUserID(user.ID);

                    foreach (LearningAimStandard laStandard in learningAim2Standard)
                    {
                        LearningAimStandardPickerList.Add(laStandard);

                        if (LearningAimID == laStandard.LearningAim.ID)
                        {
                            selected_learningaim = laStandard;
                        }
                    }

                    // The header reads the selected entry, so one of the learner's aims must match
                    // LearningAimID; its standard's title becomes PickerTitle.
                    SelectedLearningAim = selected_learningaim;

                    //for the UI of the drop down list header
                    LearningAim lAim = _learningAimDataService.GetLearningAimByLAID(((LearningAimStandard)SelectedLearningAim).LearningAim.ID);
                    PickerTitle = lAim.Standard.Title;
                }
            }
            OnPropertyChanged("LearningAimStandardPickerList");

            Units = new ObservableCollection<object>();

            // Units lists every unit of each aim returned for LearningAimID, not just the picker's
            // selected entry; no Units change is raised when the result is null.
            List<LearningAim> learningAims = _learningAimDataService.GetLearningAimsByLAID(LearningAimID);

            if (learningAims != null)
            {
                foreach (LearningAim la in learningAims)
                {
                    if (la.Units != null)
                    {
                        foreach (LearningAimUnit laUnit in la.Units)
                        {
                            // Counts the unit's rules that already have a criterion in the
                            // assessment; RuleCheckbox lists are built alongside, but only the
                            // count leaves this loop.
                            int count_criteria = 0;

                            if (laUnit.Unit.Elements != null)
                            {
                                foreach (Element element in laUnit.Unit.Elements)
                                {
                                    List<RuleCheckbox> ruleCheckboxes = new List<RuleCheckbox>();

                                    if (element != null)
                                    {
                                        foreach (Rule rule in element.Rules)
                                        {
                                            bool isChecked = CheckCriteriaExists(rule.ID);

                                            string ruleString = rule.Ref + ". " + rule.PlainText;

                                            ruleCheckboxes.Add(new RuleCheckbox()
                                            {
                                                RuleID = rule.ID,
                                                RuleName = ruleString,
                                                IsChecked = isChecked
                                            });

                                            if (isChecked)
                                            {
                                                count_criteria++;
                                            }

                                        }
                                    }
                                }
                            }

                            // For example, progress 40 gives "Progress: 40%", two matched rules
                            // give Count "2", and none give an empty Count rather than "0".
                            UnitLearningAim LAUnit = new UnitLearningAim()
                            {
                                LearningAimID = LearningAimID,
                                Unit = laUnit.Unit,
                                UnitText = laUnit.Unit.Display + " - " + laUnit.Unit.PlainTitle,
                                Progress = "Progress: " + laUnit.Progress + "%",
                                Count = count_criteria > 0 ? count_criteria.ToString() : "",
                                IsVisible = true
                            };
                            Units.Add(LAUnit);
                        }
                    }
                }

                OnPropertyChanged("Units");
            }

            // Assigned again after Units is built, with the same entry as above, or null when no
            // user was found or nothing matched.
            SelectedLearningAim = selected_learningaim;
        }

        /// <summary>
        /// Matches by rule ID only and returns false when Assessment or its criteria are null.
        /// </summary>
        private bool CheckCriteriaExists(int ruleID)
        {
            if (Assessment != null)
            {
                if (Assessment.Criteria != null)
                {
                    foreach (AssessmentCriteria criterion in Assessment.Criteria)
                    {
                        if (criterion.RuleID == ruleID)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
