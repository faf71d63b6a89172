using System;
using System.Collections.Generic;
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
    /// The methods page of the draft assessment: the methods of one kind, those the draft holds
    /// ticked. Done stores the ticked ones and sends "RefreshAssessmentUI". The page is a modal that
    /// closes itself before it sends, so the create page beneath has appeared again and hears it.
    /// </summary>
    public abstract class AssessmentMethodsViewModel : BaseViewModel
    {
        private readonly IMethodDataService _methodDataService = App.Container.Get<IMethodDataService>();
        private readonly IAssessmentUtilService _assessmentUtilService = App.Container.Get<IAssessmentUtilService>();

        protected readonly Assessment _assessment;

        public ICommand DoneButtonCommand => new Command(OnDoneButtonCommand);

        public ObservableCollection<Method> Methods { get; }

        /// <summary>
        /// The ticked methods, starting from those the draft already holds.
        /// </summary>
        public ObservableCollection<object> SelectedMethods { get; }

        protected AssessmentMethodsViewModel(string title, Func<IMethodDataService, List<Method>> methods, Func<Assessment, List<int>> chosen)
        {
            Title = title;
            _assessment = _assessmentUtilService.LoadAssessment(0);
            Methods = new ObservableCollection<Method>(methods(_methodDataService));
            SelectedMethods = new ObservableCollection<object>(Methods.Where(m => _assessment != null && chosen(_assessment)?.Contains(m.ID) == true));
        }

        private async void OnDoneButtonCommand()
        {
            Store(SelectedMethods.Cast<Method>().Select(m => m.ID).ToList());
            _assessmentUtilService.SaveAssessment(_assessment);
            await MainPage.Navigation.PopModalAsync();
            Send();
        }

        /// <summary>
        /// Puts the ticked method IDs on the draft, in the list of the page's kind.
        /// </summary>
        protected abstract void Store(List<int> methodIds);

        /// <summary>
        /// Sends "RefreshAssessmentUI" as the concrete view model, the sender type the create page
        /// subscribes to.
        /// </summary>
        protected abstract void Send();
    }
}
