#pragma warning disable CS0108
using Xamarin.Essentials;
using JalraTo.Custom;
using JalraTo.Domains;
using JalraTo.Model;
using JalraTo.Model.Event;
using JalraTo.Services;
using JalraTo.Utils;
using JalraTo.ViewModels;
using JalraTo.ViewModels.Learner;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalraTo.ViewModels.Assessor;
using Xamvvm;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessorLearnersSyncView : ContentPage
    {
    }
}
#pragma warning restore CS0108
