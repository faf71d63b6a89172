/*
 * Uploads evidence files to the server as multipart form posts, and asks the server to check or
 * attach template evidence for assessment plans. Each public upload method builds an endpoint from
 * the selected server's base and mobile paths plus resource ids, then hands it to the shared
 * private Sync. Sync reads the file from the documents folder, posts it with the session header,
 * and reports progress, success or failure through events. The HttpClient created by an upload is
 * kept in a field so CancelUpload can cancel it. The two check methods go through the shared API
 * service instead and report back through their own success and error events.
 */
using Newtonsoft.Json;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Classes;
using Meldaro.Configuration.Enums;
using Meldaro.Configuration.Models.Interfaces;
using Meldaro.Configuration.Utils;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ErrorEventArgs = Meldaro.Api.Responses.ErrorEventArgs;
using Task = System.Threading.Tasks.Task;

namespace Meldaro.Services.Api
{
    /// <summary>
    /// No method returns its result; callers must subscribe to the events before calling, since
    /// each event is raised with the null-conditional operator and is skipped when nobody listens.
    /// </summary>
    public class EvidenceApiService : IEvidenceApiService
    {
        /// <summary>
        /// Raised after a 200 or 201 upload reply, carrying the same Evidence instance whose ID has
        /// just been set from the reply body.
        /// </summary>
        public event EventHandler<Evidence> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;
        /// <summary>
        /// Carries upload progress as a whole percentage, computed from the byte counts reported
        /// while the form is streamed.
        /// </summary>
        public event EventHandler<int> OnSyncProgress;
        /// <summary>
        /// Carries the boolean parsed from the check-template reply; a body that is not a boolean
        /// string arrives as false.
        /// </summary>
        public event EventHandler<bool> OnSyncPlanCheckTemplateEvidenceSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncPlanCheckTemplateEvidenceError;
        /// <summary>
        /// Carries the boolean parsed from the attach-from-template reply, under the same parsing
        /// rule as the template check.
        /// </summary>
        public event EventHandler<bool> OnSyncPlanCheckAttachedEvidenceSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncPlanCheckAttachedEvidenceError;

        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;
        /// <summary>
        /// Holds the HttpClient of the most recent upload. Each upload replaces it, so CancelUpload
        /// reaches only the latest one, and it stays null until an upload reaches the client
        /// creation step.
        /// </summary>
        private HttpClient Client;

        /// <summary>
        /// Read through to the shared app state on every use, so a change of server takes effect on
        /// the next request.
        /// </summary>
        private ServerType Server => _appStateHolder.SelectedServer;

        /// <summary>
        /// Read from the app state on every use and sent as the X-SessionID header on uploads.
        /// </summary>
        private string SessionID => _appStateHolder.SessionID;

        public EvidenceApiService(IAppStateHolder appStateHolder, IApiService apiService, IUtilService utilService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _utilService = utilService;
        }
        
        public void CancelUpload()
        {
            // When no upload has built a client yet, only the error event below is raised.
            if (Client != null)
            {
                Client.CancelPendingRequests();
            }

            // The cancel is reported as a locally built 400 error, raised whether or not an upload
            // was actually running.
            var response = new JsonResponseObject
            {
                Body = "User cancelled request",
                Message = "User cancelled request",
                StatusCode = System.Net.HttpStatusCode.BadRequest
            };

            OnSyncError?.Invoke(this, new ErrorEventArgs(response));
        }

        public async Task SyncUserEvidence(Evidence evidence)
        {
            var baseUrl = string.Empty;
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            // Evidence created on another user's behalf goes under that user's path. For example,
            // CreatorID 5 with UserID 9 posts to ...User/9/Evidence, while equal ids post to the
            // plain ...Evidence path.
            if (evidence.CreatorID != evidence.UserID)
            {
                baseUrl = server.BaseUrl + server.Mobile + $"User/{evidence.UserID}/Evidence";
            }
            else
            {
                baseUrl = server.BaseUrl + server.Mobile + "Evidence";
            }

            await Sync(baseUrl, evidence);
        }

        public async Task SyncAssessmentEvidence(Evidence evidence, int assessmentId)
        {
            var baseUrl = string.Empty;
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            // The endpoint is the server's BaseUrl, then its Mobile path, then the resource path;
            // for example, assessment 42 gives ...Assessment/42/Evidence.
            baseUrl = server.BaseUrl + server.Mobile + $"Assessment/{assessmentId}/Evidence";

            await Sync(baseUrl, evidence);
        }

        public async Task SyncAssessmentCriteriaEvidence(Evidence evidence, int assessmentId, int ruleId)
        {
            var baseUrl = string.Empty;
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            // For example, assessment 42 and rule 3 give ...Assessment/42/criteria/3/Evidence.
            baseUrl = server.BaseUrl + server.Mobile + $"Assessment/{assessmentId}/criteria/{ruleId}/Evidence";

            await Sync(baseUrl, evidence);
        }

        public async Task SyncAssessmentFeedbackEvidence(Evidence evidence, int feedbackId)
        {
            var baseUrl = string.Empty;
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            // Feedback evidence is posted under the message resource, so feedbackId must be a
            // message id on the server.
            baseUrl = server.BaseUrl + server.Mobile + $"Message/{feedbackId}/Evidence";

            await Sync(baseUrl, evidence);
        }

        public async Task SyncReviewEvidence(Evidence evidence, int reviewId)
        {
            var baseUrl = string.Empty;
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            baseUrl = server.BaseUrl + server.Mobile + $"Review/{reviewId}/Evidence";

            await Sync(baseUrl, evidence);
        }

        public async Task SyncReviewCDFEvidence(Evidence evidence, int reviewId, int rowPosition, int controlId)
        {
            var baseUrl = string.Empty;
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            baseUrl = server.BaseUrl + server.Mobile + $"Review/{reviewId}";

            // Trace: review 7, control 15 and row 2 give ...Review/7/ColumnData/15/2/Evidence,
            // while row 0 or below gives ...Review/7/FieldData/15/Evidence.
            if (rowPosition > 0) // If Position is greater than 0 then the CDF is multiple column
            {
                baseUrl += $"/ColumnData/{controlId}/{rowPosition}/Evidence";
            }
            else
            {
                baseUrl += $"/FieldData/{controlId}/Evidence";
            }

            Console.WriteLine($"SyncReviewCDFEvidence: {baseUrl}");

            await Sync(baseUrl, evidence);
        }

        public async Task SyncPlanEvidence(Evidence evidence, int planId)
        {
            var baseUrl = string.Empty;
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            baseUrl = server.BaseUrl + server.Mobile + $"AssessmentPlan/{planId}/Evidence";

            await Sync(baseUrl, evidence);
        }

        public async Task SyncPlanTaskEvidence(Evidence evidence, int planServerId, int planTaskMobileId, int planTaskServerId)
        {
            var baseUrl = string.Empty;
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            // The URL uses the server-side task id, the same path that SyncUploadPlanTaskEvidence
            // builds from its task id.
            baseUrl = server.BaseUrl + server.Mobile + $"AssessmentPlanTask/{planTaskServerId}/Evidence";

            await Sync(baseUrl, evidence);
        }

        public async Task SyncPlanCDFEvidence(Evidence evidence, int planId, int rowPosition, int controlId)
        {
            var baseUrl = string.Empty;
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            baseUrl = server.BaseUrl + server.Mobile + $"AssessmentPlan/{planId}";

            // Same row rule as the review form data: a positive row targets one cell of a column
            // control, otherwise the single field is targeted.
            if (rowPosition > 0) // If Position is greater than 0 then the CDF is multiple column
            {
                baseUrl += $"/ColumnData/{controlId}/{rowPosition}/Evidence";
            }
            else
            {
                baseUrl += $"/FieldData/{controlId}/Evidence";
            }

            Console.WriteLine($"SyncPlanCDFEvidence: {baseUrl}");

            await Sync(baseUrl, evidence);
        }

        public async Task SyncUploadPlanTaskEvidence(Evidence evidence, int taskId)
        {
            var baseUrl = string.Empty;
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            baseUrl = server.BaseUrl + server.Mobile + $"AssessmentPlanTask/{taskId}/Evidence";
            
            await Sync(baseUrl, evidence);
        }

        /// <summary>
        /// Shared upload step for every endpoint above. The file is expected at
        /// Documents/&lt;evidence.Path&gt;/&lt;evidence.FileName&gt;, and when it is not there the
        /// method returns without raising any event. Any exception inside the try is turned into
        /// OnSyncError, including a cancelled or timed-out post and a reply id that does not parse.
        /// </summary>
        private async Task Sync(string url, Evidence evidence)
        {
            // The boundary is ten dashes plus the current UTC tick count in hex, so each upload
            // gets its own boundary.
            var streamBoundary = "----------" + DateTime.UtcNow.Ticks.ToString("x");
            var folder = Environment.SpecialFolder.MyDocuments;
            var path = Path.Combine(Environment.GetFolderPath(folder), evidence.Path, evidence.FileName);

            if (File.Exists(path))
            {
                try
                {
                    var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
                    var fileName = Path.GetFileName(evidence.FileName);

                    // Disposing both contents at the end of the block also closes the file stream,
                    // so the post and the reply reading must finish inside these using blocks.
                    using (var streamContent = new StreamContent(File.OpenRead(path)))
                    using (var formContent = new MultipartFormDataContent(streamBoundary))
                    {
                        // Only the media type is reassigned; the boundary parameter set by the
                        // constructor stays on the header.
                        formContent.Headers.ContentType.MediaType = "multipart/form-data";
                        formContent.Add(streamContent, "File", fileName);
                        // This disposition replaces the one Add created, so the server sees a part
                        // named files whose quoted file name is the evidence Description, not the
                        // file name on disk.
                        streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = "\"files\"",
                            FileName = "\"" + evidence.Description + "\""
                        };
                        // MimeType must be a valid media type string; otherwise this constructor
                        // throws and the catch reports the failure as a sync error.
                        streamContent.Headers.ContentType = new MediaTypeHeaderValue(evidence.MimeType);

                        // A fresh client is made for each upload and stored in the field so
                        // CancelUpload can reach it; its timeout comes from the evidence upload
                        // constant.
                        Client = new HttpClient()
                        {
                            Timeout = TimeSpan.FromSeconds(Constants.ApiConstants.EVIDENCE_UPLOAD_TIMEOUT_IN_SECONDS)
                        };
                        // The session and evidence type travel as default headers of this client
                        // only, so they apply to this one post.
                        Client.DefaultRequestHeaders.Add("X-SessionID", SessionID);
                        Client.DefaultRequestHeaders.Add("X-EvidenceType", Convert.ToString(ApiEvidenceType.Evidence));
                        Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("multipart/form-data"));

                        // Wraps the form so the callback receives bytes sent so far and the total.
                        // For example, 512 of 2048 bytes gives 25 percent, and Math.Max keeps the
                        // value from going below zero before the cast.
                        var progressableStream = new ProgressableStreamContent(formContent, (sent, total) =>
                        {
                            if (this.OnSyncProgress != null)
                            {
                                float calc = (((float)sent / total) * 100);
                                var sentPercentage = (int)Math.Max(0, calc);
                                OnSyncProgress?.Invoke(this, sentPercentage);
                            }
                        });

                        using (var response = await Client.PostAsync(url, progressableStream))
                        {
                            // The body is read as text before the status check, so both the
                            // success path and the error path can use it.
                            var responseAsString = await response.Content.ReadAsStringAsync();
                            var resp = new JsonResponseObject
                            {
                                Body = responseAsString,
                                StatusCode = response.StatusCode,
                                Message = response.ReasonPhrase
                            };

                            // Only 200 and 201 count as success, and the body must then be the
                            // bare new server id, for example 1234, which is stored on the
                            // evidence before the event fires. Any other status goes to
                            // OnSyncError with the body and the reason phrase.
                            if (response.StatusCode == System.Net.HttpStatusCode.Created || response.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                evidence.ID = int.Parse(resp.Body);
                                OnSyncSuccess?.Invoke(this, evidence);
                            }
                            else
                            {
                                OnSyncError?.Invoke(this, new ErrorEventArgs(resp));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnSyncError?.Invoke(this, new ErrorEventArgs(ex));
                }
            }
        }

        public void SyncCheckPlanTemplateEvidence(Evidence evidence, int planId)
        {
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            // evidence.ID must already hold the server id, for example from a successful upload.
            // Plan 4 and evidence 31 give AssessmentPlan/4/CheckTemplateEvidence/31, a relative
            // path handed with the session and server to the shared API service.
            var url = $"AssessmentPlan/{planId}/CheckTemplateEvidence/{evidence.ID}";
            Console.WriteLine($"SyncCheckPlanTemplateEvidence: url : {url} , planId : {planId}");

            EportfolioApiRequest request = EportfolioApiRequest.ForPost(url, SessionID, Server);
            // The method returns at once; the answer arrives later through the two callbacks
            // below.
            _apiService.Request(request, OnSyncCheckPlanTemplateEvidenceSuccessCallback, OnSyncCheckPlanTemplateEvidenceErrorCallback);
        }

        private void OnSyncCheckPlanTemplateEvidenceSuccessCallback(JsonResponseObject response)
        {
            Console.WriteLine("SyncCheckPlanTemplateEvidence: OnSyncCheckPlanTemplateEvidenceSuccessCallback");
            try
            {
                _utilService.OutputObjectToConsole(response.Body, null);
                // A body that is not true or false, in any letter case, leaves taskComplete false,
                // so the event then reports false rather than an error.
                Boolean.TryParse(response.Body, out var taskComplete);
                OnSyncPlanCheckTemplateEvidenceSuccess?.Invoke(this, taskComplete);
            }
            catch (Exception ex)
            {
                OnSyncPlanCheckTemplateEvidenceError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncCheckPlanTemplateEvidenceErrorCallback(ErrorEventArgs obj)
        {
            Console.WriteLine("SyncCheckPlanTemplateEvidence: OnSyncCheckPlanTemplateEvidenceErrorCallback");
            // Request-level failures from the shared service are forwarded unchanged to the
            // template check error event.
            OnSyncPlanCheckTemplateEvidenceError?.Invoke(this, obj);
        }

        public void SyncCheckPlanTaskAttachedEvidence(Evidence evidence, int taskId)
        {
            Console.WriteLine("SyncCheckPlanTaskAttachedEvidence: SyncCheckPlanTaskAttachedEvidence");
            var server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
            // Asks the server to attach evidence from the template to a task; for example, task 8
            // and evidence 31 post to AssessmentPlanTask/8/AttachEvidenceFromTemplate/31.
            var url = $"AssessmentPlanTask/{taskId}/AttachEvidenceFromTemplate/{evidence.ID}";
            Console.WriteLine($"SyncCheckPlanTaskAttachedEvidence: url : {url} , taskId : {taskId}, evidence.ID : {evidence.ID}");
            EportfolioApiRequest request = EportfolioApiRequest.ForPost(url, SessionID, Server);
            _apiService.Request(request, OnSyncCheckPlanTaskAttachedEvidenceSuccessCallback, OnSyncCheckPlanTaskAttachedEvidenceErrorCallback);
        }

        private void OnSyncCheckPlanTaskAttachedEvidenceSuccessCallback(JsonResponseObject response)
        {
            Console.WriteLine("SyncCheckPlanTaskAttachedEvidence: OnSyncCheckPlanTaskAttachedEvidenceSuccessCallback");
            try
            {
                _utilService.OutputObjectToConsole(response.Body, null);
                // Same rule as the template check: any body that is not a boolean string reports
                // false through the success event.
                Boolean.TryParse(response.Body, out var taskComplete);
                OnSyncPlanCheckAttachedEvidenceSuccess?.Invoke(this, taskComplete);
            }
            catch (Exception ex)
            {
                OnSyncPlanCheckAttachedEvidenceError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncCheckPlanTaskAttachedEvidenceErrorCallback(ErrorEventArgs e)
        {
            Console.WriteLine("SyncCheckPlanTaskAttachedEvidence: OnSyncCheckPlanTaskAttachedEvidenceErrorCallback");
            // Request-level failures are forwarded unchanged to the attach error event.
            OnSyncPlanCheckAttachedEvidenceError?.Invoke(this, e);
        }
    }
}
