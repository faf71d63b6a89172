/*
 * Builds the assessor's list of related learners and keeps the selection used for syncing. SetUpUI
 * queries learners for UserID, using the search text when there is any. It gives each User a photo
 * path, border colour, availability and next-visit text, and drops archived users unless shared
 * state allows them. OnAppearing resets the selection, rebuilds the list and subscribes to refresh
 * messages from the filter and sync view models; OnDisappearing removes both subscriptions. Sync
 * commands hand SelectedUsers to _appStateHolder before opening the sync page, and tapping an
 * eligible user opens the learner dashboard.
 */
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using JalraTo.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;
using Ninject;

namespace JalraTo.ViewModels
{
    public class AssessorLearnersListViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so a single instance is created with the type and shared by every list view
        /// model.
        /// </summary>
        public static AssessorLearnersSyncViewModel AssessorLearnersSyncViewModel { get; set; } = new AssessorLearnersSyncViewModel();

        public const string LearnerSelectedMessage = "LearnerSelected";
        #region Properties
        #region External Bindings
        public ICommand LearnerSelectedButtonCommand => new Command<User>(OnLearnerSelectedButtonCommand);
        public ICommand SyncButtonCommand => new Command(OnSyncButtonCommand);
        public ICommand SyncAllButtonCommand => new Command(OnSyncAllButtonCommand);
        public ICommand FilterButtonCommand => new Command(OnFilterButtonCommand);
        public ICommand LongPressButtonCommand => new Command(OnLongPressButtonCommand);
        public void OnLongPressButtonCommand(object obj)
        {
        }

        /// <summary>
        /// A non-null parameter must be a List&lt;object&gt;, or the cast throws; null leaves
        /// LearnersSelected unchanged. Example: two selected rows give true, an empty list gives
        /// false.
        /// </summary>
        public void ExecuteSelectionCommand(object obj)
        {
            if (obj != null)
            {
                List<object> selectedItems = (List<object>)obj;
                LearnersSelected = selectedItems.Count > 0;
            }
        }
        public ICommand SelectionChangedCommand => new Command(ExecuteSelectionCommand);


        #endregion

        #region Backing Variables

        private ObservableCollection<object> _learners;
        public ObservableCollection<object> Learners
        {
            get => _learners;
            set => SetProperty(ref _learners, value);
        }

        private bool _learnersSelected;
        public bool LearnersSelected
        {
            get => _learnersSelected;
            set => SetProperty(ref _learnersSelected, value);
        }

        private List<object> selectedUsers;
        /// <summary>
        /// Reading this property also refreshes LearnersSelected, and null reads as false. The
        /// setter updates LearnersSelected only for a non-null list, so assigning null leaves the
        /// flag as it was.
        /// </summary>
        public List<object> SelectedUsers
        {
            get
            {
                if (selectedUsers != null)
                {
                    LearnersSelected = selectedUsers.Count > 0;
                }
                else
                {
                    LearnersSelected = false;
                }
                return selectedUsers;
            }
            set
            {
                if (selectedUsers != value)
                {
                    selectedUsers = value;
                    if (selectedUsers != null)
                    {
                        LearnersSelected = selectedUsers.Count > 0;
                    }
                    OnPropertyChanged(nameof(SelectedUsers));
                }


            }
        }

        private string _searchBarText;
        public string SearchBarText
        {
            get => _searchBarText;
            // Every changed value rebuilds the whole list through SetUpUI before notifying, so the
            // filter is applied on each change of text.
            set
            {
                if (_searchBarText != value)
                {
                    _searchBarText = value;
                    SetUpUI();
                    OnPropertyChanged(nameof(SearchBarText));
                }
            }
        }

        #endregion
        #endregion

        readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();
        readonly IVisitDataService _visitDataService = App.Container.Get<IVisitDataService>();


        public AssessorLearnersListViewModel()
        {
            SetUpUI();
        }
        public void OnSyncButtonCommand()
        {
            // Busy is raised at once and lowered in Sync or SyncAll after the navigation call
            // completes. The work itself is queued on the UI thread.
            Busy = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                Sync();
            });
        }
        public void OnSyncAllButtonCommand()
        {
            Busy = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                SyncAll();
            });
        }
        public async void OnFilterButtonCommand()
        {
            //Navigation
            await MainPage.Navigation.PushModalAsync(new AssessorLearnersFilterView());
        }
        private async void Sync()
        {
            _appStateHolder.SelectedUsers = SelectedUsers;
            await _navigationService.NavigateToAsync<AssessorLearnersSyncViewModel>(this);
            Busy = false;
        }
        /// <summary>
        /// Empties SelectedUsers and refills the same list with every entry in Learners. This needs
        /// SelectedUsers to exist already, which OnAppearing ensures through SetUpLearnersSelected.
        /// </summary>
        private async void SyncAll()
        {
            SelectedUsers.Clear();
            foreach (var item in Learners)
            {
                selectedUsers.Add(item);
            }
            _appStateHolder.SelectedUsers = SelectedUsers;
            await _navigationService.NavigateToAsync<AssessorLearnersSyncViewModel>(this);
            Busy = false;
        }
        /// <summary>
        /// A tap opens the dashboard only for a user synced within the last 90 days, compared in
        /// UTC, whose ArchivedStatus is empty. Example: last synced 89 days ago passes; 91 days ago
        /// fails and the tap does nothing.
        /// </summary>
        public void OnLearnerSelectedButtonCommand(User user)
        {
            //Check is expired if not synced in the last three months
            if (DateTime.Compare(user.LastSynced.ToUniversalTime(), DateTime.UtcNow.AddDays(-90)) >= 0 && string.IsNullOrEmpty(user.ArchivedStatus))
            {
                //LogIn if learner
                if (user.Role == RoleType.Learner)
                {
                    // Only users with the Learner role become SelectedLearner. For any other role,
                    // the previous selection stays and the dashboard still opens.
                    _appStateHolder.SelectedLearner = user;
                }
                // Rebuilding before navigation moves the red border to the newly selected learner.
                SetUpUI();
                NavigateToLearnerDashboard();
            }
        }

        private async void NavigateToLearnerDashboard()
        {
            await _navigationService.NavigateToAsync<AssessorLearnersDashboardViewModel>(this);
            Busy = false;
        }

        /// <summary>
        /// Reuses an existing list rather than replacing it, then reports that nothing is selected.
        /// </summary>
        private void SetUpLearnersSelected()
        {
            if (SelectedUsers == null)
            {
                SelectedUsers = new List<object>();
            }
            else
            {
                SelectedUsers.Clear();
            }
            LearnersSelected = SelectedUsers.Count > 0;
            OnPropertyChanged(nameof(SelectedUsers));
        }
        private void SetUpUI()
        {
            // A new collection replaces Learners on each call, so bound views receive a fresh list
            // rather than item-by-item changes.
            Learners = new ObservableCollection<object>();
            List<User> users = new List<User>();
            // Null or empty search text lists every learner related to UserID; any other text goes
            // to the search variant. A null or empty result leaves Learners empty.
            if (_searchBarText == null || _searchBarText == "")
            {
                users = _userDataService.GetLearnersByRelated(_appStateHolder.UserID);
            }
            else
            {
                users = _userDataService.GetLearnersByRelatedUsingSearch(_appStateHolder.UserID, _searchBarText);
            }
            if (users != null)
            {
                if (users.Count > 0)
                {
                    foreach (User user in users)
                    {

                        #region MugShot

                        // Each User gets its own light-grey Image control and its cached photo
                        // path, built with the same scheme the dashboard uses.
                        Image image = new Xamarin.Forms.Image
                        {
                            BackgroundColor = Color.LightGray,
                            WidthRequest = 80,
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };
                        user.ProfileImage = image;
                        string file = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ProfileImages"), "s" + _appStateHolder.SelectedServer + "_u" + (user.ID) + "_mugshot.dat");
                        user.ProfileImagePath = file;

                        #endregion


                        // Red marks the user whose ID matches SelectedLearner; every other user,
                        // including all users when none is selected, gets grey.
                        if (_appStateHolder.SelectedLearner != null && _appStateHolder.SelectedLearner.ID == user.ID)
                        {
                            user.BorderColour = Color.Red;
                        }
                        else
                        {
                            user.BorderColour = Color.Gray;
                        }

                        //A learner not synced within the last 90 days, or archived, is unavailable.

                        user.UserAvailable = (user.LastSynced) >= DateTime.UtcNow.AddDays(-90) && string.IsNullOrEmpty(user.ArchivedStatus);

                        // A user with no upcoming visit gets an empty string instead of visit
                        // text.
                        var nextVisit = _visitDataService.GetNextVisitForUserId(user);

                        if (nextVisit != null)
                        {
                            DateTime? vDate = nextVisit.DateFrom;
                            user.NextPlannedVisit = $"Next visit: {vDate:dd, MMM yyyy. hh:mmtt}";
                        }
                        else
                        {
                            user.NextPlannedVisit = "";
                        }

                        // Archived learners are only listed when showing archived learners is enabled
                        if (!user.Archived || _appStateHolder.ShowArchiveLearners && user.Archived)
                        {
                            // && binds tighter than ||, so a user is added when not archived, or
                            // when archived and ShowArchiveLearners is on.
                            Learners.Add(user);
                        }

                    }
                }
            }
        }

        public void OnAppearing()
        {
            SetUpLearnersSelected();
            SetUpUI();
            // These subscriptions are paired with the unsubscribes in OnDisappearing, so filter
            // and sync messages rebuild the list only while the page is showing. The same message
            // name comes from two sender types, and each needs its own subscription.
            MessagingCenter.Subscribe<AssessorLearnersFilterViewModel>(this, "UpdateLearnersListMessage", (sender) =>
            {
                SetUpUI();
            });
            MessagingCenter.Subscribe<AssessorLearnersSyncViewModel>(this, "UpdateLearnersListMessage", (sender) =>
            {
                SetUpUI();
            });
        }
        public void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<AssessorLearnersFilterViewModel>(this, "UpdateLearnersListMessage");
            MessagingCenter.Unsubscribe<AssessorLearnersSyncViewModel>(this, "UpdateLearnersListMessage");
        }
    }

}
