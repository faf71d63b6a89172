/*
 * Synchronises users from the API into local storage and manages offline login, first-sync flags
 * and which user the app state treats as selected. SyncUsers runs a chain. Learners are downloaded
 * into the static Users queue, and offline learners that are no longer returned are marked as
 * deprecated relations. Employers are then downloaded and stored, and each queued learner's
 * details are fetched one at a time. Each stage detaches its own API handlers before the next
 * stage attaches its own, and the chain ends by raising OnUtilSyncSuccess or OnUtilSyncError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meldaro.Api.Responses;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using ErrorEventArgs = Meldaro.Api.Responses.ErrorEventArgs;
using Task = System.Threading.Tasks.Task;

namespace Meldaro.Services.Util
{
    public class UserUtilService : IUserUtilService
    {
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUserApiService _userApiService;
        private readonly IUserDataService _userDataService;
        private readonly IUtilService _utilService;
        private readonly ILoginDataService _loginDataService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IErrorUtilService _errorUtilService;

        /// <summary>
        /// Queue of learners awaiting a detail fetch. It is static, so every instance shares it.
        /// SyncUsers replaces it and the detail loop drains it from the front; employers are stored
        /// directly and never enter it.
        /// </summary>
        private static List<User> Users;


        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public UserUtilService(IUserApiService userApiService, 
            IUserDataService userDataService, 
            IUtilService utilService,
            IAppStateHolder appStateHolder, 
            ILoginDataService loginDataService,
            IFirebaseAnalyticService firebaseAnalyticService,
            IErrorUtilService errorUtilService)
        {
            _appStateHolder = appStateHolder;
            _userApiService = userApiService;
            _userDataService = userDataService;
            _utilService = utilService;
            _loginDataService = loginDataService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _errorUtilService = errorUtilService;
        }

        public void SyncUsers()
        {
            // A fresh list drops anything left from an earlier run, including users still queued
            // when a detail fetch failed.
            Users = new List<User>();
            SyncLearners();
        }

        /* START SYNC LEARNERS */
        private void SyncLearners()
        {
            _userApiService.OnSyncLearnersSuccess += SyncLearnersSuccessCallback;
            _userApiService.OnSyncLearnersError += SyncLearnersErrorCallback;
            _userApiService.SyncLearners();
        }

        /// <summary>
        /// A failed learner download is logged but does not stop the chain. The archive check and
        /// employer sync still run, with the queue left empty.
        /// </summary>
        private void SyncLearnersErrorCallback(object sender, ErrorEventArgs e)
        {
            _utilService.OutputObjectToConsole(e);
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncLearnersDownFailed");
            CheckForArchivedLearners();
        }

        private void SyncLearnersSuccessCallback(object sender, List<User> learners)
        {
            if (learners != null)
            {
                _utilService.OutputObjectToConsole(learners);
                Users.AddRange(learners);
            }
            CheckForArchivedLearners();
        }
        /* END SYNC LEARNERS */

        private void CheckForArchivedLearners()
        {
            // Learner handlers are removed here rather than in each callback, since both callbacks
            // end by calling this method.
            _userApiService.OnSyncLearnersSuccess -= SyncLearnersSuccessCallback;
            _userApiService.OnSyncLearnersError -= SyncLearnersErrorCallback;

            if (_appStateHolder.LoggedInUser != null)
            {
                // Local related learners are compared only for assessors and trainee assessors.
                // For other roles, or when no user is logged in, the check is skipped.
                if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor ||
                    _appStateHolder.LoggedInUser.Role == RoleType.TraineeAssessor)
                {
                    var offlineLearners = _userDataService.GetLearnersByRelated(_appStateHolder.LoggedInUser.ID);
                    foreach (var learner in offlineLearners)
                    {
                        // A locally related learner whose ID is missing from the downloaded list
                        // has its relation to the logged-in user rewritten with Deprecated set.
                        // For example, if learners 3 and 8 are stored locally but the server
                        // returns only 3, learner 8's relation is deprecated.
                        if (!Users.Any(l => l.ID == learner.ID))
                        {
                            var dbLearner = _userDataService.GetUserById(learner.ID);

                            _userDataService.InsertUpdateRelatedUser(new UserParent()
                            {
                                ChildMobileID = dbLearner.MobileID,
                                ParentMobileID = _appStateHolder.LoggedInUser.MobileID,
                                Deprecated = true
                            });
                            learner.ArchivedStatus = "Learner Archived";
                            learner.Archived = true;
                        }
                    }
                }
            }

            SyncEmployers();
        }

        /* START SYNC EMPLOYERS */
        private void SyncEmployers()
        {
            _userApiService.OnSyncEmployersSuccess += SyncEmployersSuccessCallback;
            _userApiService.OnSyncEmployersError += SyncEmployersErrorCallback;
            _userApiService.SyncEmployers();
        }

        /// <summary>
        /// If the employer download fails, the detail loop still runs when learners are queued.
        /// With an empty queue, the run ends through SyncUserDetailsErrorCallback, which raises
        /// OnUtilSyncError; its removal of detail handlers that were never attached has no effect.
        /// </summary>
        private void SyncEmployersErrorCallback(object sender, ErrorEventArgs e)
        {
            _userApiService.OnSyncEmployersSuccess -= SyncEmployersSuccessCallback;
            _userApiService.OnSyncEmployersError -= SyncEmployersErrorCallback;

            _utilService.OutputObjectToConsole(e);
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncEmployersDownFailed");
            
            if (Users.Count > 0)
            {
                SyncEachUserDetails();
            }
            else
            {
                SyncUserDetailsErrorCallback(sender, e);
            }
        }

        private void SyncEmployersSuccessCallback(object sender, List<User> employers)
        {
            _userApiService.OnSyncEmployersSuccess -= SyncEmployersSuccessCallback;
            _userApiService.OnSyncEmployersError -= SyncEmployersErrorCallback;

            if (employers != null)
            {
                _utilService.OutputObjectToConsole(employers);

                // Before storing, each employer is stamped with the current organisation, the
                // Employer role and a UTC sync time, and HasHadFirstSync is cleared.
                foreach (var employer in employers)
                {
                    employer.OrganisationID = _appStateHolder.OrganisationID;
                    employer.Role = RoleType.Employer;
                    employer.LastSynced = DateTime.UtcNow;
                    employer.HasHadFirstSync = false;
                    _userDataService.InsertUpdateUser(employer);
                }
            }
            // Detail sync runs even when employers is null, since the queued learners do not
            // depend on it.
            SyncEachUserDetails();
        }

        /* END SYNC EMPLOYERS */

        /* START SYNC EACH USER FOR DETAILS */
        private void SyncEachUserDetails()
        {
            // The detail handlers stay attached across the whole loop, so every detail response
            // reaches the queue callbacks until they are detached at the end.
            _userApiService.OnSyncUserDetailsSuccess += SyncUserDetailsSuccessCallback;
            _userApiService.OnSyncUserDetailsError += SyncUserDetailsErrorCallback;
            SyncEachUserDetailsLoop();
        }

        /// <summary>
        /// Takes one user from the front of the queue and removes it before starting the request.
        /// The next request starts only from the success callback.
        /// </summary>
        private void SyncEachUserDetailsLoop()
        {
            // An empty queue, for example when zero learners were downloaded, ends the run at once
            // with success.
            if (Users.Count > 0)
            {
                var user = Users[0];
                Users.RemoveAt(0);
                _userApiService.SyncUserDetails(user.ID);
            }
            else
            {
                OnUtilSyncSuccess?.Invoke(this, null);
                _userApiService.OnSyncUserDetailsSuccess -= SyncUserDetailsSuccessCallback;
                _userApiService.OnSyncUserDetailsError -= SyncUserDetailsErrorCallback;
            }
        }

        /// <summary>
        /// A single failed detail fetch ends the whole loop. The error event is raised with null
        /// args, the handlers are detached, and any users still queued are not fetched.
        /// </summary>
        private void SyncUserDetailsErrorCallback(object sender, ErrorEventArgs e)
        {
            _utilService.OutputObjectToConsole(e);
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncUserDetailsDownFailed");

            OnUtilSyncError?.Invoke(this, null);
            _userApiService.OnSyncUserDetailsSuccess -= SyncUserDetailsSuccessCallback;
            _userApiService.OnSyncUserDetailsError -= SyncUserDetailsErrorCallback;
        }

        /// <summary>
        /// The queue is continued only after the user's update, including its awaited work, has
        /// finished.
        /// </summary>
        private async void SyncUserDetailsSuccessCallback(object sender, User user)
        {
            /* UpdateUser - with Profile Image */
            await UpdateUser(user);

            // After UpdateUser completes, the queue is checked again: with users left the next
            // fetch starts, otherwise success is raised. Three queued learners therefore give
            // three requests in sequence and one success event.
            if (Users.Count > 0)
            {
                SyncEachUserDetailsLoop();
            }
            else
            {
                OnUtilSyncSuccess?.Invoke(this, null);
                _userApiService.OnSyncUserDetailsSuccess -= SyncUserDetailsSuccessCallback;
                _userApiService.OnSyncUserDetailsError -= SyncUserDetailsErrorCallback;
            }
        }
        /* END SYNC EACH USER FOR DETAILS */

        public void UpdateUsersLastSyncDate(int userID)
        {
            _userDataService.UpdateUsersSyncDate(userID);
        }

        public void RefreshUsers()
        {
            if (_appStateHolder != null)
            {
                if (_appStateHolder.LoggedInUser != null)
                {
                    // Each held user is replaced by the stored copy loaded by its ID, so changes
                    // written to the database become visible through the app state.
                    _appStateHolder.LoggedInUser = _userDataService.GetUserById(_appStateHolder.LoggedInUser.ID);
                }

                if (_appStateHolder.SelectedUser != null)
                {
                    _appStateHolder.SelectedUser = _userDataService.GetUserById(_appStateHolder.SelectedUser.ID);
                }

                if (_appStateHolder.SelectedLearner != null)
                {
                    _appStateHolder.SelectedLearner = _userDataService.GetUserById(_appStateHolder.SelectedLearner.ID);
                }
            }
        }

        public bool LoginOffline()
        {
            // An email username is checked against the offline keychain and, on a match, only sets
            // the MFA, keychain and offline flags. Any other username is checked as an offline
            // user, whose database is selected before the user row is read back.
            if (_utilService.IsEmail(_appStateHolder.Username))
            {
                var keychain = _loginDataService.CheckOfflineKeychain(_appStateHolder.Username, _appStateHolder.Password, _appStateHolder.SelectedServer);

                if (keychain != null)
                {
                    _appStateHolder.MFAEnabled = keychain.MFAEnabled;
                    _appStateHolder.KeychainID = keychain.KeychainID;
                    _appStateHolder.LoggedOnOffline = true;
                    return true;
                }
            }
            else
            {
                var loginUser = _loginDataService.CheckOfflineUser(_appStateHolder.Username, _appStateHolder.Password, _appStateHolder.SelectedServer);

                if (loginUser != null)
                {
                    int dbId = loginUser.UserID;

                    _appStateHolder.SetMainUserDatabase(dbId);
                    var user = _userDataService.GetUserById(dbId);

                    // A stored login alone is not enough: the user row must also exist with a
                    // positive ID before the app state is set and true is returned.
                    if (user != null && user.ID > 0)
                    {
                        _appStateHolder.MFAEnabled = false;
                        _appStateHolder.SetAppStateUser(user);
                        user.ProfileImageBytes = _utilService.LoadProfileDataFromStorage(user);
                        _appStateHolder.LoggedOnOffline = true;
                        return true;
                    }
                }
            }

            return false;
        }

        public bool LoginOfflineWithKeychainUser(KeychainUser keychainUser)
        {
            // The keychain user's database is selected before the lookup, and the same positive-ID
            // rule as in LoginOffline decides success.
            _appStateHolder.SetAppStateKeychainUser(keychainUser.UserID);
            _appStateHolder.SetMainUserDatabase(keychainUser.UserID);
            var user = _userDataService.GetUserById(keychainUser.UserID);
            if (user != null && user.ID > 0)
            {
                int id = user.ID;
                if (id > 0)
                {
                    _appStateHolder.SetMainUserDatabase(id);
                    _appStateHolder.SetAppStateUser(user);
                    user.ProfileImageBytes = _utilService.LoadProfileDataFromStorage(user);
                    _appStateHolder.LoggedOnOffline = true;
                    return true;
                }
            }
            return false;
        }

        public bool LoggedInUserRanFirstSync()
        {
            if (_appStateHolder != null && _appStateHolder.LoggedInUser != null)
            {
                var user = _userDataService.GetUserById(_appStateHolder.LoggedInUser.ID);
                if (user != null)
                {
                    // A null flag counts as false; the default is set on the loaded copy only and
                    // is not written back.
                    if (!user.HasHadFirstSync.HasValue)
                    {
                        user.HasHadFirstSync = false;
                    }
                    return user.HasHadFirstSync.Value;
                }
            }

            return false;
        }

        public void SetRanFirstSync()
        {
            if (_appStateHolder != null && _appStateHolder.LoggedInUser != null)
            {
                var user = _userDataService.GetUserById(_appStateHolder.LoggedInUser.ID);
                if (user != null)
                {
                    // LastSynced is stamped at the same time, so it records when the first sync
                    // finished.
                    user.HasHadFirstSync = true;
                    user.LastSynced = DateTime.UtcNow;
                    _userDataService.InsertUpdateUser(user);
                }
            }
        }

        public void SetAssessorDashboard()
        {
            _appStateHolder.FromAssessorDashboard = true;
            _appStateHolder.SelectedUser = _appStateHolder.LoggedInUser;
            _appStateHolder.SelectedLearnerFromPicker = null;
            RefreshUsers();
        }

        public void SetLearnerDashboard()
        {
            _appStateHolder.FromAssessorDashboard = false;
            // The selected learner and selected user both start as the logged-in user;
            // RefreshUsers then reloads each from the database by ID.
            _appStateHolder.SelectedLearner = _appStateHolder.LoggedInUser;
            _appStateHolder.SelectedUser = _appStateHolder.SelectedLearner;
            RefreshUsers();
        }

        public void SetAssessorsLearnerDashboard()
        {
            _appStateHolder.FromAssessorDashboard = false;
            _appStateHolder.SelectedUser = _appStateHolder.SelectedLearner;
            RefreshUsers();
        }

        /// <summary>
        /// Uses its own callbacks, separate from the queued loop, and raises the same success and
        /// error events when this one fetch finishes.
        /// </summary>
        public void SyncUserDetails(int userId)
        {
            _userApiService.OnSyncUserDetailsSuccess += SyncSingleUserDetailsSuccessCallback;
            _userApiService.OnSyncUserDetailsError += SyncSingleUserDetailsErrorCallback;
            _userApiService.SyncUserDetails(userId);
        }

        private void SyncSingleUserDetailsErrorCallback(object sender, ErrorEventArgs e)
        {
            _utilService.OutputObjectToConsole(e);
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncDownFailed");

            OnUtilSyncError?.Invoke(this, null);
            _userApiService.OnSyncUserDetailsSuccess -= SyncSingleUserDetailsSuccessCallback;
            _userApiService.OnSyncUserDetailsError -= SyncSingleUserDetailsErrorCallback;
        }

        private async void SyncSingleUserDetailsSuccessCallback(object sender, User user)
        {
            await UpdateUser(user);
            
            OnUtilSyncSuccess?.Invoke(this, null);
            _userApiService.OnSyncUserDetailsSuccess -= SyncSingleUserDetailsSuccessCallback;
            _userApiService.OnSyncUserDetailsError -= SyncSingleUserDetailsErrorCallback;
        }

        /// <summary>
        /// Returns a completed task at once for a null user, so a null detail response still lets
        /// the queue advance.
        /// </summary>
        private async Task UpdateUser(User user)
        {
            if (user != null)
            {
                var updateProfileTime = user.LastSynced.AddDays(7);

                // The image is fetched and saved when no file exists at ProfileImageFilename;
                // File.Exists returns false for a null name.
                if (!File.Exists(user.ProfileImageFilename) || user.ProfileImageFilename == null || user.LastSynced > updateProfileTime)
                {
                    user.ProfileImageBytes = await _userApiService.GetProfileImageAsync(user.ID);
                    _utilService.SaveProfileDataToStorage(user);
                }

                var dbUser = _userDataService.GetUserById(user.ID);

                // The locally stored first-sync flag and sync time are kept over whatever the
                // server sent, so a detail refresh does not reset them. Users not yet stored start
                // with false and EARLIEST_DATE converted to local time.
                if (dbUser != null)
                {
                    user.HasHadFirstSync = dbUser.HasHadFirstSync;
                    user.LastSynced = dbUser.LastSynced;
                }
                else
                {
                    user.HasHadFirstSync = false;
                    user.LastSynced = DateTime.Parse(Constants.StringConstants.EARLIEST_DATE).ToLocalTime();
                }

                _userDataService.InsertUpdateUser(user);

                // The row is read back after the write so the relation uses its stored MobileID.
                // The parent is the logged-in user, which must be non-null here.
                var offlineUser = _userDataService.GetUserById(user.ID);
                _userDataService.InsertUpdateRelatedUser(new UserParent()
                {
                    ChildMobileID = offlineUser.MobileID,
                    ParentMobileID = _appStateHolder.LoggedInUser.MobileID
                });
            }
        }
    }
}
