/*
 * Drives the all-units comment page of a multi-step review. On appearing, it loads the current
 * review and derives this page's position from the single-unit and all-units flags. It then totals
 * the remaining enabled steps, sets whether editing is enabled and shows the review's
 * UnitsComment. Leaving the page writes the comment back and saves the review, unless views are
 * being popped. Next walks the later steps in order (attachments, agreed actions, custom forms,
 * feedback) and lands on the signature page when none of them is enabled.
 */
using System.Windows.Input;
using Ninject;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Shares its review state and step indicator with the other review pages through
    /// ReviewBaseViewModel; only UnitsComment and the step rules belong here.
    /// </summary>
    public class ReviewAllUnitsViewModel : ReviewBaseViewModel
    {
        /// <summary>
        /// Each read returns a fresh Command around the handler, since the property is
        /// expression-bodied.
        /// </summary>
        public ICommand NextButtonCommand => new Command(OnNextButtonCommand);

        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);

        private string _unitsComment;
        public string UnitsComment
        {
            get => _unitsComment;
            set => SetProperty(ref _unitsComment, value);
        }

        /// <summary>
        /// Both services come from App.Container through Ninject when the object is constructed,
        /// and are only read afterwards.
        /// </summary>
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();

        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();

        public ReviewAllUnitsViewModel()
        {
            Title = "All Review Units";
        }

        private async void OnBackButtonCommand(object obj)
        {
            await _navigationService.GoBackAsync();
        }

        private async void OnNextButtonCommand(object obj)
        {
            // Checks follow the page sequence, so disabled steps are skipped and the first enabled
            // one opens; ReviewActionsViewModel continues the same chain from its own position.
            if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAttachments"))
            {
                await _navigationService.NavigateToAsync<ReviewAttachmentsViewModel>(this);
                return;
            }

            if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAgreedAction"))
            {
                await _navigationService.NavigateToAsync<ReviewActionsViewModel>(this);
                return;
            }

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
            // Returning by popping skips the reload, so UnitsComment keeps its current value
            // instead of being replaced from storage.
            if (!_appStateHolder.PoppingViews)
            {
                Review = _reviewUtilService.LoadReview();

                // Only the two flags up to this page are counted before choosing the image,
                // because this page's number depends only on whether the single-unit page comes
                // before it.
                var numSteps = 0;

                var ReviewDisplayReviewSingleUnit = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewSingleUnit");
                numSteps += ReviewDisplayReviewSingleUnit ? 1 : 0;

                var ReviewDisplayReviewAllUnits = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewAllUnits");
                numSteps += ReviewDisplayReviewAllUnits ? 1 : 0;

                // Example: single unit on and all units on gives 2, so two_circle; any count other
                // than 1 or 2 falls to three_circle.
                if (numSteps == 1)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg");
                }
                else if (numSteps == 2)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.two_circle.svg");
                }
                else
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.three_circle.svg");
                }

                var ReviewDisplayAttachments = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAttachments");
                numSteps += ReviewDisplayAttachments ? 1 : 0;

                var ReviewDisplayAgreedAction = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAgreedAction");
                numSteps += ReviewDisplayAgreedAction ? 1 : 0;

                var customformsavailableforreviews = _customFormDataService.CDFAvailableForReviews(Review);
                numSteps += customformsavailableforreviews ? 1 : 0;

                var ReviewDisplayFeedback = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback");
                numSteps += ReviewDisplayFeedback ? 1 : 0;

                // Adds the signature step, which ends every Next chain. Example: both unit flags
                // on, attachments off, agreed action on, no custom forms and feedback on gives 2 +
                // 0 + 1 + 0 + 1 + 1 = 6, shown as "of 6".
                numSteps += 1;

                CircleOutOfValue = $"of {numSteps}";

                var otherparty = _reviewUtilService.WhosReviewWith(Review);
                // Editing needs an admin staff or tutor user facing an admin staff or tutor party
                // on a review not yet SyncReady; every other case sets Enabled to false.
                if (_appStateHolder.LoggedInUser.Role == Meldaro.Enums.RoleType.ADMIN_STAFF || _appStateHolder.LoggedInUser.Role == Meldaro.Enums.RoleType.TUTOR)
                {
                    Enabled = (otherparty.Role == Meldaro.Enums.RoleType.ADMIN_STAFF || otherparty.Role == Meldaro.Enums.RoleType.TUTOR) && !Review.SyncReady;
                }
                else
                {
                    Enabled = false;
                }

                UnitsComment = Review.UnitsComment;

                UpdatePanelAndButtons();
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
                // Pushes the bound comment onto Review first, so SaveReview stores the edited
                // value.
                Review.UnitsComment = UnitsComment;
                _reviewUtilService.SaveReview(Review);
            }
        }
    }
}
