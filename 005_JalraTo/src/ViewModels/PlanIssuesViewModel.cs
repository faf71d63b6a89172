/*
 * Shows and edits the issues text of a plan as one step of a multi-screen assessment flow, with
 * Next and Back buttons. On a forward visit, OnAppearing loads the plan and works out this step's
 * number and the total step count for the progress circle. It also decides whether editing is
 * allowed and loads the issues text. OnDisappearing writes the text back and saves the plan,
 * except while views are being popped. The close button handler calls it first so that input is
 * kept.
 */
using Meldaro.Services.Database.Interfaces;
using System.Windows.Input;
using Xamarin.Forms;
using Ninject;
using FFImageLoading.Svg.Forms;

namespace JalraTo.ViewModels
{
    public class PlanIssuesViewModel : PlanBaseViewModel
    {
        readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();

        private string _issues;

        public ICommand NextButtonCommand => new Command(OnNextButtonCommand);
        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);

        public string Issues
        {
            get => _issues;
            set => SetProperty(ref _issues, value);
        }

        public PlanIssuesViewModel()
        {
            Title = "Assessment Plan Issues";
        }

        async void OnBackButtonCommand(object obj)
        {
            await _navigationService.GoBackAsync();
        }

        async void OnNextButtonCommand(object obj)
        {
            await _navigationService.NavigateToAsync<PlanFeedbackViewModel>(this);
        }

        public void OnAppearing()
        {
            // When popping back, nothing is reloaded and the earlier values stay on screen.
            if (!_appStateHolder.PoppingViews)
            {
                Plan = _planUtilService.LoadPlan(0);

                // Worked example: without custom forms the count is 1+1+0+1 = 3, giving
                // three_circle and "of 5"; with them it is 4, giving four_circle and "of 6".
                int screenCount = 0;
                screenCount += 1;   // for plan information
                screenCount += 1;   // for assessment
                screenCount += _customFormDataService.CDFAvailableForPlans(Plan) ? 1 : 0;
                screenCount += 1;   // for issues
                       
                if(screenCount == 1)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg");
                }
                else if (screenCount == 2)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.two_circle.svg");
                }
                else if (screenCount == 3)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.three_circle.svg");
                }
                else
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.four_circle.svg");
                }

                // Two more steps are counted after this one, the first being feedback, to give the
                // total.
                screenCount += 1;   // for feedback
                screenCount += 1;
                CircleOutOfValue = $"of {screenCount}";

                // Only a logged-in assessor can edit, and only while the plan allows assessor
                // edits and is not yet ready to sync.
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    Enabled = _planUtilService.WithAssessorCanEdit(Plan) && !Plan.SyncReady;
                }
                else
                {
                    Enabled = false;
                }

                UpdatePanelAndButtons();

                Issues = Plan.Issues;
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
            // Relies on Plan having been loaded by an earlier forward OnAppearing.
            if (!_appStateHolder.PoppingViews)
            {
                Plan.Issues = Issues;
                _planUtilService.SavePlan(Plan);
            }
        }
    }
}
