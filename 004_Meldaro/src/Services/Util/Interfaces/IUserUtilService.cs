using System;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    public interface IUserUtilService
    {
        event EventHandler<EventArgs> OnUtilSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        void SyncUsers();
        /// <summary>
        /// Records the last sync time for the given user ID.
        /// </summary>
        void UpdateUsersLastSyncDate(int userID);
        void RefreshUsers();
        bool LoginOffline();
        /// <summary>
        /// Signs in from a stored keychain entry without the server; returns false when the offline
        /// login does not succeed.
        /// </summary>
        bool LoginOfflineWithKeychainUser(KeychainUser keychainUser);
        /// <summary>
        /// Reports whether the logged-in user has completed an initial sync; SetRanFirstSync
        /// records that it has.
        /// </summary>
        bool LoggedInUserRanFirstSync();
        void SetRanFirstSync();

        /// <summary>
        /// Use this method when a user logs in to toggle the proper dashboard data views to load
        /// </summary>
        void SetAssessorDashboard();

        /// <summary>
        /// Use this method when a user logs in to toggle the proper dashboard data views to load
        /// </summary>
        void SetLearnerDashboard();

        /// <summary>
        /// Use this method when a user logs in to toggle the proper dashboard data views to load
        /// </summary>
        void SetAssessorsLearnerDashboard();

        void SyncUserDetails(int userId);
    }
}
