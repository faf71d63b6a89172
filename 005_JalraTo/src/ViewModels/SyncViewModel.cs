using System.Windows.Input;
using JalraTo.Models;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// The sync settings screen opened from Settings: the ranges the learner sync asks the server
    /// for. Saving sends "UpdateAssessmentCountsMessage" so the dashboard counts again.
    /// </summary>
    public class SyncViewModel : BaseViewModel
    {
        public ICommand SaveButtonCommand => new Command(OnSaveButtonCommand);

        /// <summary>
        /// The ranges as typed.
        /// </summary>
        public SyncAssessorDisplayItem Ranges { get; }

        public SyncViewModel()
        {
            Title = "Sync settings";
            Ranges = new SyncAssessorDisplayItem(_appStateHolder);
        }

        private async void OnSaveButtonCommand()
        {
            if (!Ranges.SetRanges(_appStateHolder))
            {
                await MainPage.DisplayAlert("Sync settings", "Please enter each range as a whole number of days (the visit period in minutes).", "OK");
                return;
            }
            await _navigationService.GoBackAsync();
            MessagingCenter.Send(this, "UpdateAssessmentCountsMessage");
        }
    }
}
