/*
 * Lets the user tick assessment criteria (rules) for one unit of a learning aim and writes the
 * choices back into the loaded assessment. OnAppearing subscribes to checkbox messages, loads the
 * assessment and reads the UnitLearningAim passed as Parameter. It then fills the unit picker and
 * builds OutcomesUI as one OutcomeGroup of RuleCheckbox items per element, ticking rules that
 * already have criteria. Unticking a rule whose stored criterion carries evidence is undone with
 * an alert. The select command adds a blank criterion for each newly ticked rule, removes criteria
 * for unticked ones, saves the assessment and returns to the criteria screen, and OnDisappearing
 * drops the two subscriptions that OnAppearing adds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Ninject;
using JalraTo.Models;
using Meldaro.Models.Database;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Element = Meldaro.Models.Database.Element;

namespace JalraTo.ViewModels
{
    public class AssessmentLearningAimOutcomeViewModel : AssessmentBaseViewModel
    {
        /// <summary>
        /// Resolved from the app's Ninject container in a field initializer when the instance is
        /// built, not passed in.
        /// </summary>
        private readonly Meldaro.Services.Database.Interfaces.ILearningAimDataService _learningAimDataService =
        Ninject.ResolutionExtensions.Get<Meldaro.Services.Database.Interfaces.ILearningAimDataService>((Ninject.Syntax.IResolutionRoot)App.Container);

        private int _learningAimId;
        private string _learningAimUnitId;

        private object _selectedLearningAimUnit;

        private object _selectedLearningAimPickerTitle;
        private List<LearningAim> _learningAimList;
        private ObservableCollection<object> _learningAimUnitsPickerListUI;

        private ObservableCollection<object> _outcomesUI;
        private string _rulesSelectedText;
        private List<AssessmentCriteria> _newAssessmentCriteria;

        public ICommand SelectButtonCommand => new Command(OnSelectButtonCommand);
        public ICommand ShowButtonCommand => new Command<object>(OnShowButtonCommand);


        public int LearningAimId
        {
            get
            {
                return _learningAimId;
            }

            set
            {
                SetProperty(ref _learningAimId, value);
            }
        }

        public string LearningAimUnitId
        {
            get
            {
                return _learningAimUnitId;
            }

            set
            {
                SetProperty(ref _learningAimUnitId, value);
            }
        }

        public object SelectedLearningAimUnit
        {
            get
            {
                return _selectedLearningAimUnit;
            }

            // The value is cast to OutcomePicker, so only an OutcomePicker or null may be
            // assigned. A non-null pick copies its unit's learning-aim ID and unit ID into
            // LearningAimId and LearningAimUnitId, while null leaves both as they were.
            set
            {
                SetProperty(ref _selectedLearningAimUnit, value);

                OutcomePicker a = (OutcomePicker)value;
                if (a != null)
                {
                    LearningAimId = a.LearningAimUnit.LearningAimID;
                    LearningAimUnitId = a.LearningAimUnit.UnitID;
                }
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

        public List<LearningAim> LearningAimList
        {
            get
            {
                return _learningAimList;
            }

            set
            {
                SetProperty(ref _learningAimList, value);
            }
        }

        public ObservableCollection<object> LearningAimUnitsPickerListUI
        {
            get
            {
                return _learningAimUnitsPickerListUI;
            }

            set
            {
                SetProperty(ref _learningAimUnitsPickerListUI, value);
            }
        }

        /// <summary>
        /// Unlike the other properties this setter raises no change notice, so UpdateList raises
        /// OnPropertyChanged for it by name after filling the new collection.
        /// </summary>
        public ObservableCollection<object> OutcomesUI { get => _outcomesUI; set => _outcomesUI = value; }
 
        public string RulesSelectedText
        {
            get
            {
                return _rulesSelectedText;
            }

            set
            {
                SetProperty(ref _rulesSelectedText, value);
            }
        }

        public List<AssessmentCriteria> NewAssessmentCriteria
        {
            get
            {
                return _newAssessmentCriteria;
            }

            set
            {
                SetProperty(ref _newAssessmentCriteria, value);
            }
        }

        public AssessmentLearningAimOutcomeViewModel()
        {
        }

        ~AssessmentLearningAimOutcomeViewModel()
        {
        }

        public void OnAppearing()
        {

            // Assessment.MobileID is read when each message arrives, not now, so it follows the
            // assessment loaded a few lines below. Each call adds handlers, which OnDisappearing
            // removes.
            MessagingCenter.Subscribe<RuleCheckbox, bool>(this, "Rule_CheckBox_Selected", (RuleCheckbox sender, bool flag) =>
            {
                CheckBoxSelection(Assessment.MobileID, sender, flag);
            });

            MessagingCenter.Subscribe<RuleCheckbox, bool>(this, "Rule_CheckBox_DeSelected", (RuleCheckbox sender, bool flag) =>
            {
                CheckBoxDeSelection(Assessment.MobileID, sender, flag);
            });

            // Loaded before the lists are built because UpdateList ticks boxes from
            // Assessment.Criteria and CountSelectedCriteria reads its count.
            Assessment = _assessmentUtilService.LoadAssessment(0);

            // Cleared so UpdatePickerList can choose the matching entry afresh; assigning null
            // passes the setter's cast without touching the IDs.
            SelectedLearningAimUnit = null;

            // Without a UnitLearningAim parameter the picker and OutcomesUI are not rebuilt, and
            // the count covers whatever OutcomesUI already holds.
            UnitLearningAim a = Parameter as UnitLearningAim;
            if (a != null)
            {
                LearningAimId = a.LearningAimID;
                LearningAimUnitId = a.Unit.ID;
                LearningAimList = _learningAimDataService.GetLearningAimsByLAID(LearningAimId);

                UpdatePickerList();
                UpdateList();
            }

            // Holds the same list object as Assessment.Criteria, so later additions and removals
            // there show here too.
            NewAssessmentCriteria = Assessment.Criteria;
            CountSelectedCriteria();
        }

        public void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<RuleCheckbox, bool>(this, "Rule_CheckBox_Selected");
            MessagingCenter.Unsubscribe<RuleCheckbox, bool>(this, "Rule_CheckBox_DeSelected");
        }

        /// <summary>
        /// Returns false when the stored criteria for this rule show any evidence: any fetched
        /// criterion with at least one attachment, or the criterion with the same RuleID whose
        /// Evidence holds non-whitespace text. A null result, an empty list, or text such as "  "
        /// counts as empty and returns true.
        /// </summary>
        private bool EmptyWrittenEvidence(int assessmentMobileId, RuleCheckbox ruleCheckbox)
        {
            List<AssessmentCriteria> criteria = _assessmentDataService.GetAssessmentCriteriaByAssMobileIDRuleID(assessmentMobileId, ruleCheckbox.RuleID);

            if (criteria != null)
            {
                if (criteria != null)
                {
                    foreach (AssessmentCriteria criterion in criteria)
                    {
                        if (criterion != null)
                        {
                            if (criterion.Attachments != null && criterion.Attachments.Count() > 0)
                            {
                                return false;
                            }

                            if (criterion.RuleID == ruleCheckbox.RuleID)
                            {
                                String text = criterion.Evidence;

                                if (!String.IsNullOrEmpty(text) && !String.IsNullOrWhiteSpace(text))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;           
        }

        private void CheckBoxSelection(int assessmentMobileId, RuleCheckbox ruleCheckbox, bool flag)
        {
            CountSelectedCriteria();
        }

        /// <summary>
        /// The box is set back to checked before the alert is closed, because ShowDeselectAlert is
        /// not awaited, so it flips back at once and the recount that follows still counts it.
        /// </summary>
        private void CheckBoxDeSelection(int assessmentMobileId, RuleCheckbox ruleCheckbox, bool flag)
        {
            if (!EmptyWrittenEvidence(assessmentMobileId, ruleCheckbox))
            {
                ShowDeselectAlert();
                ruleCheckbox.IsChecked = true; //reset the value
            }
            CountSelectedCriteria();
        }

        private async void ShowDeselectAlert()
        {
            await MainPage.DisplayAlert("Evidence Attached", "This item cannot be deselected as it has either attached evidence or written evidence.", "Okay");
        }
        private void OnShowButtonCommand(object obj)
        {
        }

        /// <summary>
        /// Turns the ticked state of every RuleCheckbox into Assessment.Criteria. A ticked rule
        /// gains a new criterion with empty evidence and no attachments unless one already exists
        /// for that rule and assessment MobileID, which keeps duplicates out; an unticked rule
        /// loses its first matching criterion. The whole assessment is then saved, and the app goes
        /// back to AssessmentCriteriaViewModel, which also happens when Assessment is null.
        /// </summary>
        private void OnSelectButtonCommand()
        {
            if (Assessment != null)
            {

                foreach (OutcomeGroup outcomeGroup in OutcomesUI)
                {
                    //add the rules if selected in list
                    foreach (RuleCheckbox ruleCheckbox in outcomeGroup)
                    {
                        if (ruleCheckbox.IsChecked)
                        {
                            if (Assessment.Criteria.Where(x => x.RuleID == ruleCheckbox.RuleID && x.AssessmentMobileID == Assessment.MobileID).FirstOrDefault() == null)
                            {
                                Assessment.Criteria.Add(new AssessmentCriteria()
                                {
                                    AssessmentMobileID = Assessment.MobileID,
                                    RuleID = ruleCheckbox.RuleID,
                                    Attachments = new List<Evidence>(),
                                    Evidence = ""
                                });
                            }
                        }
                        else
                        {
                            //remove the rule from list if exists in list
                            AssessmentCriteria criteria = Assessment.Criteria.Where(x => x.RuleID == ruleCheckbox.RuleID && x.AssessmentMobileID == Assessment.MobileID).FirstOrDefault();
                            if (criteria != null)
                            {
                                Assessment.Criteria.Remove(criteria);
                            }
                        }
                    }
                }
                _assessmentUtilService.SaveAssessment(Assessment);

                // This text leaves out the total that CountSelectedCriteria adds; for example, 4
                // held criteria give "(4 criteria selected)".
                RulesSelectedText = "(" + Assessment.Criteria.Count + " criteria selected)";
            }

            GoBackTo();
        }

        private void GoBackTo()
        {
            _navigationService.GoBackAsyncTo<AssessmentCriteriaViewModel>();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Reuses the existing collection with Clear when one exists, so a bound picker keeps the
        /// same object, and with LearningAimId 0 the list stays empty. Each unit of every loaded
        /// aim gets an OutcomePicker labelled Display + " - " + PlainTitle. The entry whose UnitID
        /// equals LearningAimUnitId becomes the selection, which passes that unit's IDs through the
        /// setter.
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

            if (LearningAimId != 0)
            {

                foreach (LearningAim la in LearningAimList)
                {
                    if (la.Units != null)
                    {
                        foreach (LearningAimUnit laUnit in la.Units)
                        {
                            OutcomePicker outcomePicker = new OutcomePicker()
                            {
                                LearningAimUnit = laUnit,
                                PickerString = laUnit.Unit.Display + " - " + laUnit.Unit.PlainTitle
                            };
                            LearningAimUnitsPickerListUI.Add(outcomePicker);

                            if (LearningAimUnitId == laUnit.UnitID)
                            {
                                SelectedLearningAimUnit = outcomePicker;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh OutcomesUI for the one unit whose UnitID equals LearningAimUnitId. Each
        /// non-null element becomes an OutcomeGroup titled Ref + ". " + PlainTitle, holding a
        /// RuleCheckbox per rule labelled Ref + ". " + PlainText. A rule starts ticked when any
        /// criterion in Assessment.Criteria has its rule ID, whatever that criterion's assessment
        /// MobileID, and nothing is rebuilt when LearningAimId is 0.
        /// </summary>
        private void UpdateList()
        {
            if (LearningAimId != 0)
            {
                OutcomesUI = new ObservableCollection<object>();

                foreach (LearningAim la in LearningAimList)
                {
                    if (la.Units != null)
                    {
                        foreach (LearningAimUnit laUnit in la.Units)
                        {
                            if (laUnit.UnitID == LearningAimUnitId)
                            {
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
                                            }
                                            string outcomeText = element.Ref + ". " + element.PlainTitle;
                                            OutcomesUI.Add(new OutcomeGroup(outcomeText, ruleCheckboxes));
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

                OnPropertyChanged("OutcomesUI");

                CountSelectedCriteria();
            }
        }

        /// <summary>
        /// The first number counts ticked boxes on screen, the second the criteria held by
        /// Assessment.Criteria, which this class changes only in the select command. For example, 3
        /// ticked and 5 held give "(3 criteria selected, total: 5 )", and a null or empty criteria
        /// list gives a total of 0.
        /// </summary>
        private void CountSelectedCriteria()
        {
            int count = 0;
            if (OutcomesUI != null)
            {
                foreach (object outcomeLA in OutcomesUI)
                {
                    // UpdateList adds only OutcomeGroup items, which are lists of RuleCheckbox, so
                    // the cast and the assignment to List<RuleCheckbox> line up.
                    List<RuleCheckbox> outcomeGroup = (OutcomeGroup)outcomeLA;
                    if (outcomeGroup != null && outcomeGroup.Count > 0)
                    {
                        foreach (RuleCheckbox ruleCheckbox in outcomeGroup)
                        {
                            if (ruleCheckbox.IsChecked)
                            {
                                count++;
                            }
                        }
                    }
                }
            }

            int total_count = 0;

            if(Assessment.Criteria != null && Assessment.Criteria.Count > 0)
            {
                total_count = Assessment.Criteria.Count;
            }

            RulesSelectedText = "("+count+" criteria selected, total: "+ total_count+" )";
        }

        /// <summary>
        /// Matches on rule ID alone and returns false when Assessment or its criteria are null.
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
