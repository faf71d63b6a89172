using System.Collections.ObjectModel;
using System.Windows.Input;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Ninject;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the assessor pick one of their learners (for a new assessment, plan or review, or to move
    /// evidence); sends "LearnerPicker_Selected" with the learner, or "LearnerPicker_Cancelled".
    /// The page is a modal that closes itself before it sends.
    /// </summary>
    public class AssessorLearnerPickerViewModel : BaseViewModel
    {
        public ICommand CancelButtonCommand => new Command(OnCancelButtonCommand);

        readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();

        public ObservableCollection<User> Learners { get; }

        private User _selectedLearner;
        public User SelectedLearner
        {
            get => _selectedLearner;
            set
            {
                if (SetProperty(ref _selectedLearner, value) && value != null)
                {
                    LearnerPicked(value);
                }
            }
        }

        public AssessorLearnerPickerViewModel()
        {
            Learners = new ObservableCollection<User>(_userDataService.GetLearnersByRelated(_appStateHolder.UserID));
        }

        private async void LearnerPicked(User learner)
        {
            await MainPage.Navigation.PopModalAsync();
            MessagingCenter.Send(this, "LearnerPicker_Selected", learner);
        }

        public async void OnCancelButtonCommand()
        {
            await MainPage.Navigation.PopModalAsync();
            MessagingCenter.Send(this, "LearnerPicker_Cancelled");
        }
    }
}
