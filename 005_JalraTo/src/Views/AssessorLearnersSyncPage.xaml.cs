using JalraTo;
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessorLearnersSyncView : ContentPage
    {
        public AssessorLearnersSyncView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Select All ticks or clears every row.
        /// </summary>
        private void OnCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var viewModel = (AssessorLearnersSyncViewModel)BindingContext;
            foreach (var assessor in viewModel.SyncAssessorDisplayItemsUI)
            {
                assessor.IsSelected = e.Value;
            }
            foreach (var learner in viewModel.SyncLearnerDisplayItemsUI)
            {
                learner.IsSelected = e.Value;
            }
        }
    }
}
