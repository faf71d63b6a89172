using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LearnersCellView : Grid
    {
        public LearnersCellView()
        {
            // Builds the compiled XAML layout; the chevron button finds the learner list's view
            // model among its ancestors.
            InitializeComponent();
        }
    }
}
