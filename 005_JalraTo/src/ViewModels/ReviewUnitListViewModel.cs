using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using FFImageLoading.Svg.Forms;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Ninject;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lists the learner's units to review one at a time, the step after the review overview: each
    /// unit's comment, progress and grade, saved on leaving.
    /// </summary>
    public class ReviewUnitListViewModel : ReviewBaseViewModel
    {
        private readonly IReviewUnitDataService _reviewUnitDataService = App.Container.Get<IReviewUnitDataService>();
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();

        public ICommand NextButtonCommand => new Command(OnNextButtonCommand);

        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);

        private ObservableCollection<UnitReviewUnit> _reviewUnitsUI;
        public ObservableCollection<UnitReviewUnit> ReviewUnitsUI
        {
            get => _reviewUnitsUI;
            set => SetProperty(ref _reviewUnitsUI, value);
        }

        public ReviewUnitListViewModel()
        {
            Title = "Review Units";
        }

        private async void OnBackButtonCommand(object obj)
        {
            await _navigationService.GoBackAsync();
        }

        private async void OnNextButtonCommand(object obj)
        {
            // The same order as the overview's Next, from the step after this one: all units,
            // attachments, agreed actions, forms, feedback, then signature, which is always reached.
            if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewAllUnits"))
            {
                await _navigationService.NavigateToAsync<ReviewAllUnitsViewModel>(this);
            }
            else if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAttachments"))
            {
                await _navigationService.NavigateToAsync<ReviewAttachmentsViewModel>(this);
            }
            else if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAgreedAction"))
            {
                await _navigationService.NavigateToAsync<ReviewActionsViewModel>(this);
            }
            else if (_customFormDataService.CDFAvailableForReviews(Review))
            {
                await _navigationService.NavigateToAsync<ReviewFormsViewModel>(this);
            }
            else if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback"))
            {
                await _navigationService.NavigateToAsync<ReviewFeedbackViewModel>(this);
            }
            else
            {
                await _navigationService.NavigateToAsync<ReviewSignatureViewModel>(this);
            }
        }

        public void OnAppearing()
        {
            // Skipped while views are being popped, so going back does not reload the units over
            // the ones being edited.
            if (!_appStateHolder.PoppingViews)
            {
                Review = _reviewUtilService.LoadReview(0);

                // This is the first step, of one per organisation step setting that is on, one for
                // the custom forms when there are any, and one for signing.
                var steps = new[] { "ReviewDisplayReviewSingleUnit", "ReviewDisplayReviewAllUnits", "ReviewDisplayAttachments", "ReviewDisplayAgreedAction", "ReviewDisplayFeedback" }
                    .Count(_organisationUtilService.GetOrganisationSettingFlag);
                steps += (_customFormDataService.CDFAvailableForReviews(Review) ? 1 : 0) + 1;
                CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg");
                CircleOutOfValue = $"of {steps}";

                // The units can be edited by an assessor while the review is with the assessor and
                // not yet sync ready.
                Enabled = _reviewUtilService.WithAssessorCanEdit(Review) && !Review.SyncReady;

                ReviewUnitsUI = new ObservableCollection<UnitReviewUnit>(_reviewUnitDataService.GetUnitReviewUnitsByReviewMobileID(Review.MobileID));

                UpdatePanelAndButtons();
            }
        }

        /// <summary>
        /// Close pops back with PoppingViews set, so OnDisappearing would skip the save; the units
        /// are saved first. The review is not saved over them: its own units are the ones loaded
        /// before the edits.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            OnDisappearing();
            NavigateBackToReviewsList();
        }

        public void OnDisappearing()
        {
            // Same guard as on appearing, so units that were not loaded are not saved.
            if (!_appStateHolder.PoppingViews && Enabled)
            {
                foreach (var unit in ReviewUnitsUI)
                {
                    _reviewUnitDataService.UpdateReviewUnit(unit.ReviewUnit);
                }
            }
        }
    }
}
