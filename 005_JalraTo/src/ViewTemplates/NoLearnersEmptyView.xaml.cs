using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates
{    
    // A grid placeholder template that is shown within the grid when no learners are available, and prompts users to perform a sync if required.
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoLearnersEmptyView : Grid
    {
        public NoLearnersEmptyView()
        {
            // Builds the illustration and message from the compiled XAML; without it the grid
            // renders empty.
            InitializeComponent();
        }
    }
}
