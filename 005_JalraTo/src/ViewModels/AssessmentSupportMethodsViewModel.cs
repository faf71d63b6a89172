using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Ninject;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the assessor choose the draft assessment's support methods; sends "RefreshAssessmentUI"
    /// when they change. The page is a modal that closes itself before it sends, so the create page
    /// beneath has appeared again and hears it.
    /// </summary>
    public class AssessmentSupportMethodsViewModel : BaseViewModel
    {
        private readonly IMethodDataService _methodDataService = App.Container.Get<IMethodDataService>();
        private readonly IAssessmentUtilService _assessmentUtilService = App.Container.Get<IAssessmentUtilService>();

        private readonly Assessment _assessment;

        public ICommand DoneButtonCommand => new Command(OnDoneButtonCommand);

        public ObservableCollection<Method> Methods { get; }

        /// <summary>
        /// The ticked methods, starting from those the draft already holds.
        /// </summary>
        public ObservableCollection<object> SelectedMethods { get; }

        public AssessmentSupportMethodsViewModel()
        {
            Title = "Support Methods";
            _assessment = _assessmentUtilService.LoadAssessment(0);
            Methods = new ObservableCollection<Method>(_methodDataService.GetSupportMethods());
            SelectedMethods = new ObservableCollection<object>(Methods.Where(m => _assessment?.SupportMethods?.Contains(m.ID) == true));
        }

        private async void OnDoneButtonCommand()
        {
            _assessment.SupportMethods = SelectedMethods.Cast<Method>().Select(m => m.ID).ToList();
            _assessmentUtilService.SaveAssessment(_assessment);
            await MainPage.Navigation.PopModalAsync();
            MessagingCenter.Send(this, "RefreshAssessmentUI", _assessment);
        }
    }
}
