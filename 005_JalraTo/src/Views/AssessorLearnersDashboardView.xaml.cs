using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessorLearnersDashboardView : ContentPage
    {
        /// <summary>
        /// Page markup is compiled at build time, so XAML errors surface then.
        /// </summary>
        public AssessorLearnersDashboardView()
        {
            // Must run first; it builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
