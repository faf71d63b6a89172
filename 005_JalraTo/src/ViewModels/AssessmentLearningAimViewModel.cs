/*
 * Lists the assessment learner's learning aims, each paired with its standard and a progress line,
 * as the first step of choosing assessment criteria. The constructor builds the list through
 * SetUpUI. Selecting an entry stores it in the app state holder and opens
 * AssessmentLearningAimUnitViewModel with it as the parameter; that screen fills its unit list
 * from it and uses the stored copy when its parameter isn't a LearningAimStandard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Ninject;
using Meldaro.Models;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewModels
{
    public class AssessmentLearningAimViewModel : AssessmentBaseViewModel
    {
        private readonly Meldaro.Services.Database.Interfaces.ILearningAimDataService _learningAimDataService =
        Ninject.ResolutionExtensions.Get<Meldaro.Services.Database.Interfaces.ILearningAimDataService>((Ninject.Syntax.IResolutionRoot)App.Container);

        private readonly Meldaro.Services.Database.Interfaces.IStandardDataService _standardDataService =
        Ninject.ResolutionExtensions.Get<Meldaro.Services.Database.Interfaces.IStandardDataService>((Ninject.Syntax.IResolutionRoot)App.Container);

        private readonly Meldaro.Services.Database.Interfaces.IUserDataService _userDataService =
        Ninject.ResolutionExtensions.Get<Meldaro.Services.Database.Interfaces.IUserDataService>((Ninject.Syntax.IResolutionRoot)App.Container);

        private object _selectedLearningAim;

        private List<LearningAimStandard> _learningAimStandardList;

        private ObservableCollection<LearningAimStandard> _learningAimUI;

        public ICommand SelectionChangedCommand => new Command<LearningAimStandard>(OnSelectionChangedCommand);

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

        public List<LearningAimStandard> LearningAimStandardList
        {
            get
            {
                return _learningAimStandardList;
            }

            set
            {
                SetProperty(ref _learningAimStandardList, value);
            }
        }

        /// <summary>
        /// The setter raises no change notice; SetUpUI raises it by name once aims were found.
        /// </summary>
        public ObservableCollection<LearningAimStandard> LearningAimUI { get => _learningAimUI; set => _learningAimUI = value; }

        public AssessmentLearningAimViewModel()
        {
            SetUpUI();
        }

        ~AssessmentLearningAimViewModel()
        {
        }

        /// <summary>
        /// The command's object is cast to LearningAimStandard before the check, and navigation
        /// happens only while SelectedLearningAim is set.
        /// </summary>
        public async void OnSelectionChangedCommand(object obj)
        {
            LearningAimStandard la = (LearningAimStandard)obj;
            if (SelectedLearningAim != null)
            {
                _appStateHolder.AssessmentLearningAimStandard = la;
                await _navigationService.NavigateToAsync<AssessmentLearningAimUnitViewModel>(obj, this);
            }
        }

        public void OnAppearing()
        {
            // Clears the selection each time the page shows; the extra change notice is raised
            // even when it was already null.
            SelectedLearningAim = null;
            OnPropertyChanged("SelectedLearningAim");
        }

        public void OnDisappearing()
        {

        }

        private void SetUpUI()
        {
            // Cleared first so a choice left from an earlier visit is not reused as the unit
            // screen's fallback until a new entry is picked.
            _appStateHolder.AssessmentLearningAimStandard = null;

            Assessment = _assessmentUtilService.LoadAssessment(0);

            // With no assessment loaded the list is neither created nor cleared, and
            // UpdatePanelAndButtons is not called.
            if (Assessment != null)
            {
            
                SelectedLearningAim = null;

                if (LearningAimUI == null)
                    LearningAimUI = new ObservableCollection<LearningAimStandard>();
                else
                    LearningAimUI.Clear();



                // Without a matching user the list stays empty.
                User user = _userDataService.GetUserById(Assessment.LearnerID);

                if (user != null)
                {
                    List<LearningAim> learningAim = _learningAimDataService.GetLearningAimByUserID(user.ID);

                    if (learningAim != null)
                    {
                        foreach (LearningAim la in learningAim)
                        {
                            // Aims whose standard isn't found are left out; for example, progress
                            // 75 gives "Progress: 75%".
                            Standard standard = _standardDataService.GetStandardById(la.StandardID);

                            if (standard != null)
                            {
                                LearningAimUI.Add(new LearningAimStandard()
                                {
                                    LearningAim = la,
                                    Standard = standard,
                                    LearningAimProgressString = "Progress: " + la.Progress + "%"
                                });
                            }
                        }

                        OnPropertyChanged("LearningAimUI");
                    }
                }


                UpdatePanelAndButtons();
            }
        }
    }
}
