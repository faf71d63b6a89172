/*
 * Hands the page's three buttons to its bound view model, passes appearing and disappearing on to
 * it, and spins a sync indicator while the view model's ShowSyncDialogue is true. The
 * PropertyChanged handler is attached on appearing and detached on disappearing, so the spinner
 * reacts only while the page is shown.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentsListView : ContentPage
    {
        /// <summary>
        /// Rebuilt on every appearance and committed under the name "rotate".
        /// </summary>
        Animation rotation;
        /// <summary>
        /// Reassigned to the current binding context on every property change.
        /// </summary>
        public static AssessmentsListViewModel VM { get; set; }

        /// <summary>
        /// The casts below assume the XAML sets an AssessmentsListViewModel as BindingContext;
        /// otherwise they throw.
        /// </summary>
        public AssessmentsListView()
        {
            InitializeComponent();

            ((AssessmentsListViewModel)BindingContext).UpcomingButton = Upcoming;
            ((AssessmentsListViewModel)BindingContext).PendingButton = Pending;
            ((AssessmentsListViewModel)BindingContext).SyncReadyButton = SyncReady;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            ((AssessmentsListViewModel)BindingContext).OnAppearing();

            rotation = new Animation(v => SyncSpinner.Rotation = v, 0, 360);

            ((AssessmentsListViewModel)BindingContext).PropertyChanged += OnPropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ((AssessmentsListViewModel)BindingContext).OnDisappearing();

            ((AssessmentsListViewModel)BindingContext).PropertyChanged -= OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            VM = (AssessmentsListViewModel)BindingContext;
           
            if (e.PropertyName == nameof(AssessmentsListViewModel.ShowSyncDialogue))
            {
                if (!VM.ShowSyncDialogue)
                {
                    // Stops the repeating spin by its name.
                    this.AbortAnimation("rotate");
                    return;
                }
                
                // One full turn per 1000 ms, stepping every 10 ms, repeating until aborted; the
                // finished callback resets the spinner to 0 degrees.
                rotation.Commit(
                    owner: this,
                    name: "rotate",
                    rate: 10,
                    length: 1000,
                    easing: Easing.Linear,
                    repeat: () => true,
                    finished: (v, c) => SyncSpinner.Rotation = 0
                );
            }
        }
    }
}
