using Meldaro.Api.Models;
using JalraTo.Controls;
using JalraTo.CustomControls;
using JalraTo.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CriteriaEmptyView : Grid
    {
        /// <summary>
        /// BindingContext comes from the bound item; its Enabled value shows or hides the message
        /// image.
        /// </summary>
        public CriteriaEmptyView ()
        {
            InitializeComponent ();
        }
    }
}
