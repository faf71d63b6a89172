using System;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    /// <summary>
    /// LearningAim util service
    /// </summary>
    public class LearningAimUtilService : ILearningAimUtilService
    {
        private readonly ILearningAimApiService _learningAimApiService;
        private readonly ILearningAimDataService _learningAimDataService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IErrorUtilService _errorUtilService;
        
        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        /// <summary>
        /// Kept so the success callback can stamp aims that the server sent without a user. A second
        /// Sync before the reply overwrites it, so aims that carry their own UserID keep it.
        /// </summary>
        private int currentUserID;

        /// <summary>
        /// Constructor
        /// </summary>
        public LearningAimUtilService(ILearningAimApiService learningAimApiService, ILearningAimDataService learningAimDataService, IFirebaseAnalyticService firebaseAnalyticService, IErrorUtilService errorUtilService)
        {
            _learningAimApiService = learningAimApiService;
            _learningAimDataService = learningAimDataService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _errorUtilService = errorUtilService;
        }

        /// <summary>
        /// Firstly hooks into the callbacks, then performs the action
        /// </summary>
        public void Sync(int userID)
        {
            currentUserID = userID;
            _learningAimApiService.OnSyncSuccess += SyncLearningAimSuccessCallback;
            _learningAimApiService.OnSyncError += SyncLearningAimErrorCallback;
            _learningAimApiService.Sync(userID);
        }

        /// <summary>
        /// Success callback for sync learning aims
        /// </summary>
        void SyncLearningAimSuccessCallback(object sender, IList<LearningAim> learningAims)
        {
            if (learningAims != null)
            {
                foreach (var learningAim in learningAims)
                {
                    // An aim without a UserID is stamped before storing so the saved aims belong to
                    // the requested user.
                    if (learningAim.UserID == 0)
                    {
                        learningAim.UserID = currentUserID;
                    }
                }
                _learningAimDataService.InsertUpdateLearningAim(learningAims);
            }
            OnUtilSyncSuccess?.Invoke(this, null);
            _learningAimApiService.OnSyncSuccess -= SyncLearningAimSuccessCallback;
            _learningAimApiService.OnSyncError -= SyncLearningAimErrorCallback;
        }

        /// <summary>
        /// Error callback for sync learning aims
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SyncLearningAimErrorCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncLearningAimDownFailed");
            // Listeners get null rather than the error; the details only go to the error service.
            OnUtilSyncError?.Invoke(this, null);
            _learningAimApiService.OnSyncSuccess -= SyncLearningAimSuccessCallback;
            _learningAimApiService.OnSyncError -= SyncLearningAimErrorCallback;
        }
    }
}
