/*
 * Pulls written question forms from the API into the local database and maintains the plan task
 * criteria that come from a form. Sync subscribes to the API service's success and error events
 * and then starts the download. Whichever callback fires stores the forms or records the error,
 * raises this service's own success or error event, and detaches both handlers. The criteria
 * methods work on a plan task's MobileID. They clear the task's criteria and, for written-question
 * methods, rebuild them from the form's criteria.
 */
using System;
using System.Collections.Generic;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util
{
    public class WrittenQuestionFormUtilService : IWrittenQuestionFormUtilService
    {
        private readonly IAppStateHolder _appStateHolder;
        private readonly IErrorUtilService _errorUtilService;
        private readonly IWrittenQuestionFormDataService _writtenQuestionFormDataService;
        private readonly IWrittenQuestionFormApiService _writtenQuestionFormApiService;
        private readonly IRuleDataService _ruleDataService;
        private readonly IPlanTaskDataService _planTaskDataService;
        private readonly IMethodDataService _methodDataService;

        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public WrittenQuestionFormUtilService(
            IAppStateHolder appStateHolder, 
            IErrorUtilService errorUtilService, 
            IWrittenQuestionFormApiService writtenQuestionFormApiService,
            IWrittenQuestionFormDataService writtenQuestionFormDataService,
            IRuleDataService ruleDataService,
            IPlanTaskDataService planTaskDataService,
            IMethodDataService methodDataService)
        {
            _appStateHolder = appStateHolder;
            _errorUtilService = errorUtilService;
            _writtenQuestionFormApiService = writtenQuestionFormApiService;
            _writtenQuestionFormDataService = writtenQuestionFormDataService;
            _ruleDataService = ruleDataService;
            _planTaskDataService = planTaskDataService;
            _methodDataService = methodDataService;
        }

        public void Sync()
        {
            // Handlers are attached before the API sync starts, so a result raised right away is
            // not missed.
            _writtenQuestionFormApiService.OnSyncWrittenQuestionFormSuccess += SyncDownSuccessFuncCallback;
            _writtenQuestionFormApiService.OnSyncWrittenQuestionFormError += SyncDownErrorFuncCallback;
            _writtenQuestionFormApiService.Sync();
        }

        private void SyncDownSuccessFuncCallback(object sender, List<WrittenQuestionForm> writtenQuestionForms)
        {
            //update local DB
            if (writtenQuestionForms != null)
            {
                foreach (var writtenQuestionForm in writtenQuestionForms)
                {
                    // Every downloaded form is stamped with the current app state organisation
                    // before it is saved, replacing any OrganisationID it arrived with.
                    writtenQuestionForm.OrganisationID = _appStateHolder.OrganisationID;
                    _writtenQuestionFormDataService.InsertUpdateWrittenQuestionForm(writtenQuestionForm);
                }
            }
            // Success is raised even when the form list is null, and it is raised with null event
            // args.
            OnUtilSyncSuccess?.Invoke(this,null);

            //unsubscribe event callbacks
            _writtenQuestionFormApiService.OnSyncWrittenQuestionFormSuccess -= SyncDownSuccessFuncCallback;
            _writtenQuestionFormApiService.OnSyncWrittenQuestionFormError -= SyncDownErrorFuncCallback;
        }

        private void SyncDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            // The error is recorded with a message key rather than thrown.
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncWrittenQuestionsDownFailed");
            // Subscribers get null event args, so the error details reach only the error service.
            // Both handlers are then removed on either outcome, so the next Sync attaches them
            // afresh.
            OnUtilSyncError?.Invoke(this,null);

            //unsubscribe event callbacks
            _writtenQuestionFormApiService.OnSyncWrittenQuestionFormSuccess -= SyncDownSuccessFuncCallback;
            _writtenQuestionFormApiService.OnSyncWrittenQuestionFormError -= SyncDownErrorFuncCallback;
        }

        public void SetupWrittenQuestionCriteria(PlanTask planTask)
        {
            if (planTask != null)
            {
                var methodCategory = _methodDataService.GetPrimaryMethodByID(planTask.MethodID);
                // Criteria are rebuilt only when the task's primary method is in the
                // WrittenQuestions category; for other methods the existing criteria stay as they
                // are.
                if (methodCategory != null && methodCategory.MethodCategory == Meldaro.Enums.MethodCategory.WrittenQuestions)
                {
                    int planTaskId = planTask.MobileID;
                    // Existing criteria are cleared first, so repeated calls replace the criteria
                    // rather than duplicate them.
                    _planTaskDataService.DeleteAllPlanTaskCriterias(planTaskId);
                    // A task with no form has a null WrittenQuestionFormID, which is looked up as
                    // form 0.
                    int writtenQuestionFormId = planTask.WrittenQuestionFormID ?? 0;
                    var criteriaList = _writtenQuestionFormDataService.GetWrittenQuestionCriteriasByFormId(writtenQuestionFormId);
                    foreach (var criteria in criteriaList)
                    {
                        if (criteria != null)
                        {
                            // Each form criterion's ID is mapped through the learning aim rule
                            // lookup, and that rule row's own ID is what gets linked to the task.
                            var lookup = _ruleDataService.GetLearningAimRuleByRuleID(criteria.ID);
                            _planTaskDataService.InsertPlanTaskCriteria(planTaskId, lookup.ID);
                        }
                    }
                }
            }
        }

        public void DeleteWrittenQuestionCriteria(PlanTask planTask)
        {
            if (planTask != null)
            {
                int planTaskId = planTask.MobileID;
                // Clears criteria for any method category, unlike SetupWrittenQuestionCriteria.
                _planTaskDataService.DeleteAllPlanTaskCriterias(planTaskId);
            }
        }
    }
}
