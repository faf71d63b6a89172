/*
 * Collects error reports from API and feature callbacks, saves each one through the error data
 * service and keeps copies in memory so pages can check for failures and show them in alerts.
 * Every add method writes to the database first, and most also send an analytics event and append
 * the error to the general Errors list. Assessment, review and plan errors also go into their own
 * list, while CDF errors go only into CDFErrors. Callers usually clear a list, run an operation
 * whose callbacks add errors, then call a DidError check or a Display method. The list properties
 * raise PropertyChanged through SetProperty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Meldaro.Api.Responses;
using Meldaro.Configuration;
using Meldaro.Enums;
using Meldaro.Models.Models;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Forms;

namespace Meldaro.Services.Util
{
    /// <summary>
    /// One instance holds all the error lists, so every caller sharing it sees and clears the same
    /// lists.
    /// </summary>
    public class ErrorUtilService : IErrorUtilService, INotifyPropertyChanged
    {
        readonly IEvidenceDataService _evidenceDataService;
        readonly IEvidenceApiService _evidenceApiService;
        readonly IFirebaseAnalyticService _firebaseAnalyticService;
        readonly IErrorDataService _errorDataService;
        readonly IUtilService _utilService;
        /// <summary>
        /// The general list. Assessment, review and plan errors are added both here and to their
        /// own list below, so one Error object can sit in two lists.
        /// </summary>
        List<Meldaro.Models.Database.Error> _errors;
        List<Meldaro.Models.Database.Error> _assessmentErrors;
        List<Meldaro.Models.Database.Error> _reviewErrors;
        List<Meldaro.Models.Database.Error> _planErrors;
        List<Meldaro.Models.Database.Error> _cdfErrors;

        /// <summary>
        /// Reads and replaces the application's root page, so setting it changes the whole visible
        /// navigation root, not just the alert host.
        /// </summary>
        public Page MainPage { get => Application.Current.MainPage; set => Application.Current.MainPage = value; }

        public List<Meldaro.Models.Database.Error> Errors
        {
            get => _errors;
            set => SetProperty(ref _errors, value);
        }
        public List<Meldaro.Models.Database.Error> AssessmentErrors
        {
            get => _assessmentErrors;
            set => SetProperty(ref _assessmentErrors, value);
        }
        public List<Meldaro.Models.Database.Error> ReviewErrors
        {
            get => _reviewErrors;
            set => SetProperty(ref _reviewErrors, value);
        }
        public List<Meldaro.Models.Database.Error> PlanErrors
        {
            get => _planErrors;
            set => SetProperty(ref _planErrors, value);
        }
        public List<Meldaro.Models.Database.Error> CDFErrors
        {
            get => _cdfErrors;
            set => SetProperty(ref _cdfErrors, value);
        }

        public ErrorUtilService(IEvidenceDataService evidenceDataService,
            IEvidenceApiService evidenceApiService,
            IFirebaseAnalyticService firebaseAnalyticService,
            IErrorDataService errorDataService,
            IUtilService utilService)
        {
            _evidenceDataService = evidenceDataService;
            _evidenceApiService = evidenceApiService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _utilService = utilService;
            _errorDataService = errorDataService;
        }

        /// <summary>
        /// Sets the given page as the application's root page before showing the alert, so the
        /// alert appears over that page. Each line of the message is Message followed at once by
        /// Body, with no separator. For example, Message "Not found" and Body "{}" give "Not
        /// found{}" and then a newline. Nothing is shown when the list is null or empty.
        /// </summary>
        public async void DisplayAlert(Page page)
        {
            if (this.Errors != null && this.Errors.Count > 0)
            {
                this.MainPage = page;
                string message = "";
                foreach (var err in this.Errors)
                {
                    message = message + err.Message + err.Body + "\n";
                }
                await this.MainPage.DisplayAlert("Errors", message, "OK");
            }
        }

        /// <summary>
        /// Replacing a null list with a new one raises PropertyChanged. Clearing an existing list
        /// keeps the same reference, so SetProperty is not called and bindings are not notified.
        /// The category lists are not touched.
        /// </summary>
        public void ClearErrorMessages()
        {
            if (this.Errors == null)
            {
                this.Errors = new List<Meldaro.Models.Database.Error>();
            }
            else
            {
                this.Errors.Clear();
            }
        }

        /// <summary>
        /// Same pattern as ClearErrorMessages. It only empties AssessmentErrors; copies of those
        /// errors in Errors stay until ClearErrorMessages is called.
        /// </summary>
        public void ClearAssessmentErrorMessages()
        {
            if (this.AssessmentErrors == null)
            {
                this.AssessmentErrors = new List<Meldaro.Models.Database.Error>();
            }
            else
            {
                this.AssessmentErrors.Clear();
            }
        }

        public void ClearReviewErrorMessages()
        {
            if (this.ReviewErrors == null)
            {
                this.ReviewErrors = new List<Meldaro.Models.Database.Error>();
            }
            else
            {
                this.ReviewErrors.Clear();
            }
        }

        public void ClearPlanErrorMessages()
        {
            if (this.PlanErrors == null)
            {
                this.PlanErrors = new List<Meldaro.Models.Database.Error>();
            }
            else
            {
                this.PlanErrors.Clear();
            }
        }
        public void ClearCDFErrorMessages()
        {
            if (this.CDFErrors == null)
            {
                this.CDFErrors = new List<Meldaro.Models.Database.Error>();
            }
            else
            {
                this.CDFErrors.Clear();
            }
        }

        /// <summary>
        /// Records a plain message with code 0. There is no analytics event here.
        /// </summary>
        public void AddErrorMessage(string message, string body)
        {
            try
            {
                // The database insert comes first, so if it throws, the error never reaches the
                // in-memory list; the exception is only written to the console.
                this._errorDataService.InsertError(0, message, body);
                if (this.Errors == null)
                {
                    this.Errors = new List<Meldaro.Models.Database.Error>();
                }
                var newError = new Meldaro.Models.Database.Error()
                {
                    Body = body,
                    Code = 0,
                    Message = message
                };
                this.Errors.Add(newError);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Saves to the database only. The error is not added to any in-memory list, so DidError
        /// and DisplayAlert never see it.
        /// </summary>
        public void AddFeedbackErrorMessage(string message, string body)
        {
            this._errorDataService.InsertError(0, message, body);
        }

        /// <summary>
        /// Steps run in order: database insert, console dump, analytics event, in-memory list. An
        /// exception at any step skips the steps after it and is only written to the console.
        /// </summary>
        public void AddErrorMessage(object sender, ErrorEventArgs e, string gaString)
        {

            try
            {
                // A null args object is replaced with a substitute built from gaString and fixed
                // text, so the steps below always have an object to read.
                if (e == null)
                {
                    e = new ErrorEventArgs(0, gaString, "error == null");
                }
                // Only the stored database row gets the gaString suffix. For example, Message
                // "Timeout" with gaString "sync" is saved as "Timeout - sync", while the in-memory
                // Error keeps "Timeout".
                string message = e.Message + " - " + gaString;
                // Log it to app DB
                this._errorDataService.InsertError((int)e.HttpStatusCode, message, e.Body);
                this._utilService.OutputObjectToConsole(e);

                IDictionary<string, string> eParams = new Dictionary<string, string>
                {
                    { "message", e.Message },
                    { "status_code", $"{e.HttpStatusCode}" },
                    { "body", e.Body }
                };
                // gaString doubles as the analytics event name. The parameters hold the raw
                // message, the status code as text, and the body.
                this._firebaseAnalyticService.SendEvent(gaString, eParams);
                if (this.Errors == null)
                {
                    this.Errors = new List<Meldaro.Models.Database.Error>();
                }
                // Code is the status code cast to int, matching the value saved to the database
                // above.
                var newError = new Meldaro.Models.Database.Error()
                {
                    Body = e.Body,
                    Code = (int)e.HttpStatusCode,
                    Message = e.Message
                };
                this.Errors.Add(newError);
            }
            catch (Exception el)
            {
                Console.WriteLine(el);
            }
        }

        /// <summary>
        /// Works like the general AddErrorMessage, except the console dump comes before the
        /// database insert. The new error is also tracked in AssessmentErrors.
        /// </summary>
        public void AddAssessmentErrorMessage(object sender, ErrorEventArgs e, string gaString)
        {
            try
            {
                if (e == null)
                {
                    e = new ErrorEventArgs(0, gaString, "assessment error == null");
                }
                this._utilService.OutputObjectToConsole(e);

                string message = e.Message + " - " + gaString;
                this._errorDataService.InsertError((int)e.HttpStatusCode, message, e.Body);

                IDictionary<string, string> eParams = new Dictionary<string, string>
                {
                    { "message", e.Message },
                    { "status_code", $"{e.HttpStatusCode}" },
                    { "body", e.Body }
                };
                this._firebaseAnalyticService.SendEvent(gaString, eParams);
                if (this.Errors == null)
                {
                    this.Errors = new List<Meldaro.Models.Database.Error>();
                }
                if (this.AssessmentErrors == null)
                {
                    this.AssessmentErrors = new List<Meldaro.Models.Database.Error>();
                }
                var newError = new Meldaro.Models.Database.Error()
                {
                    Body = e.Body,
                    Code = (int)e.HttpStatusCode,
                    Message = e.Message
                };
                // The same Error object goes into both lists, so changing it through one list
                // shows in the other.
                this.Errors.Add(newError);
                this.AssessmentErrors.Add(newError);
            }
            catch (Exception el)
            {
                Console.WriteLine(el);
                // The catch block records a second database row marked with the category, the
                // exception's message and gaString, with body "Exception". This insert is not
                // inside a try, so an exception from it propagates to the caller.
                string message = "Exception: {Assessment} " + el.Message + " - " + gaString;
                this._errorDataService.InsertError((int)e.HttpStatusCode, message, "Exception");
            }
        }

        /// <summary>
        /// Same flow as AddAssessmentErrorMessage, but errors are tracked in ReviewErrors and the
        /// fallback row is tagged {Review}.
        /// </summary>
        public void AddReviewErrorMessage(object sender, ErrorEventArgs e, string gaString)
        {
            try
            {
                if (e == null)
                {
                    e = new ErrorEventArgs(0, gaString, "review error == null");
                }
                this._utilService.OutputObjectToConsole(e);

                string message = e.Message + " - " + gaString;
                this._errorDataService.InsertError((int)e.HttpStatusCode, message, e.Body);

                IDictionary<string, string> eParams = new Dictionary<string, string>
                {
                    { "message", e.Message },
                    { "status_code", $"{e.HttpStatusCode}" },
                    { "body", e.Body }
                };
                this._firebaseAnalyticService.SendEvent(gaString, eParams);
                if (this.Errors == null)
                {
                    this.Errors = new List<Meldaro.Models.Database.Error>();
                }
                if (this.ReviewErrors == null)
                {
                    this.ReviewErrors = new List<Meldaro.Models.Database.Error>();
                }
                var newError = new Meldaro.Models.Database.Error()
                {
                    Body = e.Body,
                    Code = (int)e.HttpStatusCode,
                    Message = e.Message
                };
                this.Errors.Add(newError);
                this.ReviewErrors.Add(newError);
            }
            catch (Exception el)
            {
                Console.WriteLine(el);
                string message = "Exception: {Review} " + el.Message + " - " + gaString;
                this._errorDataService.InsertError((int)e.HttpStatusCode, message, "Exception");
            }
        }

        /// <summary>
        /// Same flow as AddAssessmentErrorMessage, but errors are tracked in PlanErrors and the
        /// fallback row is tagged {Plan}.
        /// </summary>
        public void AddPlanErrorMessage(object sender, ErrorEventArgs e, string gaString)
        {
            try
            {
                if (e == null)
                {
                    e = new ErrorEventArgs(0, gaString, "plan error == null");
                }
                this._utilService.OutputObjectToConsole(e);

                string message = e.Message + " - " + gaString;
                this._errorDataService.InsertError((int)e.HttpStatusCode, message, e.Body);

                IDictionary<string, string> eParams = new Dictionary<string, string>
                {
                    { "message", e.Message },
                    { "status_code", $"{e.HttpStatusCode}" },
                    { "body", e.Body }
                };
                this._firebaseAnalyticService.SendEvent(gaString, eParams);
                if (this.Errors == null)
                {
                    this.Errors = new List<Meldaro.Models.Database.Error>();
                }
                if (this.PlanErrors == null)
                {
                    this.PlanErrors = new List<Meldaro.Models.Database.Error>();
                }
                var newError = new Meldaro.Models.Database.Error()
                {
                    Body = e.Body,
                    Code = (int)e.HttpStatusCode,
                    Message = e.Message
                };
                this.Errors.Add(newError);
                this.PlanErrors.Add(newError);
            }
            catch (Exception el)
            {
                Console.WriteLine(el);
                string message = "Exception: {Plan} " + el.Message + " - " + gaString;
                this._errorDataService.InsertError((int)e.HttpStatusCode, message, "Exception");
            }
        }

        /// <summary>
        ///  This method records any type of error returned by the endpoint when calling Complete on 
        /// CDF.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="gaString"></param>
        public void AddCDFErrorMessage(object sender, ErrorEventArgs e, string gaString)
        {
            // Unlike the other category methods, this one sends no analytics event and does not
            // add to Errors. DidError and DisplayAlert therefore ignore CDF failures; callers must
            // use CDFDidError and DisplayCDFAlert.
            try
            {
                if (e == null)
                {
                    e = new ErrorEventArgs(0, gaString, "cdf error == null");
                }

                string message = e.Message + " - " + gaString;
                this._errorDataService.InsertError((int)e.HttpStatusCode, message, e.Body);
                if (this.CDFErrors == null)
                {
                    this.CDFErrors = new List<Meldaro.Models.Database.Error>();
                }

                var newError = new Meldaro.Models.Database.Error()
                {
                    Body = e.Body,
                    Code = (int)e.HttpStatusCode,
                    Message = e.Message
                };
                this.CDFErrors.Add(newError);
            }
            catch (Exception el)
            {
                // If an exception occurs, a fallback row tagged {CDF} is written, as in the other
                // category methods.
                Console.WriteLine(el);
                string message = "Exception: {CDF} " + el.Message + " - " + gaString;
                this._errorDataService.InsertError((int)e.HttpStatusCode, message, "Exception");
            }
        }

        /// <summary>
        /// Shows only each error's Message, with a blank line between entries; Body is left out.
        /// Like DisplayAlert, it first makes the given page the application root.
        /// </summary>
        public async void DisplayCDFAlert(Page page)
        {
            if (this.CDFErrors != null && this.CDFErrors.Count > 0)
            {
                this.MainPage = page;
                string message = "";
                foreach (var err in this.CDFErrors)
                {
                    message = message + err.Message + "\n\n";
                }
                await this.MainPage.DisplayAlert("Incomplete Mantatory Fields", message, "OK");
            }
        }
        public void ShowCDFInConsole()
        {
            if (this.CDFErrors != null && this.CDFErrors.Count > 0)
            {
                foreach (var err in this.CDFErrors)
                {
                }
            }
        }
        /// <summary>
        /// True only when the general list exists and holds at least one error. A list that was
        /// never created counts as no error.
        /// </summary>
        public bool DidError()
        {
            if (this.Errors != null && this.Errors.Count > 0) return true;
            return false;
        }
        /// <summary>
        /// Reflects only AssessmentErrors, which is filled by AddAssessmentErrorMessage and emptied
        /// by ClearAssessmentErrorMessages.
        /// </summary>
        public bool AssessmentDidError()
        {
            if (this.AssessmentErrors != null && this.AssessmentErrors.Count > 0) return true;
            return false;
        }
        public bool ReviewDidError()
        {
            if (this.ReviewErrors != null && this.ReviewErrors.Count > 0) return true;
            return false;
        }
        public bool PlanDidError()
        {
            if (this.PlanErrors != null && this.PlanErrors.Count > 0) return true;
            return false;
        }
        /// <summary>
        /// CDF errors are tracked only in CDFErrors, so this is the only check that reports them.
        /// </summary>
        public bool CDFDidError()
        {
            if (this.CDFErrors != null && this.CDFErrors.Count > 0) return true;
            return false;
        }

        /// <summary>
        /// Centralized location for error handling.
        /// The first thing it does is invoke the input handler, and then it handles
        /// various logging and stuff itself. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="handler"></param>
        /// <param name="e"></param>
        public void Handle(object sender, ErrorHandler<ErrorEventArgs> handler, ErrorEventArgs e)
        {
            // The caller's handler runs before the fallback logging, so the handler sees the args
            // before anything is saved. A null handler just skips this step.
            if (handler != null)
            {
                handler(sender, e);
            }

            // fall back behavior
            Log(new Exception(e.Message));
            _errorDataService.InsertError((int)e.HttpStatusCode, e.Message, e.Body);
        }

        public void Log(Exception e)
        {
        }

        /// <summary>
        /// Only LOGIN_FAIL is supported. Any other category throws, so callers must pass a category
        /// this method knows.
        /// </summary>
        public DialogInfo GetDialogMessage(DialogCategory concerning, ErrorEventArgs e)
        {
            {
                DialogInfo dialogInfo;

                if (concerning == DialogCategory.LOGIN_FAIL)
                {
                    dialogInfo = LoginDialogs(e);
                }
                else
                {
                    throw new Exception("Unhandled Dialog Category Type");
                }

                return dialogInfo;
            }
        }

        private void ShowDialogs()
        {

        }

        /// <summary>
        /// A 401 status gets fixed wording and the variant that offers a password reset. Any other
        /// status shows the server's message as the body. For example, a 500 with message "Server
        /// busy" gives the title "Login Failed" and the body "Server busy".
        /// </summary>
        private DialogInfo LoginDialogs(ErrorEventArgs e)
        {
            DialogInfo dialogInfo;

            if (e.HttpStatusCode == 401)
            {
                dialogInfo = new DialogInfo()
                {
                    Title = "Please try again",
                    Body = "The username and password you entered did not match our records.\nPlease double-check and try again.",
                    ButtonText = "OK",
                    Variant = DialogVariant.WITH_RESET_PASSWORD,
                };
            }
            else
            {
                dialogInfo = new DialogInfo()
                {
                    Title = "Login Failed",
                    Body = e.Message,
                    ButtonText = "OK",
                    Variant = DialogVariant.NORMAL,
                };
            }

            return dialogInfo;


        }

        #region Default Interface Methods

        /// <summary>
        /// Checks if a property already matches a desired value.  Sets the property and
        /// notifies listeners only when necessary.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="backingStore">Reference to a property with both getter and setter.</param>
        /// <param name="value">Desired value for the property.</param>
        /// <param name="propertyName">Name of the property used to notify listeners.  This
        /// value is optional and can be provided automatically when invoked from compilers that
        /// support CallerMemberName.</param>
        /// <param name="onChanged">Action that is called after the property value has been changed.</param>
        /// <returns>True if the value was changed, false if the existing value matched the
        /// desired value.</returns>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            // For the list properties, the default comparer checks references. Assigning the same
            // list does nothing, and only a different list instance raises the event.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            // The field is updated before onChanged and the notification run, so listeners read
            // the new value.
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.  This
        /// value is optional and can be provided automatically when invoked from compilers
        /// that support <see cref="CallerMemberNameAttribute"/>.</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate to a local before the null check means a handler removed in
            // between cannot cause a null call.
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged

        #endregion Default Interface Methods

        /// <summary>
        /// Saves a row with code -1, the sender's ToString() as the message, and the user id in
        /// front of the text. For example, user 42 with "hello" stores "42 hello". sender must not
        /// be null, since ToString() is called on it.
        /// </summary>
        public void AddMessageToDb(object sender, int userId, string Message)
        {
            Message = userId.ToString() + " " + Message;
            _errorDataService.InsertError(-1, sender.ToString(), Message);
        }
    }
}
