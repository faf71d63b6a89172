/*
 * Shared view-model logic for plan screens: it exposes bindable state for a progress circle, the
 * current Plan, an Enabled flag and an edit/unlock button, each raised through SetProperty. Every
 * navigation button (close, back, save) first saves the Plan through the plan utility service and
 * then pops back to the plans list. The edit/unlock button's visibility and label are set by
 * UpdatePanelAndButtons. OnUnlockButtonCommand branches on that label, so UpdatePanelAndButtons
 * must have run after a Plan is set for a tap to do anything. Subclasses can override
 * UpdatePanelAndButtons and use TrimString for display text.
 */
using FFImageLoading.Svg.Forms;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Services.Interfaces;
using Ninject;
using JalraTo.Models;
using System;
using System.Windows.Input;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class PlanBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved through the Xamarin.Forms DependencyService. The two plan services below come
        /// from the Ninject container held by App, and all three are fetched when the instance is
        /// constructed.
        /// </summary>
        protected readonly IStatusBarService _statusBarService = DependencyService.Get<IStatusBarService>();

        protected readonly IPlanUtilService _planUtilService = App.Container.Get<IPlanUtilService>();

        protected readonly IPlanDataService _planDataService = App.Container.Get<IPlanDataService>();

        private SvgImageSource _circleValue;

        public SvgImageSource CircleValue
        {
            get => _circleValue;
            set => SetProperty(ref _circleValue, value);
        }

        private string _circleOutOfValue;

        public string CircleOutOfValue
        {
            get => _circleOutOfValue;
            set => SetProperty(ref _circleOutOfValue, value);
        }

        private Plan _plan;

        public Plan Plan
        {
            get => _plan;
            set => SetProperty(ref _plan, value);
        }

        private bool _enabled;

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        /// <summary>
        /// A new Command wrapping OnUnlockButtonCommand is built each time this property is read.
        /// </summary>
        public ICommand UnlockButtonCommand => new Command(OnUnlockButtonCommand);

        private bool _showEditUnlockButton;

        public bool ShowEditUnlockButton
        {
            get => _showEditUnlockButton;
            set => SetProperty(ref _showEditUnlockButton, value);
        }

        private string _editUnlockText;

        public string EditUnlockText
        {
            get => _editUnlockText;
            set => SetProperty(ref _editUnlockText, value);
        }

        /// <summary>
        /// The button starts hidden until UpdatePanelAndButtons asks the plan utility service
        /// whether it may be shown.
        /// </summary>
        public PlanBaseViewModel()
        {
            ShowEditUnlockButton = false;
        }


        /// <summary>
        /// Close, back and save all persist the current Plan through the plan utility service
        /// before leaving, so every exit route stores the Plan's current state.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            _planUtilService.SavePlan(Plan);

            NavigateBackToPlansList();
        }

        public override void OnNavigationBackButton()
        {
            _planUtilService.SavePlan(Plan);

            NavigateBackToPlansList();
        }

        public override void OnNavigationSaveButton()
        {
            _planUtilService.SavePlan(Plan);

            NavigateBackToPlansList();
        }

        /// <summary>
        /// PoppingViews is set to true before GoBackAsyncTo is called, so it already holds while
        /// the navigation to PlansListViewModel runs.
        /// </summary>
        protected void NavigateBackToPlansList()
        {
            _appStateHolder.PoppingViews = true;
            _navigationService.GoBackAsyncTo<PlansListViewModel>();
        }
        
        /// <summary>
        /// The label decides the action. "EDIT" asks for confirmation and then makes the plan
        /// editable. "UNLOCK" asks with wording that depends on whether an assessor is logged in
        /// and then unlocks. Any other label, or Cancel, leaves Plan unchanged. On confirmation the
        /// service returns the saved Plan, which replaces the bound one, and the button is
        /// refreshed because its label and visibility may now differ.
        /// </summary>
        protected async void OnUnlockButtonCommand(object obj)
        {
            if(this.EditUnlockText == "EDIT")
            {
                // DisplayAlert yields true for Okay and false for Cancel.
                bool result = await MainPage.DisplayAlert("Edit Plan", "Are you sure you wish to make this plan editable. This will remove the sync ready status", "Okay", "Cancel");
                if (result == true)
                {
                    Plan = _planUtilService.MakeEditableAndSavePlan(Plan);
                    UpdatePanelAndButtons();
                }
            }
            else if(this.EditUnlockText == "UNLOCK")
            {
                bool result = false;
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    result = await MainPage.DisplayAlert("Unlock Plan", "Are you sure you wish to unlock this plan. This will remove all signatures and feedback", "Okay", "Cancel");
                }
                else
                {
                    result = await MainPage.DisplayAlert("Unlock Plan", "Are you sure you wish to unlock this plan. This will remove your signature and feedback", "Okay", "Cancel");
                }

                if (result == true)
                {
                    Plan = _planUtilService.UnlockAndSavePlan(Plan);
                    UpdatePanelAndButtons();
                }
            }
        }

        public void BaseOnAppearing()
        {
               
        }

        public void BaseOnDisappearing()
        {
            
        }

        /// <summary>
        /// Item1 of the service's tuple sets whether the button is visible. Item2 sets its label,
        /// which must be "EDIT" or "UNLOCK" for a tap to act.
        /// </summary>
        public virtual void UpdatePanelAndButtons()
        {
            Tuple<bool, string> tuple = _planUtilService.CanShowUnlockOrEdit(Plan);
            ShowEditUnlockButton = tuple.Item1;
            EditUnlockText = tuple.Item2;
        }

        /// <summary>
        /// Strips leading and trailing whitespace, then keeps at most the first 25 characters; null
        /// stays null. For example, "  Reading plan  " becomes "Reading plan", and a 30-character
        /// trimmed string is cut to its first 25.
        /// </summary>
        protected string TrimString(string text)
        {
            if(text != null)
            {
                text = text.TrimStart();
                text = text.TrimEnd();
                if(text.Length > 25)
                {
                    text = text.Substring(0,25);
                }
                return text;
            }
            return (null);
        }

    }
}
