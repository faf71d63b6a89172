/*
 * Declares assessment sync with the server: pulling a user's assessments and their feedback down
 * to a range limit, and pushing one assessment up. Every method returns void, so outcomes reach
 * callers only through the paired success and error events, with a JsonResponseObject for the
 * upload and a FeedbackLink for feedback.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IAssessmentApiService
    {
        event EventHandler<JsonResponseObject> OnSyncAssessmentUpSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncAssessmentUpError;

        event EventHandler<List<Assessment>> OnSyncAssessmentSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncAssessmentError;

        event EventHandler<FeedbackLink> OnSyncFeedbackSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncFeedbackError;

        void SyncAssessmentDown(int userId, int toRange);
        void SyncAssessmentFeedbackDown(string url, int userId, int rangeEnd);
        void SyncAssessmentUp(Assessment assessment);
    }
}
