/*
 * Shared base for review screens, holding the current Review, the step indicator values, the
 * Enabled flag and the edit/unlock button state. The close, back and save navigation actions all
 * save the review and then pop to ReviewsListViewModel with PoppingViews set.
 * UpdatePanelAndButtons fills the button state from CanShowUnlockOrEdit, and OnUnlockButtonCommand
 * branches on the caption it set, so that method must run before the button is used.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Ninject;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Services.Interfaces;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class ReviewBaseViewModel : BaseViewModel
    {
        protected readonly IReviewUtilService _reviewUtilService = App.Container.Get<IReviewUtilService>();
        protected readonly IReviewDataService _reviewDataService = App.Container.Get<IReviewDataService>();
        /// <summary>
        /// Resolved from Xamarin's DependencyService, unlike the two services above, which come
        /// from the Ninject container.
        /// </summary>
        protected readonly IStatusBarService _statusBarService = DependencyService.Get<IStatusBarService>();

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

        private Review _review;
        public Review Review
        {
            get => _review;
            set => SetProperty(ref _review, value);
        }

        private bool _enabled;
        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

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

        public ICommand UnlockButtonCommand
        {
            get { return new Command(OnUnlockButtonCommand); }
        }


        public ReviewBaseViewModel()
        {
            ShowEditUnlockButton = false;
        }

        public override void OnNavigationCloseButton()
        {
            _reviewUtilService.SaveReview(Review);
            NavigateBackToReviewsList();
        }

        public override void OnNavigationBackButton()
        {
            _reviewUtilService.SaveReview(Review);
            NavigateBackToReviewsList();
        }

        public override void OnNavigationSaveButton()
        {
            _reviewUtilService.SaveReview(Review);
            NavigateBackToReviewsList();
        }

        /// <summary>
        /// PoppingViews is set before going back so screens that check it skip their save and
        /// reload; the navigation call is not awaited.
        /// </summary>
        protected void NavigateBackToReviewsList()
        {
            _appStateHolder.PoppingViews = true;
            _navigationService.GoBackAsyncTo<ReviewsListViewModel>();
        }


        /// <summary>
        /// Dispatches on the exact caption: "EDIT" makes the review editable, "UNLOCK" unlocks it,
        /// and any other text does nothing. After either change the returned review replaces Review
        /// and the button is recomputed.
        /// </summary>
        protected async void OnUnlockButtonCommand(object obj)
        {
            if (EditUnlockText == "EDIT")
            {
                if (await MainPage.DisplayAlert("Edit Review", "Are you sure you wish to make this review editable. This will remove the sync ready status",
                    "Okay", "Cancel"))
                {
                    this.Review = _reviewUtilService.MakeEditableAndSaveReview(this.Review);
                    UpdatePanelAndButtons();
                }
            } else if (EditUnlockText == "UNLOCK")
            {
                bool ret = false;
                // Only the warning wording differs: assessors are told all signatures and feedback
                // go, other users only their own.
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    ret = await MainPage.DisplayAlert("Unlock Review", "Are you sure you wish to unlock this review. This will remove all signatures and feedback",
                        "Okay", "Cancel");
                } else
                {
                    ret = await MainPage.DisplayAlert("Unlock Review", "Are you sure you wish to unlock this review. This will remove your signature and feedback",
                        "Okay", "Cancel");
                }
                if (ret)
                {
                    this.Review = _reviewUtilService.UnlockAndSaveReview(this.Review);
                    UpdatePanelAndButtons();
                }
            }
        }

        /// <summary>
        /// Empty hooks; calling them has no effect.
        /// </summary>
        public void BaseOnAppearing()
        {
        }

        public void BaseOnDisappearing()
        {
        }

        /// <summary>
        /// Virtual so derived screens can extend it; Item1 sets the visibility and Item2 the
        /// caption that OnUnlockButtonCommand later compares.
        /// </summary>
        public virtual void UpdatePanelAndButtons()
        {
            var results = _reviewUtilService.CanShowUnlockOrEdit(Review);
            ShowEditUnlockButton = results.Item1;
            EditUnlockText = results.Item2;
        }
    }
}
