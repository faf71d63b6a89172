/*
 * Drives the agreed-actions page of a multi-step review. On appearing, it loads the current review
 * and works out this page's position and the total step count from organisation setting flags and
 * custom-form availability. It then decides whether editing is enabled and copies the review's
 * Actions text into a bindable property. On disappearing, the edited text is written back and the
 * review is saved, except while views are being popped. Next skips over disabled steps to forms,
 * feedback or signature, in that order, and Back returns to the previous page.
 */
using System.Windows.Input;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using FFImageLoading.Svg.Forms;
using Ninject;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Review, navigation, app state and the step indicator properties are inherited from
    /// ReviewBaseViewModel; this class adds only the Actions text and its own step rules.
    /// </summary>
    public class ReviewActionsViewModel : ReviewBaseViewModel
    {
        /// <summary>
        /// Expression-bodied, so each read of the property builds a new Command wrapping the
        /// handler.
        /// </summary>
        public ICommand NextButtonCommand => new Command(OnNextButtonCommand);

        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);

        private string _actions;
        public string Actions
        {
            get => _actions;
            set => SetProperty(ref _actions, value);
        }

        /// <summary>
        /// Resolved from the Ninject container as a field initializer, so it is set before the
        /// constructor body runs.
        /// </summary>
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();

        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();

        public ReviewActionsViewModel()
        {
            Title = "Actions";
        }

        private async void OnBackButtonCommand(object obj)
        {
            await _navigationService.GoBackAsync();
        }

        private async void OnNextButtonCommand(object obj)
        {
            // The first enabled later step wins: custom forms, then feedback, and the signature
            // page when neither applies, so Next always leads somewhere.
            if (_customFormDataService.CDFAvailableForReviews(Review))
            {
                await _navigationService.NavigateToAsync<ReviewFormsViewModel>(this);
                return;
            }

            if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback"))
            {
                await _navigationService.NavigateToAsync<ReviewFeedbackViewModel>(this);
                return;
            }

            await _navigationService.NavigateToAsync<ReviewSignatureViewModel>(this);
        }

        public void OnAppearing()
        {
            // When views are being popped back to this page, nothing is reloaded, so the Review
            // and Actions already held stay as they were.
            if (!_appStateHolder.PoppingViews)
            {
                Review = _reviewUtilService.LoadReview();

                // numSteps first counts the enabled steps up to and including this page, which
                // picks the position image, and then grows into the total shown as "of N".
                var numSteps = 0;

                var ReviewDisplayReviewSingleUnit = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewSingleUnit");
                numSteps += ReviewDisplayReviewSingleUnit ? 1 : 0;

                var ReviewDisplayReviewAllUnits = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewAllUnits");
                numSteps += ReviewDisplayReviewAllUnits ? 1 : 0;

                var ReviewDisplayAttachments = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAttachments");
                numSteps += ReviewDisplayAttachments ? 1 : 0;

                var ReviewDisplayAgreedAction = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAgreedAction");
                numSteps += ReviewDisplayAgreedAction ? 1 : 0;

                // Example: single unit on, all units off, attachments on and agreed action on
                // gives 3, so three_circle; any count other than 1 to 3 falls to four_circle.
                if (numSteps == 1)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg");
                }
                else if (numSteps == 2)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.two_circle.svg");
                }
                else if (numSteps == 3)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.three_circle.svg");
                }
                else
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.four_circle.svg");
                }

                var customformsavailableforreviews = _customFormDataService.CDFAvailableForReviews(Review);
                numSteps += customformsavailableforreviews ? 1 : 0;

                var ReviewDisplayFeedback = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback");
                numSteps += ReviewDisplayFeedback ? 1 : 0;

                // The extra 1 is the signature step, where every Next chain ends. With the example
                // above plus forms available and feedback on, the total is 3 + 1 + 1 + 1 = 6,
                // shown as "of 6".
                numSteps += 1;

                CircleOutOfValue = $"of {numSteps}";

                var otherparty = _reviewUtilService.WhosReviewWith(Review);
                // Enabled is true only when both the logged-in user and the other party are admin
                // staff or tutors and the review is not yet SyncReady; any other user role gets
                // false.
                if (_appStateHolder.LoggedInUser.Role == Meldaro.Enums.RoleType.ADMIN_STAFF || _appStateHolder.LoggedInUser.Role == Meldaro.Enums.RoleType.TUTOR)
                {
                    Enabled = (otherparty.Role == Meldaro.Enums.RoleType.ADMIN_STAFF || otherparty.Role == Meldaro.Enums.RoleType.TUTOR) && !Review.SyncReady;
                }
                else
                {
                    Enabled = false;
                }

                UpdatePanelAndButtons();
                Actions = Review.Actions;
            }
        }

        /// <summary>
        /// Close pops back with PoppingViews set, so OnDisappearing would skip the save; what was
        /// typed is saved first.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            OnDisappearing();
            base.OnNavigationCloseButton();
        }

        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                // Copies the bound text back onto Review before saving, so the stored review
                // carries the latest edits.
                Review.Actions = Actions;
                _reviewUtilService.SaveReview(Review);
            }
        }
    }
}
