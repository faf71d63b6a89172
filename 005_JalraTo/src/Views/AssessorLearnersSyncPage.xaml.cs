using JalraTo;
using JalraTo.Controls;
using JalraTo.Util;
using JalraTo.ViewModels;
using JalraTo.Views.Activities;
using JalraTo.Views.Assessor;
using JalraTo.Views.Services;
using MeldaroNet.Api.Core;
using MeldaroNet.Api.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessorLearnersSyncView : ContentPage
    {
    }
}
