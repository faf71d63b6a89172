/*
 * Lists the selected learner's learning aims, each paired with its standard and a progress label,
 * and opens the unit view for the one the user picks. The constructor calls SetUpUI, which fills
 * LearningAimUI once per instance from the user, learning-aim and standard data services.
 * OnAppearing only clears the selection and does not reload the list. Choosing an entry runs
 * OnSelectionChangedCommand, which stores the chosen item in the shared app state and navigates to
 * ProgressLearningAimUnitViewModel.
 */
using Ninject;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using JalraTo.Views;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace JalraTo.ViewModels
{
    public class ProgressLearningAimViewModel : BaseViewModel
    {

        #region "Private Fields"

        private object _selectedLearningAim;
        private List<LearningAimStandard> _learningAimStandardList;
        private ObservableCollection<LearningAimStandard> _learningAimUI;

        /// <summary>
        /// Injected Services
        /// </summary>
        private readonly ILearningAimDataService _learningAimDataService = App.Container.Get<ILearningAimDataService>();
        private readonly IStandardDataService _standardDataService = App.Container.Get<IStandardDataService>();
        private readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();

        #endregion
        
        #region "Commands"

        public ICommand SelectionChangedCommand =>
            new Command<LearningAimStandard>(OnSelectionChangedCommand);

        #endregion

        #region "Public Properties"

        public object SelectedLearningAim
        {
            get => _selectedLearningAim;
            set
            {
                SetProperty(ref _selectedLearningAim, value);
            }
        }

        public List<LearningAimStandard> LearningAimStandardList
        {
            get => _learningAimStandardList;
            set
            {
                SetProperty(ref _learningAimStandardList, value);
            }
        }

        /// <summary>
        /// The setter raises no change notification, so SetUpUI raises it by name after filling the
        /// collection.
        /// </summary>
        public ObservableCollection<LearningAimStandard> LearningAimUI
        {
            get => _learningAimUI;
            set
            {
                _learningAimUI = value;
            }
        }

        #endregion

        #region "Constructor"
        
        public ProgressLearningAimViewModel()
        {
            SetUpUI();
        }

        ~ProgressLearningAimViewModel()
        {
        }

        #endregion
        

        #region "Commands"

        /// <summary>
        /// Navigates only while SelectedLearningAim is non-null, so a selection cleared by
        /// OnAppearing does not open a page. The argument must be a LearningAimStandard, or the
        /// cast throws. It is saved to _appStateHolder before navigation and is also passed as the
        /// navigation parameter.
        /// </summary>
        public async void OnSelectionChangedCommand(object obj)
        {
            var learningAimStandard = (LearningAimStandard)obj;

            if (SelectedLearningAim != null)
            {
                _appStateHolder.ProgressLearningAimStandard = learningAimStandard;
                await _navigationService.NavigateToAsync<ProgressLearningAimUnitViewModel>(obj, this);
            }
        }
        #endregion
        
        #region "Public Methods"
        
        /// <summary>
        /// Resets the selection so the list shows nothing selected when the page is shown again,
        /// and also raises the change by name.
        /// </summary>
        public void OnAppearing()
        {
            SelectedLearningAim = null;
            OnPropertyChanged("SelectedLearningAim");
        }
        
        public void OnDisappearing()
        {
        }
        #endregion

        #region "Private Methods"

        /// <summary>
        /// Reuses LearningAimUI if it already exists, clearing it first, so repeat calls do not
        /// duplicate entries. It reads _appStateHolder.SelectedLearner.ID, so a learner must be
        /// selected before this view model is constructed.
        /// </summary>
        private void SetUpUI()
        {
            SelectedLearningAim = null;

            if (LearningAimUI == null)
            {
                LearningAimUI = new ObservableCollection<LearningAimStandard>();
            }
            else
            {
                LearningAimUI.Clear();

            }

            var learner = _userDataService.GetUserById(_appStateHolder.SelectedLearner.ID);

            if (learner != null)
            {
                var learningAims = _learningAimDataService.GetLearningAimByUserID(learner.ID);

                if (learningAims != null)
                {
                    foreach (var learningAim in learningAims)
                    {
                        var standardList = _standardDataService.GetStandardById(learningAim.StandardID);

                        // Aims whose standard lookup returns null are left out of the list. The
                        // label is built by concatenating Progress, so a progress of 40 gives
                        // "Progress: 40%".
                        if (standardList != null)
                        {
                            LearningAimUI.Add(new LearningAimStandard()
                                {LearningAim = learningAim, Standard = standardList, LearningAimProgressString = "Progress: " + learningAim.Progress + "%"});
                        }
                    }

                    OnPropertyChanged("LearningAimUI");
                }
            }
        }
        #endregion

    }
}
