/*
 * Lists the learning aims of the current plan's learner, each paired with its standard and a
 * progress label, so that one can be chosen for the plan task. The list is built once, in the
 * constructor, by SetUpUI from the plan returned by LoadPlan(0). Tapping a row or its chevron
 * stores the chosen LearningAimStandard in the shared app state, then navigates to
 * PlanAssessmentTaskLAUnitViewModel with the item and this view model. OnAppearing clears the
 * selection and recomputes Enabled each time the page shows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using Xamarin.Forms;

using Meldaro.Services.Database.Interfaces;

using Meldaro.Models.Database;
using Meldaro.Models.Models;

using Ninject;

namespace JalraTo.ViewModels
{
    public class PlanAssessmentTaskLAViewModel : PlanBaseViewModel
    {
        private readonly ILearningAimDataService _learningAimDataService = App.Container.Get<ILearningAimDataService>();
        private readonly IStandardDataService _standardDataService = App.Container.Get<IStandardDataService>();
        private readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();
        private readonly IPlanTaskDataService _planTaskDataService = App.Container.Get<IPlanTaskDataService>();

        public ICommand SelectionChangedCommand => new Command<LearningAimStandard>(OnSelectionChangedCommand);

        public ICommand NavigateChevronCommand => new Command<object>(OnNavigateChevronCommand);

        /// <summary>
        /// Reached from the chevron instead of a row selection, so it does not depend on
        /// SelectedLearningAim.
        /// </summary>
        private async void OnNavigateChevronCommand(object obj)
        {
            LearningAimStandard item = obj as LearningAimStandard;

            // The as-cast yields null for any other argument type, so such taps are ignored.
            if (item is LearningAimStandard && item != null)
            {
                _appStateHolder.PlanTaskLearningAimStandard = item;
                await _navigationService.NavigateToAsync<PlanAssessmentTaskLAUnitViewModel>(obj, this);
            }      
        }

        private object _selectedLearningAim;

        public object SelectedLearningAim
        {
            get => _selectedLearningAim;
            set => SetProperty(ref _selectedLearningAim, value);
        }

        private List<LearningAimStandard> _learningAimStandardList;

        public List<LearningAimStandard> LearningAimStandardList
        {
            get => _learningAimStandardList;
            set => SetProperty(ref _learningAimStandardList, value);
        }

        /// <summary>
        /// The setter raises no change notification; SetUpUI calls OnPropertyChanged after filling
        /// the collection.
        /// </summary>
        private ObservableCollection<LearningAimStandard> _learningAimUI;

        public ObservableCollection<LearningAimStandard> LearningAimUI
        {
            get => _learningAimUI;
            set
            {
                _learningAimUI = value;
            }
        }

        private bool _showCheckboxes;

        public bool ShowCheckboxes
        {
            get => _showCheckboxes;
            set
            {
                SetProperty(ref _showCheckboxes, value);
            }
        }

        ~PlanAssessmentTaskLAViewModel()
        {
        }

        #region ctor
        public PlanAssessmentTaskLAViewModel()
        {
            Debug.WriteLine("PlanAssessmentTaskLAViewModel.ctor");
            SetUpUI();
        }

        /// <summary>
        /// The item is stored in app state before navigating, so the next page can read the chosen
        /// aim from there as well as from the navigation parameter.
        /// </summary>
        public async void OnSelectionChangedCommand(object obj)
        {
            LearningAimStandard item = (LearningAimStandard)obj;

            Debug.WriteLine("PlanAssessmentTaskLAViewModel.OnSelectionCommand");

            // A null selection, as left by OnAppearing, skips navigation until a new row is
            // selected.
            if (SelectedLearningAim != null)
            {
                _appStateHolder.PlanTaskLearningAimStandard = item;
                await _navigationService.NavigateToAsync<PlanAssessmentTaskLAUnitViewModel>(obj, this);
            }
        }

        public void OnAppearing()
        {
            Debug.WriteLine("PlanAssessmentTaskLAViewModel.OnAppearing");
            // Resetting the selection each time the page shows keeps the previous choice from
            // staying highlighted.
            SelectedLearningAim = null;
            OnPropertyChanged(nameof(SelectedLearningAim));

            Enabled = _planUtilService.WithAssessorCanEdit(Plan);
        }

        public void OnDisappearing()
        {
            Debug.WriteLine("PlanAssessmentTaskLAViewModel.OnDisappearing");
        }
        #endregion

        #region private methods

        private void SetUpUI()
        {
            Debug.WriteLine("PlanAssessmentTaskLAViewModel.SetUpUI");

            // Cleared first so no aim chosen on an earlier visit carries into this one.
            _appStateHolder.PlanTaskLearningAimStandard = null;

            Plan = _planUtilService.LoadPlan(0);
            
            if (Plan != null)
            {
                SelectedLearningAim = null;

                // An existing collection is cleared rather than replaced, so the bound view keeps
                // the same instance.
                if (LearningAimUI == null)
                    LearningAimUI = new ObservableCollection<LearningAimStandard>();
                else
                    LearningAimUI.Clear();

                User learnerUser = _userDataService.GetUserById(Plan.LearnerID);

                if (learnerUser != null)
                {
                    int planTaskMobileID = _appStateHolder.PlanTaskMobileID;
                    _planTaskDataService.GetUnitsPlanTaskMobileID(planTaskMobileID);

                    List<LearningAim> learningAimList = _learningAimDataService.GetLearningAimByUserID(learnerUser.ID);

                    if (learningAimList != null)
                    {
                        foreach (LearningAim currentLearningAim in learningAimList)
                        {
                            // Aims whose standard is not found are left out of the list.
                            Standard standard = _standardDataService.GetStandardById(currentLearningAim.StandardID);
                            if (standard != null)
                            {
                                // The label is built from the aim's Progress value, e.g. 40 gives
                                // "Progress: 40%".
                                LearningAimUI.Add(new LearningAimStandard() { LearningAim = currentLearningAim, Standard = standard, LearningAimProgressString = "Progress: " + currentLearningAim.Progress + "%" });
                            }
                        }

                        // Raised only when the learner's aim list is non-null; otherwise the
                        // cleared collection is shown without a fresh notification.
                        OnPropertyChanged(nameof(LearningAimUI));
                    }
                }

                // Runs whenever the plan loaded, even when the learner was not found.
                UpdatePanelAndButtons();
            }
        }

        #endregion
    }
}
