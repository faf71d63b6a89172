/*
 * Downloads custom forms with a GET to the customform path and raises OnSyncSuccess or OnSyncError
 * with the result. A 204 reply is reported as success with null. A normal reply is deserialized
 * and each form is copied into a new CustomForm before the list is handed to subscribers. API
 * errors are written to the console and then forwarded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Api
{
    public class CustomFormApiService : ICustomFormApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;

        public event EventHandler<List<CustomForm>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        public CustomFormApiService(IAppStateHolder appStateHolder, IApiService apiService, IUtilService utilService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _utilService = utilService;
        }
        
        public void Sync()
        {
            EportfolioApiRequest request = EportfolioApiRequest.ForGet("customform", SessionID, Server);
            _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    // Deserialize runs only for non-204 replies. A JsonException from it skips the
                    // success event entirely, and only the error event from the catch is raised.
                    List<CustomForm> list = response.Deserialize<List<CustomForm>>();
                    List<CustomForm> forms = new List<CustomForm>();
                    // A null list from Deserialize is treated as an empty list, so no forms are
                    // added.
                    foreach(var form in list ?? new List<CustomForm>()) {
                        if (list != null)
                        {
                            // Each form is rebuilt with only these seven properties, so
                            // subscribers receive newly created objects rather than the
                            // deserialized ones.
                            CustomForm c = new CustomForm
                            {
                                ID = form.ID,
                                Controls = form.Controls,
                                IsPublished = form.IsPublished,
                                PublishOptionID = form.PublishOptionID,
                                Title = form.Title,
                                IsAvailableToAllReviewTypes = form.IsAvailableToAllReviewTypes,
                                AllowedReviewTypeIDs = form.AllowedReviewTypeIDs
                            };
                            forms.Add(c);
                        }
                    }

                    OnSyncSuccess?.Invoke(this, forms);
                }
                else
                {
                    // A 204 reply reports success with null, which subscribers must tell apart
                    // from a successful empty list.
                    OnSyncSuccess?.Invoke(this, null);   
                }
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                OnSyncError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            // Errors from the API layer are logged to the console before being forwarded unchanged
            // to OnSyncError.
            _utilService.OutputObjectToConsole(obj);
            OnSyncError?.Invoke(this, obj);
        }
        private string SessionID
        {
            get
            {
                return this._appStateHolder.SessionID;
            }
        }
        private Meldaro.Configuration.Enums.ServerType Server
        {
            get
            {
                return this._appStateHolder.SelectedServer;
            }
        }
    }
}
