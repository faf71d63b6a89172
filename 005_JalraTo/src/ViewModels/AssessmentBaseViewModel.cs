/*
 * Shared base for assessment screens. It holds the current Assessment, an Enabled flag and the
 * state of the edit/unlock button, and it handles the close, back and save navigation buttons. All
 * three buttons save the assessment and then pop to the assessments list through
 * NavigateBackToAssessmentLists; close also runs CheckSetPassAround before saving.
 * UpdatePanelAndButtons takes the button's visibility and label from CanShowUnlockOrEdit, and
 * OnUnlockButtonCommand chooses its action from that label.
 */
using System;
using System.Windows.Input;
using Ninject;
using JalraTo.Models;
using JalraTo.Services;
using JalraTo.Services.Interfaces;
using Meldaro.Services.Util;
using Xamarin.Forms;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Models.Database;

namespace JalraTo.ViewModels
{
    public class AssessmentBaseViewModel : BaseViewModel
    {
        #region Services
        /// <summary>
        /// The status bar service comes from Xamarin.Forms DependencyService and the assessment
        /// services from the Ninject container; all three are resolved during construction.
        /// </summary>
        protected readonly IStatusBarService _statusBarService = DependencyService.Get<IStatusBarService>();

        protected readonly IAssessmentUtilService _assessmentUtilService = App.Container.Get<IAssessmentUtilService>();
        protected readonly IAssessmentDataService _assessmentDataService = App.Container.Get<IAssessmentDataService>();

        #endregion

        #region props
        Assessment _assessment;
        public Assessment Assessment
        {
            get { return _assessment; }
            set { SetProperty(ref _assessment, value); }
        }

        private bool _enabled;

        public bool Enabled
        {
            get { return _enabled; }
            set { SetProperty(ref _enabled, value); }
        }

        bool _showEditUnlockButton;
        public bool ShowEditUnlockButton
        {
            get { return _showEditUnlockButton; }
            set { SetProperty(ref _showEditUnlockButton, value); }
        }

        string _editUnlockText;
        public string EditUnlockText
        {
            get { return _editUnlockText; }
            set { SetProperty(ref _editUnlockText, value); }
        }
        #endregion

        #region commands
        public ICommand UnlockButtonCommand => new Command(OnUnlockButtonCommand);
        #endregion
        public AssessmentBaseViewModel()
        {
            // The edit/unlock button stays hidden until UpdatePanelAndButtons runs.
            ShowEditUnlockButton = false;
        }
        public override void OnNavigationCloseButton()
        {
            _assessmentUtilService.CheckSetPassAround(Assessment);
            _assessmentUtilService.SaveAssessment(Assessment);
            NavigateBackToAssessmentLists();
        }

        public override void OnNavigationBackButton()
        {
            _assessmentUtilService.SaveAssessment(Assessment);
            NavigateBackToAssessmentLists();
        }

        public override void OnNavigationSaveButton()
        {
            _assessmentUtilService.SaveAssessment(Assessment);
            NavigateBackToAssessmentLists();
        }

        protected void NavigateBackToAssessmentLists()
        {
            // The flag is set before navigating so screens on the way back can tell a pop is under
            // way; GoBackAsyncTo is not awaited.
            _appStateHolder.PoppingViews = true;
            _navigationService.GoBackAsyncTo<AssessmentsListViewModel>();
        }

        protected async void OnUnlockButtonCommand(object obj)
        {
            // The label comparison is exact and case-sensitive. "EDIT" makes the assessment
            // editable and "UNLOCK" unlocks it, each replacing Assessment with the service's
            // result after confirmation; any other label, including null, does nothing.
            if (EditUnlockText == "EDIT")
            {
                if (await MainPage.DisplayAlert("Edit Assessment", "Are you sure you wish to make this assessment editable. This will remove the sync ready status", "Okay", "Cancel"))
                {
                    Assessment = _assessmentUtilService.MakeEditableAndSaveAssessment(Assessment);
                    UpdatePanelAndButtons();
                }
            }
            else if (EditUnlockText == "UNLOCK")
            {
                if (await MainPage.DisplayAlert("Unlock Assessment", "Are you sure you wish to unlock this assessment. This will remove all signatures and feedback", "Okay", "Cancel"))
                {
                    Assessment = _assessmentUtilService.UnlockAndSaveAssessment(Assessment);
                    UpdatePanelAndButtons();
                }
            }
        }

        #region View lifecycle
        public void BaseOnAppearing()
        {

        }


        public void BaseOnDisappearing()
        {

        }

        /// <summary>
        /// Virtual so subclasses can extend the refresh; OnUnlockButtonCommand calls it after
        /// either action, so an override runs there too.
        /// </summary>
        public virtual void UpdatePanelAndButtons()
        {
            Tuple<bool, string> setup = _assessmentUtilService.CanShowUnlockOrEdit(Assessment);
            ShowEditUnlockButton = setup.Item1;
            EditUnlockText = setup.Item2;
        }

        #endregion
    }
}
