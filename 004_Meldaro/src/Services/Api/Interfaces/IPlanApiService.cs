/*
 * Declares plan sync in both directions: pulling a user's plans and plan feedback down, and
 * pushing one plan up. Unlike the assessment and review contracts, the down calls take no range.
 * Each void call reports through its own success and error events.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IPlanApiService
    {
        event EventHandler<JsonResponseObject> OnSyncPlanUpSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncPlanUpError;

        event EventHandler<List<Plan>> OnSyncPlanSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncPlanError;

        event EventHandler<FeedbackLink> OnSyncPlanFeedbackSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncPlanFeedbackError;

        void SyncPlanDown(int userId);
        void SyncPlanFeedbackDown(string url, int userId);

        void SyncPlanUp(Plan plan);
    }
}
