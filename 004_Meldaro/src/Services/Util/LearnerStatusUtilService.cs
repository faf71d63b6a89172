/*
 * Wraps the learner status API's event-based calls for single sync, update, clear and bulk update.
 * Each public method attaches its own callbacks to the API events and then starts the call. The
 * callback handles the reply, raises the matching event on this service and detaches both
 * callbacks, so every call is handled once. A downloaded status list is stored for the current
 * organisation. Bulk updates send one user at a time from a copied list, sending the next user
 * from the success callback until the list is empty. ClearLearnerStatus listens on the same
 * OnUpdateLearnerStatus events of the API as the update methods.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    /// <summary>
    /// LearnerStatus util service
    /// </summary>
    public class LearnerStatusUtilService : ILearnerStatusUtilService
    {
        private readonly ILearnerStatusApiService _learnerStatusApiService;
        private readonly ILearnerStatusDataService _learnerStatusDataService;
        private readonly IUtilService _utilService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IErrorUtilService _errorUtilService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUserDataService _userDataService;

        /// <summary>
        /// Working queue for UpdateAllLearnerStatus; the first entry is the user whose update is in
        /// flight and is removed only after its success.
        /// </summary>
        private List<User> Users;

        public event EventHandler<List<LearnerStatus>> OnSyncLearnerStatusesSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncLearnerStatusesError;
        
        public event EventHandler<EventArgs> OnUpdateLearnerStatusSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUpdateLearnerStatusError;
        public event EventHandler<EventArgs> OnClearLearnerStatusSuccess;
        public event ErrorHandler<ErrorEventArgs> OnClearLearnerStatusError;
        
        public event EventHandler<List<LearnerStatus>> OnSyncAllLearnerStatusesSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncAllLearnerStatusesError;

        /// <summary>
        /// Constructor
        /// </summary>
        public LearnerStatusUtilService(ILearnerStatusApiService learnerStatusApiService, ILearnerStatusDataService learnerStatusDataService, IUtilService utilService, IFirebaseAnalyticService firebaseAnalyticService, IErrorUtilService errorUtilService, IAppStateHolder appStateHolder, IUserDataService userDataService)
        {
            _learnerStatusApiService = learnerStatusApiService;
            _learnerStatusDataService = learnerStatusDataService;
            _utilService = utilService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _errorUtilService = errorUtilService;
            _appStateHolder = appStateHolder;
            _userDataService = userDataService;
        }

        /// <summary>
        /// Firstly hooks into the callbacks, then performs the action
        /// </summary>
        public void SyncLearnerStatuses()
        {
            // Callbacks are attached before the call starts so a reply raised during the call
            // still reaches them.
            _learnerStatusApiService.OnSyncLearnerStatusesSuccess += SyncLearnerStatusesSuccessCallback;
            _learnerStatusApiService.OnSyncLearnerStatusesError += SyncLearnerStatusesErrorCallback;
            _learnerStatusApiService.SyncLearnerStatuses();
        }

        /// <summary>
        /// Success callback for sync learner statuses - stores in db
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="learnerStatuses"></param>
        private void SyncLearnerStatusesSuccessCallback(object sender, List<LearnerStatus> learnerStatuses)
        {
            // A null list is not stored, but the success event is still raised, carrying null.
            _utilService.OutputObjectToConsole(learnerStatuses);
            if (learnerStatuses != null)
            {
                // Statuses are stored under the organisation held in app state when the reply
                // arrives.
                _learnerStatusDataService.InsertUpdateLearnerStatus(_appStateHolder.OrganisationID, learnerStatuses);
            }
            OnSyncLearnerStatusesSuccess?.Invoke(this, learnerStatuses);
            // Both callbacks are detached, so the next Sync attaches fresh ones; otherwise each
            // repeat call would add another copy and a reply would be handled several times.
            _learnerStatusApiService.OnSyncLearnerStatusesSuccess -= SyncLearnerStatusesSuccessCallback;
            _learnerStatusApiService.OnSyncLearnerStatusesError -= SyncLearnerStatusesErrorCallback;
        }

        /// <summary>
        /// Error callback for sync learner statuses
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SyncLearnerStatusesErrorCallback(object sender, ErrorEventArgs e)
        {
            // The error util service receives the sender, the error and a message key before
            // listeners hear of the failure.
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncLearnerStatusDownFailed");
            OnSyncLearnerStatusesError?.Invoke(this, e);
            _learnerStatusApiService.OnSyncLearnerStatusesSuccess -= SyncLearnerStatusesSuccessCallback;
            _learnerStatusApiService.OnSyncLearnerStatusesError -= SyncLearnerStatusesErrorCallback;
        }

        public void UpdateLearnerStatus(int userId, int status)
        {
            Console.WriteLine($"UpdateLearnerStatus: userId: {userId}, status: {status}");
            // The user and requested status are recorded as a feedback message before the API
            // call.
            _errorUtilService.AddFeedbackErrorMessage("Update Learner Status", $"User: {userId}, Learner Status Set to: {status}");
            _learnerStatusApiService.OnUpdateLearnerStatusSuccess += UpdateLearnerStatusSuccessCallback;
            _learnerStatusApiService.OnUpdateLearnerStatusError += UpdateLearnerStatusErrorCallback;
            // A status of 0 is sent as a clear but still reported through the update callbacks,
            // e.g. UpdateLearnerStatus(40, 0) calls the API's ClearLearnerStatus(40) and then
            // raises OnUpdateLearnerStatusSuccess.
            if (status == 0)
                _learnerStatusApiService.ClearLearnerStatus(userId);
            else
                _learnerStatusApiService.UpdateLearnerStatus(userId, status);
        }

        /// <summary>
        /// Success callback for update learner status
        /// </summary>
        void UpdateLearnerStatusSuccessCallback(object sender, EventArgs eventArgs)
        {
            // Listeners receive null event arguments on success.
            OnUpdateLearnerStatusSuccess?.Invoke(this, null);
            _learnerStatusApiService.OnUpdateLearnerStatusSuccess -= UpdateLearnerStatusSuccessCallback;
            _learnerStatusApiService.OnUpdateLearnerStatusError -= UpdateLearnerStatusErrorCallback;
        }

        /// <summary>
        /// Error callback for update learner status
        /// </summary>
        void UpdateLearnerStatusErrorCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncUpdateLearnerStatusUpFailed");
            OnUpdateLearnerStatusError?.Invoke(this, e);
            _learnerStatusApiService.OnUpdateLearnerStatusSuccess -= UpdateLearnerStatusSuccessCallback;
            _learnerStatusApiService.OnUpdateLearnerStatusError -= UpdateLearnerStatusErrorCallback;
        }

        /// <summary>
        /// Firstly hooks into the callbacks, then performs the action
        /// </summary>
        public void ClearLearnerStatus(int userId)
        {
            // Clear results arrive on the API's update events, so these callbacks are attached
            // there.
            _learnerStatusApiService.OnUpdateLearnerStatusSuccess += ClearLearnerStatusSuccessCallback;
            _learnerStatusApiService.OnUpdateLearnerStatusError += ClearLearnerStatusErrorCallback;
            _learnerStatusApiService.ClearLearnerStatus(userId);
        }

        /// <summary>
        /// Success callback for clear learner status
        /// </summary>
        void ClearLearnerStatusSuccessCallback(object sender, EventArgs eventArgs)
        {
            OnClearLearnerStatusSuccess?.Invoke(this, null);
            _learnerStatusApiService.OnUpdateLearnerStatusSuccess -= ClearLearnerStatusSuccessCallback;
            _learnerStatusApiService.OnUpdateLearnerStatusError -= ClearLearnerStatusErrorCallback;
        }

        /// <summary>
        /// Error callback for clear learner status
        /// </summary>
        void ClearLearnerStatusErrorCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncClearLearnerStatusUpFailed");
            OnClearLearnerStatusError?.Invoke(this, e);
            _learnerStatusApiService.OnUpdateLearnerStatusSuccess -= ClearLearnerStatusSuccessCallback;
            _learnerStatusApiService.OnUpdateLearnerStatusError -= ClearLearnerStatusErrorCallback;
        }

        public void UpdateAllLearnerStatus(List<User> users)
        {
            // The list is copied so removing sent users does not change the caller's list.
            Users = new List<User>(users);
            UpdateAllLearnerStatusLoop();
        }

        void UpdateAllLearnerStatusLoop()
        {
            // An empty queue raises success at once with null and makes no API call.
            if (Users.Count > 0)
            {
                int userId = Users[0].ID;
                // Each user must have LearnerStatusID set, since Value on a null one throws; a
                // status of 0 is sent as an update here, not as a clear.
                int status = Users[0].LearnerStatusID.Value;
                // Callbacks are attached again for every user because each success callback
                // detaches them.
                _learnerStatusApiService.OnUpdateLearnerStatusSuccess += UpdateAllLearnerStatusSuccessCallback;
                _learnerStatusApiService.OnUpdateLearnerStatusError += UpdateAllLearnerStatusErrorCallback;
                _learnerStatusApiService.UpdateLearnerStatus(userId, status);
            }
            else
            {
                OnSyncAllLearnerStatusesSuccess?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Success callback for update all learner statuses
        /// </summary>
        void UpdateAllLearnerStatusSuccessCallback(object sender, EventArgs eventArgs)
        {
            // The sent user is removed and the loop runs again; success is raised once the list is empty.
            _learnerStatusApiService.OnUpdateLearnerStatusSuccess -= UpdateAllLearnerStatusSuccessCallback;
            _learnerStatusApiService.OnUpdateLearnerStatusError -= UpdateAllLearnerStatusErrorCallback;
            // With three users, three API calls are made one after another, and success is raised
            // after the third removal.
            Users.RemoveAt(0);
            UpdateAllLearnerStatusLoop();
        }

        /// <summary>
        /// Error callback for update all learner statuses
        /// </summary>
        void UpdateAllLearnerStatusErrorCallback(object sender, ErrorEventArgs e)
        {
            // An error stops the loop: the failing user stays first in Users and the rest are not
            // sent; a later UpdateAllLearnerStatus replaces the list.
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncUpdateLearnerStatusFailed");
            OnSyncAllLearnerStatusesError?.Invoke(this, e);
            _learnerStatusApiService.OnUpdateLearnerStatusSuccess -= UpdateAllLearnerStatusSuccessCallback;
            _learnerStatusApiService.OnUpdateLearnerStatusError -= UpdateAllLearnerStatusErrorCallback;
        }
    }
}
