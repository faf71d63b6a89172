/*
 * Wraps the shared API service for user lookups. Two searches post a request body to the same
 * endpoint and differ only in role and link flags, one call fetches a single user by id, and one
 * returns raw image bytes. Search results go through one shared parser that raises whichever
 * success or error event the caller passes in, so learner and employer results never cross. Server
 * and session come from app state at the moment of each call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;

namespace Meldaro.Services.Api
{
    /// <summary>
    /// Searches the session user's learners and employers, and fetches one user's details or
    /// profile image.
    /// </summary>
    public class UserApiService : IUserApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;

        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;

        public event EventHandler<List<User>> OnSyncLearnersSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncLearnersError;
        public event EventHandler<List<User>> OnSyncEmployersSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncEmployersError;
        public event EventHandler<User> OnSyncUserDetailsSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncUserDetailsError;

        public UserApiService(IAppStateHolder appStateHolder, IApiService apiService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
        }

        /// <summary>
        /// Besides the learners the user assesses directly, the search takes in those where the
        /// user is additional, unit or learning aim assessor, as ticked in the settings.
        /// </summary>
        public void SyncLearners()
        {
            // The three include flags are read when the search is sent, so changing the settings
            // affects only later searches.
            var session = _appStateHolder.UserSessionStateHolder;
            var requestBody = new UserRequestBody
            {
                Role = (int)RoleType.Learner,
                WithLearningAimLink = session.IncludeStandard,
                WithUnitLink = session.IncludeUnit,
                WithAdditionalLink = session.IncludeAdditional
            };
            var request = EportfolioApiRequest.ForPost("User/Search", SessionID, Server);
            // These lambdas bind the learner events, so both parse errors and API errors report on
            // the learner pair.
            _apiService.Request(request, requestBody, response => OnUsersCallback(response, OnSyncLearnersSuccess, OnSyncLearnersError),
                e => OnSyncLearnersError?.Invoke(this, e));
        }

        public void SyncEmployers()
        {
            // Only the role is set; the link flags keep whatever defaults UserRequestBody gives
            // them.
            var requestBody = new UserRequestBody { Role = (int)RoleType.Employer };
            var request = EportfolioApiRequest.ForPost("User/Search", SessionID, Server);
            _apiService.Request(request, requestBody, response => OnUsersCallback(response, OnSyncEmployersSuccess, OnSyncEmployersError),
                e => OnSyncEmployersError?.Invoke(this, e));
        }

        /// <summary>
        /// An empty body (204) gives a null list.
        /// </summary>
        private void OnUsersCallback(JsonResponseObject response, EventHandler<List<User>> success, ErrorHandler<ErrorEventArgs> error)
        {
            try
            {
                // A JsonException, whether from parsing or from a success subscriber, is raised on
                // the error event passed in rather than thrown.
                var users = response.Deserialize<List<User>>();
                success?.Invoke(this, users);
            }
            catch (JsonException ex)
            {
                error?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Example: user 120 requests "User/120".
        /// </summary>
        public void SyncUserDetails(int userID)
        {
            // The id goes straight into the path, so any int, including 0 or a negative, is sent
            // as given.
            var request = EportfolioApiRequest.ForGet($"User/{userID}", SessionID, Server);
            _apiService.Request(request, OnSyncUserDetailsSuccessCallback, e => OnSyncUserDetailsError?.Invoke(this, e));
        }

        private void OnSyncUserDetailsSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // Deserializes a single object, not a list as the searches do.
                var user = response.Deserialize<User>();
                OnSyncUserDetailsSuccess?.Invoke(this, user);
            }
            catch (JsonException ex)
            {
                OnSyncUserDetailsError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Returns the body whatever the status, as the login service does.
        /// </summary>
        public async Task<byte[]> GetProfileImageAsync(int userID)
        {
            var request = EportfolioApiRequest.ForGet($"Mugshot/{userID}", SessionID, Server);
            // No error event is raised here, so any exception RequestBytesAsync throws reaches the
            // caller.
            var responseBytes = await _apiService.RequestBytesAsync(request);

            return responseBytes.Body;
        }
    }
}
