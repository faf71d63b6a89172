/*
 * Code-behind for the plans list page. The constructor hands four XAML buttons to the view model,
 * and the page forwards appearing and disappearing to it. A spinner turns while the view model's
 * ShowSyncDialogue is true. Changes to that property start the rotation, or stop it through the
 * shared "rotate" handle.
 */
using JalraTo.Converter;
using JalraTo.ViewModels;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlansListView : ContentPage
    {
        /// <summary>
        /// Static, and filled from the binding context only when a property change arrives, so it
        /// stays null until then.
        /// </summary>
        public static PlansListViewModel VM { get; set; }

        private Animation rotation;
        public PlansListView()
        {
            InitializeComponent();

            ((PlansListViewModel)BindingContext).AssessorPendingButton = AssessorPending;
            ((PlansListViewModel)BindingContext).AssessorSyncReadyButton = AssessorSyncReady;
            ((PlansListViewModel)BindingContext).LearnerPendingButton = LearnerPending;
            ((PlansListViewModel)BindingContext).LearnerSyncReadyButton = LearnerSyncReady;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlansListViewModel)BindingContext).OnAppearing();
            // One turn runs from 0 to 360 degrees; Commit later stretches it over 1000 ms, so the
            // spinner makes one turn per second.
            rotation = new Animation((v) => SyncSpinner.Rotation = v, 0, 360);
            ((PlansListViewModel)BindingContext).PropertyChanged += OnPropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlansListViewModel)BindingContext).OnDisappearing();
        }
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            VM = ((PlansListViewModel)BindingContext);
            // All other property names are ignored.
            if (e.PropertyName == "ShowSyncDialogue")
            {
                if(!VM.ShowSyncDialogue)
                {
                    this.AbortAnimation("rotate");
                    return;
                }
                // Because repeat always returns true, the turn loops until the handle is aborted;
                // finished puts the spinner back at 0 degrees.
                rotation.Commit(this, "rotate", rate: 10, length: 1000, easing: Easing.Linear, repeat: () => true, finished: (v, c) => SyncSpinner.Rotation = 0);
            }
        }
    }
}
