/*
 * Syncs assessment templates from the API into local storage. Sync subscribes to the API service's
 * success and error events and starts the API sync. On success the returned templates are stored
 * before OnUtilSyncSuccess is raised; on error a message is recorded and OnUtilSyncError is
 * raised. Either callback then detaches both handlers, so each subscription covers one sync
 * result.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    public class AssessmentTemplateUtilService : IAssessmentTemplateUtilService
    {
        private readonly IAssessmentTemplateDataService _assessmentTemplateDataService;
        private readonly IAssessmentTemplateApiService _assessmentTemplateApiService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IErrorUtilService _errorUtilService;

        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public AssessmentTemplateUtilService(
            IAssessmentTemplateDataService assessmentTemplateDataService,
            IAssessmentTemplateApiService assessmentTemplateApiService,
            IFirebaseAnalyticService firebaseAnalyticService,
            IErrorUtilService errorUtilService
        )
        {
            _assessmentTemplateApiService = assessmentTemplateApiService;
            _assessmentTemplateDataService = assessmentTemplateDataService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _errorUtilService = errorUtilService;
        }

        public void Sync()
        {
            // Handlers are attached before the API Sync call so that a result raised during that
            // call still reaches them.
            _assessmentTemplateApiService.OnSyncSuccess += SyncAssessmentTemplateSuccessCallback;
            _assessmentTemplateApiService.OnSyncError += SyncAssessmentTemplateErrorCallback;
            _assessmentTemplateApiService.Sync();
        }

        private void SyncAssessmentTemplateSuccessCallback(object sender, List<AssessmentTemplate> assessmentTemplates)
        {
            // Storing happens before the event so that listeners reading local data see the new
            // templates.
            _assessmentTemplateDataService.InsertUpdateAssessmentTemplates(assessmentTemplates);
            // Listeners get null rather than EventArgs.Empty, so they must not read the args.
            this.OnUtilSyncSuccess?.Invoke(this, null);
            _assessmentTemplateApiService.OnSyncSuccess -= SyncAssessmentTemplateSuccessCallback;
            _assessmentTemplateApiService.OnSyncError -= SyncAssessmentTemplateErrorCallback;
        }

        private void SyncAssessmentTemplateErrorCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncAssessmentTemplateDownFailed");
            // The API's own error args are forwarded unchanged to listeners.
            this.OnUtilSyncError?.Invoke(this, e);
            _assessmentTemplateApiService.OnSyncSuccess -= SyncAssessmentTemplateSuccessCallback;
            _assessmentTemplateApiService.OnSyncError -= SyncAssessmentTemplateErrorCallback;
        }
    }
}
