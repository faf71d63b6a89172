using System.ComponentModel;
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewsListView : ContentPage
    {
        public static ReviewsListViewModel VM { get; set; }
        
        //Needed for sync rotate animation
        private Animation rotation;

        public ReviewsListView()
        {
            // InitializeComponent must run first. It creates the named buttons, and the casts
            // below rely on the XAML having set BindingContext to a ReviewsListViewModel.
            InitializeComponent();
            ((ReviewsListViewModel)this.BindingContext).AssessorScheduledButton = AssessorScheduled;
            ((ReviewsListViewModel)this.BindingContext).AssessorPendingButton = AssessorPending;
            ((ReviewsListViewModel)this.BindingContext).AssessorSyncReadyButton = AssessorSyncReady;
            ((ReviewsListViewModel)this.BindingContext).LearnerPendingButton = LearnerPending;
            ((ReviewsListViewModel)this.BindingContext).LearnerSyncReadyButton = LearnerSyncReady;
        }

        protected override void OnAppearing()
        {
            // The rotation is rebuilt on each appearance, ranging from 0 to 360 degrees. With
            // length 1000 and repeat always true, that is one full turn per second until aborted.
            base.OnAppearing();
            ((ReviewsListViewModel)this.BindingContext).OnAppearing();

            //Needed for sync rotate animation
            rotation = new Animation(v => SyncSpinner.Rotation = v, 0, 360);
            ((ReviewsListViewModel)this.BindingContext).PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ReviewsListViewModel)this.BindingContext).OnDisappearing();
        }

        /// <summary>
        /// Handles property changes in the viewmodel.
        /// Using this to issue a rotate on the refresh spinner on the sync dialogue on this page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            VM = (ReviewsListViewModel)this.BindingContext;

            switch (e.PropertyName)
            {
                case "ShowSyncDialogue":
                    // The handle "rotate" must match the one passed to Commit, or the abort would
                    // not stop the spin.
                    if (!VM.ShowSyncDialogue)
                    {
                        //If the sync box hides, abort the animation that might be still running
                        this.AbortAnimation("rotate");
                    }
                    else
                    {
                        // Once the rotate is finished, the spinner is set back to 0.
                        rotation.Commit(this, "rotate", rate: 10, length: 1000, easing: Easing.Linear, repeat:  () => true, finished: (v, c) => SyncSpinner.Rotation = 0);
                    }
                    // Other property names fall through and are ignored.
                    return;
            }
        }
    }
}
