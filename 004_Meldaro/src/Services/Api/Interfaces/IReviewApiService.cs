/*
 * Declares review sync: pulling a user's reviews and review feedback between a from and a to
 * range, pushing one review up, and pulling review types with an archived flag. Each void call has
 * its own success and error events, with a JsonResponseObject for the upload, a FeedbackLink for
 * feedback and lists for reviews and types.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IReviewApiService
    {
        event EventHandler<JsonResponseObject> OnSyncReviewUpSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncReviewUpError;

        event EventHandler<List<Review>> OnSyncReviewSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncReviewError;

        event EventHandler<FeedbackLink> OnSyncReviewFeedbackSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncReviewFeedbackError;

        event EventHandler<List<ReviewType>> OnSyncReviewTypeSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncReviewTypeError;

        void SyncReviewDown(int userId, int fromRange, int toRange);
        void SyncReviewFeedbackDown(string url, int userId, int fromRange, int toRange);

        void SyncReviewUp(Review review);
        void SyncReviewTypesDown(bool archived);
    }
}
