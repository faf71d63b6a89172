/*
 * Declares syncing learners, employers and one user's details, each reported through its own
 * success and error events, plus an awaited profile image fetch that returns raw bytes. The
 * learner and employer success events both carry User lists, so the event a handler is attached to
 * is what tells them apart.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IUserApiService
    {
        event EventHandler<List<User>> OnSyncLearnersSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncLearnersError;

        event EventHandler<List<User>> OnSyncEmployersSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncEmployersError;

        event EventHandler<User> OnSyncUserDetailsSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncUserDetailsError;

        void SyncLearners();
        void SyncEmployers();
        void SyncUserDetails(int userID);
        Task<byte[]> GetProfileImageAsync(int userID);
    }
}
