using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Meldaro.Api.Responses;
using Meldaro.Classes;
using Meldaro.Configuration.Utils;
using Meldaro.Constants;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Util.Interfaces;
using ErrorEventArgs = Meldaro.Api.Responses.ErrorEventArgs;
using File = System.IO.File;
using Task = System.Threading.Tasks.Task;

namespace Meldaro.Services.Api
{
    /// <summary>
    /// Sends a support ticket, with the zips the util service prepares as attachments, and the
    /// disaster recovery upload that may follow it. Both are multipart posts on their own client,
    /// so they can be cancelled and report their progress.
    /// </summary>
    public class SupportApiService : ISupportApiService
    {
        public event EventHandler<JsonResponseObject> OnSyncSupportSuccess;
        public event EventHandler<float> OnSyncSupportProgress;
        public event ErrorHandler<ErrorEventArgs> OnSyncSupportError;
        public event EventHandler<string> OnSyncSupportTextProgress;

        public event EventHandler<JsonResponseObject> OnSyncDisasterSuccess;
        public event EventHandler<float> OnSyncDisasterProgress;
        public event ErrorHandler<ErrorEventArgs> OnSyncDisasterError;
        public event EventHandler<string> OnSyncDisasterTextProgress;

        private readonly IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;

        /// <summary>
        /// The client of the upload in progress, which CancelSupportUpload cancels.
        /// </summary>
        private HttpClient Client;

        /// <summary>
        /// The ticket number the user gave with the last support request.
        /// </summary>
        private string _associatedTicket;

        public SupportApiService(IAppStateHolder appStateHolder, IUtilService utilService)
        {
            _appStateHolder = appStateHolder;
            _utilService = utilService;
        }

        /// <summary>
        /// On success the body, a JSON string or number, is the ticket the request was filed under;
        /// it is kept as TicketNumber for the recovery upload. With no body the given ticket is
        /// kept.
        /// </summary>
        public async Task SyncSupport(string ticketDescription, string ticketId, string contactDetails, bool attachDatabases, bool attachEvidence)
        {
            _associatedTicket = ticketId;
            var form = new MultipartFormDataContent("----------" + DateTime.UtcNow.Ticks.ToString("x"));
            form.Add(new StringContent(ticketDescription ?? ""), "TicketDescription");
            form.Add(new StringContent(ticketId ?? ""), "TicketID");
            form.Add(new StringContent(contactDetails ?? ""), "ContactDetails");

            if (attachDatabases || attachEvidence)
            {
                OnSyncSupportTextProgress?.Invoke(this, "Preparing attachments");
                try
                {
                    if (attachEvidence)
                    {
                        _utilService.FindAllFiles();
                    }
                    _utilService.ZipUpFiles(attachDatabases);
                    AddFiles(form, ApiConstants.SUPPORT_UPLOAD_BUFFER_SIZE);
                }
                catch (IOException ex)
                {
                    OnSyncSupportError?.Invoke(this, new ErrorEventArgs(ex));
                    return;
                }
            }

            var response = await Upload(ApiConstants.API_ENDPOINT_POST_SUPPORT, form, p => OnSyncSupportProgress?.Invoke(this, p), OnSyncSupportError);
            if (response != null)
            {
                try
                {
                    _appStateHolder.TicketNumber = JsonConvert.DeserializeObject<string>(response.Body) ?? ticketId;
                    OnSyncSupportSuccess?.Invoke(this, response);
                }
                catch (JsonException ex)
                {
                    OnSyncSupportError?.Invoke(this, new ErrorEventArgs(ex));
                }
            }
        }

        public void CancelSupportUpload()
        {
            Client?.CancelPendingRequests();
        }

        /// <summary>
        /// Sends the zips left by IUtilService.SetUpEvidenceRecovery with their disaster log, tied
        /// to the ticket of the support request before it.
        /// </summary>
        public async void SyncDisasterRecovery()
        {
            MultipartFormDataContent form;
            try
            {
                var logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), AppConstants.ZIP_DIRECTORY, AppConstants.DISASTER_LOG_FILE);
                var log = JsonConvert.DeserializeObject<DisasterLogFile>(File.ReadAllText(logFile));
                log.TicketID = _appStateHolder.TicketNumber;
                log.AssociatedTicket = _associatedTicket;

                form = new MultipartFormDataContent("----------" + DateTime.UtcNow.Ticks.ToString("x"));
                form.Add(new StringContent(JsonConvert.SerializeObject(log)), "DisasterLogFile");
                AddFiles(form, ApiConstants.DISASTER_UPLOAD_BUFFER_SIZE);
            }
            catch (IOException ex)
            {
                OnSyncDisasterError?.Invoke(this, new ErrorEventArgs(ex));
                return;
            }

            OnSyncDisasterTextProgress?.Invoke(this, $"Sending {_utilService.GetListOfFiles().Count} zip files");
            var response = await Upload(ApiConstants.API_ENDPOINT_POST_DISASTER, form, p => OnSyncDisasterProgress?.Invoke(this, p), OnSyncDisasterError);
            if (response != null)
            {
                OnSyncDisasterSuccess?.Invoke(this, response);
            }
        }

        /// <summary>
        /// Each prepared zip becomes a "files" part.
        /// </summary>
        private void AddFiles(MultipartFormDataContent form, int bufferSize)
        {
            foreach (var zip in _utilService.GetListOfFiles())
            {
                var file = new StreamContent(File.OpenRead(zip), bufferSize);
                file.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                form.Add(file, "files", Path.GetFileName(zip));
            }
        }

        /// <summary>
        /// Returns the response on 200, 201 or 204. Anything else, a cancel or a timeout is raised
        /// through the error handler and gives null.
        /// </summary>
        private async System.Threading.Tasks.Task<JsonResponseObject> Upload(string endpoint, MultipartFormDataContent form, Action<float> progress, ErrorHandler<ErrorEventArgs> error)
        {
            try
            {
                var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
                Client = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(ApiConstants.SUPPORT_UPLOAD_TIMEOUT_IN_SECONDS)
                };
                Client.DefaultRequestHeaders.Add("X-DeviceID", "1");
                Client.DefaultRequestHeaders.Add("X-SessionID", _appStateHolder.SessionID);

                // Percent of bytes sent, e.g. 512 of 2048 gives 25.
                using (var content = new ProgressableStreamContent(form, (sent, total) => progress(total > 0 ? Math.Max(0, (float)sent / total * 100) : 0)))
                using (var response = await Client.PostAsync(server.BaseUrl + server.Mobile + endpoint, content))
                {
                    var resp = new JsonResponseObject
                    {
                        Body = await response.Content.ReadAsStringAsync(),
                        StatusCode = response.StatusCode,
                        Message = response.ReasonPhrase
                    };

                    if (resp.StatusCode == HttpStatusCode.OK || resp.StatusCode == HttpStatusCode.Created || resp.StatusCode == HttpStatusCode.NoContent)
                    {
                        return resp;
                    }
                    error?.Invoke(this, new ErrorEventArgs(resp));
                }
            }
            catch (Exception ex)
            {
                error?.Invoke(this, new ErrorEventArgs(ex));
            }
            return null;
        }
    }
}
