/*
 * Syncs written question forms and reports through success and error events. It also sets up or
 * deletes the written question criteria for a given plan task.
 */
using System;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    public interface IWrittenQuestionFormUtilService
    {
        event EventHandler<EventArgs> OnUtilSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        void Sync();

        void SetupWrittenQuestionCriteria(PlanTask planTask);

        void DeleteWrittenQuestionCriteria(PlanTask planTask);
    }
}
