/*
 * Syncs custom form definitions from the API into local storage and checks the data entered on
 * those forms against each control's settings for plans, reviews and single sections. Each
 * validation entry point looks up the form-data mobile ID and the matching form with its controls,
 * then hands those controls to CheckControls. CheckControls adds one message to the error service
 * for each broken rule and reads its pass or fail result back from that service, so clearing its
 * messages first decides what counts. SectionFilledIn reports whether controls hold data without
 * adding any messages. CheckControlDataExists and InsertUpdateSingleControlData make sure the
 * selected table row has a data entry before text is saved to it.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Forms;

namespace Meldaro.Services.Util
{
    public class CustomFormDataUtilService : ICustomFormDataUtilService
    {
        private readonly IErrorUtilService _errorUtilService;
        private readonly ICustomFormApiService _customFormApiService;
        private readonly ICustomFormDataService _customFormDataService;
        private readonly ICustomFormDataDataService _customFormDataDataService;
        private readonly IUtilService _utilService;
        /// <summary>
        /// Supplies CDF_RowSelected, the row position that new data entries are given.
        /// </summary>
        private readonly IAppStateHolder _appStateHolder;
        private readonly IEvidenceDataService _evidenceDataService;

        /// <summary>
        /// Success is raised with null arguments, while the error event passes on the API service's
        /// arguments unchanged.
        /// </summary>
        public event EventHandler<EventArgs> OnSyncCustomFormUtilSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncCustomFormUtilError;

        public CustomFormDataUtilService(IErrorUtilService errorUtilService, ICustomFormApiService customFormApiService, ICustomFormDataService customFormDataService, ICustomFormDataDataService customFormDataDataService, IUtilService utilService, IAppStateHolder appStateHolder)
        {
            _errorUtilService = errorUtilService;
            _customFormApiService = customFormApiService;
            _customFormDataService = customFormDataService;
            _customFormDataDataService = customFormDataDataService;
            _utilService = utilService;
            _appStateHolder = appStateHolder;
        }

        /// <summary>
        /// The handlers are attached before the API sync starts, so a result that is raised right
        /// away is still caught. Each callback removes both handlers, which limits every Sync call
        /// to a single result.
        /// </summary>
        public void Sync()
        {
            _customFormApiService.OnSyncSuccess += SyncCustomFormSuccessFuncCallback;
            _customFormApiService.OnSyncError += SyncCustomFormErrorFuncCallback;
            _customFormApiService.Sync();
        }

        /// <summary>
        /// The forms are written to local storage before the success event is raised, so listeners
        /// can already read the stored forms.
        /// </summary>
        private void SyncCustomFormSuccessFuncCallback(object sender, List<CustomForm> customForms)
        {
            Console.WriteLine("CustomFormDataUtilService - SyncCustomFormSuccessFuncCallback");
            _customFormDataService.InsertUpdateCustomForms(customForms);
            _utilService.OutputObjectToConsole(customForms);
            OnSyncCustomFormUtilSuccess?.Invoke(this, null);

            _customFormApiService.OnSyncSuccess -= SyncCustomFormSuccessFuncCallback;
            _customFormApiService.OnSyncError -= SyncCustomFormErrorFuncCallback;
        }

        private void SyncCustomFormErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            // The message key identifies this sync failure to the error service before the error
            // event is raised.
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncCustomFormDownFailed");
            OnSyncCustomFormUtilError?.Invoke(this, e);
            
            _customFormApiService.OnSyncSuccess -= SyncCustomFormSuccessFuncCallback;
            _customFormApiService.OnSyncError -= SyncCustomFormErrorFuncCallback;
        }

        /// <summary>
        /// Checks each control that is not deleted, not a section and not a label, and that has at
        /// least one setting. Data tables check the row positions of their column controls and,
        /// when mandatory, that rows exist. Other controls check their first data entry for
        /// emptiness, length and date rules. The result is read back from the error service rather
        /// than kept in a local flag.
        /// </summary>
        private bool CheckControls(List<Control> controls, int formDataMobileId)
        {
            foreach (Control control in controls)
            {
                if (!control.Deleted && control.ControlTypeID != ControlType.Section && control.ControlTypeID != ControlType.Label)
                {
                    // A control with a null or empty settings list is skipped entirely, so it can
                    // never produce a message.
                    if (control.ControlSettings != null && control.ControlSettings.Count > 0)
                    {
                        // The quoted name with a trailing space starts every message. For example,
                        // Name "Age" gives "'Age' ", or "[DT] 'Age' " when the parent is a data
                        // table.
                        string controlName = $"'{control.Name}' ";
                        // The parent's type decides the "[DT]" prefix. In the non-table branch it
                        // also decides whether empty-value and length errors apply.
                        Control readOnlyControl = _customFormDataService.GetCDFControlByParentMobileID(control.ParentMobileID, formDataMobileId);
                        ControlType readOnlyControlTypeId = readOnlyControl.ControlTypeID;
                        if (readOnlyControlTypeId == ControlType.DataTable)
                        {
                            controlName = $"[DT] '{control.Name}' ";
                        }

                        // All five settings, including Columns and Rows, must be present on the
                        // control, because Value is read straight from each Find result. Any
                        // nonzero Mandatory value means the field is required.
                        bool mandatory = Convert.ToBoolean(control.ControlSettings.Find(s => s.SettingID == Settings.Mandatory).Value);
                        int minLength = control.ControlSettings.Find(s => s.SettingID == Settings.MinLength).Value;
                        int maxLength = control.ControlSettings.Find(s => s.SettingID == Settings.MaxLength).Value;
                        int columns = control.ControlSettings.Find(s => s.SettingID == Settings.Columns).Value;
                        int rows = control.ControlSettings.Find(s => s.SettingID == Settings.Rows).Value;
                        // For a data table, its column controls are fetched by the table's own
                        // MobileID within this form data.
                        if (control.ControlTypeID == ControlType.DataTable)
                        {
                            List<Control> cdfControls = _customFormDataService.GetCDFControlsByParentMobileID(control.MobileID, formDataMobileId);
                            foreach (Control cdfControl in cdfControls)
                            {
                                if (cdfControl.ControlData != null)
                                {
                                    foreach (ControlData cd in cdfControl.ControlData)
                                    {
                                        if (cd != null)
                                        {
                                            // Row positions start at 1 and must not exceed the
                                            // number of entries in the same column. With 3
                                            // entries, positions 1 to 3 pass, while 0 and 4 each
                                            // add a message, one for every bad entry.
                                            int cDataRowCnt = cdfControl.ControlData.Count;
                                            if (cd.RowPosition == 0)
                                            {
                                                string msg = $"{controlName}, row position = 0";
                                                ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                                _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                            }

                                            if (cd.RowPosition > cDataRowCnt)
                                            {
                                                string msg = $"{controlName}, row position above range";
                                                ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                                _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                            }
                                        }
                                    }
                                }
                            }

                            // A mandatory table needs data entries on the table control itself and
                            // rows in its columns. Both messages can be added for the same table.
                            if (mandatory)
                            {
                                if (control.ControlData == null || (control.ControlData != null && control.ControlData.Count == 0))
                                {
                                    string msg = $"{controlName}, data table required";
                                    ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                    _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                }

                                // numRows ends as the entry count of the last column whose data
                                // list is not null. For example, columns with 2 and then 0 entries
                                // give numRows 0, so the rows message is added. With no columns at
                                // all, this check is skipped.
                                int numRows = 0;
                                if (cdfControls != null && cdfControls.Count > 0)
                                {
                                    foreach (Control cdfControl in cdfControls)
                                    {
                                        if (cdfControl.ControlData != null)
                                        {
                                            numRows = cdfControl.ControlData.Count;
                                        }
                                    }

                                    if (numRows == 0)
                                    {
                                        string msg = $"{controlName}, rows required!";
                                        ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                        _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This branch handles ordinary controls, including cells whose parent
                            // is a data table.
                            bool isDataTable = readOnlyControlTypeId == ControlType.DataTable;
                            if (control.ControlData != null && control.ControlData.Count > 0)
                            {
                                // Only the first data entry is checked here, and later entries of
                                // the same control are not looked at.
                                ControlData controlData = control.ControlData[0];
                                // A table parent with a null data list counts as having no data.
                                bool isDataTableWithData = isDataTable && readOnlyControl.ControlData != null && readOnlyControl.ControlData.Count > 0;

                                // Every error below also needs the control to be outside a table,
                                // or in a table that has data. This way the cells of an empty
                                // table raise nothing.
                                if (mandatory)
                                {
                                    // For a multichoice control, a null DataItems list raises
                                    // nothing and only an empty list counts as no choice. The
                                    // length and date checks do not apply to this type.
                                    if (control.ControlTypeID == ControlType.MultiChoice)
                                    {
                                        if (controlData.DataItems != null)
                                        {
                                            if (controlData.DataItems.Count == 0)
                                            {
                                                if (!isDataTable || isDataTableWithData)
                                                {
                                                    string msg = $"{controlName}, required multichoice option!";
                                                    ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                                    _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                                }
                                            }
                                            else
                                            {
                                                var multiChoiceOption = control.ControlItems.Find(c => c.OptionID == controlData.DataItems[0].OptionID);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Whitespace-only text such as "  " also counts as empty
                                        // here.
                                        if (string.IsNullOrEmpty(controlData.Data) || string.IsNullOrWhiteSpace(controlData.Data))
                                        {
                                            if (!isDataTable || isDataTableWithData)
                                            {
                                                string msg = $"{controlName} can not be empty!";
                                                ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                                _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                            }
                                        }

                                        // The length checks run even after an empty error, so a
                                        // mandatory field with null data is checked as empty text.
                                        // A limit of 0 turns a check off. With minLength 5, "abc"
                                        // fails.
                                        if (minLength > 0 && (controlData.Data?.Length ?? 0) < minLength && (!isDataTable || isDataTableWithData))
                                        {
                                            string msg = $"{controlName}, min. length not met!";
                                            ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                            _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                        }

                                        // Null data never fails the maximum. With maxLength 10, an
                                        // 11-character value adds a message.
                                        if (maxLength > 0 && controlData.Data != null && controlData.Data.Length > maxLength && (!isDataTable || isDataTableWithData))
                                        {
                                            string msg = $"{controlName}, max. length not met!";
                                            ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                            _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                        }

                                        // This date check runs after the length checks above,
                                        // and null data also reaches it.
                                        if (control.ControlTypeID == ControlType.Date)
                                        {
                                            // A mandatory date with null data can therefore
                                            // collect the empty message, this one, and a
                                            // min-length message when a minimum is set.
                                            if (controlData.Data == null && (!isDataTable || isDataTableWithData))
                                            {
                                                string msg = $"{controlName}, date is required!";
                                                ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                                _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Optional fields are still checked for length when they have
                                    // data; null data means nothing was entered and is not checked.
                                    if (minLength > 0 && controlData.Data != null && controlData.Data.Length < minLength && (!isDataTable || isDataTableWithData))
                                    {
                                        string msg = $"{controlName}, min. length not met!";
                                        ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                        _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                    }

                                    // This check matches the mandatory maximum check: null data
                                    // never fails it.
                                    if (maxLength > 0 && controlData.Data != null && controlData.Data.Length > maxLength && (!isDataTable || isDataTableWithData))
                                    {
                                        string msg = $"{controlName}, max. length not met!";
                                        ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                        _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                    }
                                }
                            }
                            else
                            {
                                // When there are no data entries at all, only a mandatory control
                                // outside a data table is reported. An empty mandatory cell inside
                                // a table passes this check.
                                if (!isDataTable)
                                {
                                    if (mandatory)
                                    {
                                        string msg = $"{controlName} is required!";
                                        ErrorEventArgs errorEventArgs = new ErrorEventArgs(0, msg, msg);
                                        _errorUtilService.AddCDFErrorMessage(this, errorEventArgs, msg);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Callers that clear the CDF messages first get a result for this call alone.
            // ValidateSection does not clear them, so earlier messages still make it fail.
            return !_errorUtilService.CDFDidError();
        }

        /// <summary>
        /// Null plan or form returns false without touching the error service. When no form is
        /// found for the form-data ID, nothing is checked and the result is true. The publish
        /// option only appears in the log line.
        /// </summary>
        public bool ValidateForm(Plan plan, CustomForm customForm, PublishOption publishOption)
        {
            if (plan != null && customForm != null)
            {
                _errorUtilService.ClearCDFErrorMessages();
                bool validated = true;
                // The form-data mobile ID links this plan's entered data to the form, and the same
                // ID is passed into every control lookup in CheckControls.
                int cdfMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(plan.MobileID, customForm.ID);
                CustomForm clonedCustomForm = _customFormDataService.GetCDFForPlansByFormID(customForm.ID, cdfMobileId);
                if (clonedCustomForm != null)
                {
                    List<Control> controls = clonedCustomForm.Controls;
                    validated = CheckControls(controls, cdfMobileId);
                }

                Console.WriteLine($"PlanMobileId: {plan.MobileID}, customformId: {customForm.ID}, formDataMobileId: {cdfMobileId}, publishOption: {publishOption}, valid: {validated}");

                return validated;
            }

            return false;
        }

        /// <summary>
        /// Assessors and trainee assessors check every plan-assessor form, learners pass right away
        /// after the messages are cleared, and any other role has no forms and also gets true.
        /// </summary>
        public bool ValidateForUser(Plan plan, User user)
        {
            if (plan != null && user != null)
            {
                _errorUtilService.ClearCDFErrorMessages();
                bool validated = true;
                List<CustomForm> customForms = null;
                if (user.Role == RoleType.Assessor || user.Role == RoleType.TraineeAssessor)
                {
                    customForms = _customFormDataService.GetAllCustomFormsForPublishOption(plan, PublishOption.PlanAssessor, true);
                }
                else if (user.Role == RoleType.Learner)
                {
                    return true;
                }

                if (customForms != null)
                {
                    // The messages are cleared once before the loop, so errors from every form add
                    // up, and validated keeps only the last CheckControls result.
                    foreach (CustomForm customForm in customForms)
                    {
                        int cdfMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(plan.MobileID, customForm.ID);
                        CustomForm clonedCustomForm = _customFormDataService.GetCDFForPlansByFormID(customForm.ID, cdfMobileId);
                        if (clonedCustomForm != null)
                        {
                            List<Control> controls = clonedCustomForm.Controls;
                            validated = CheckControls(controls, cdfMobileId);
                        }
                    }
                }
                // Only this plan variant calls ShowCDFInConsole, after all the forms have been
                // checked.
                _errorUtilService.ShowCDFInConsole();
                return validated;
            }
            
            return false;
        }

        /// <summary>
        /// Works like the plan version, but the form lookup also uses the review type, and no log
        /// line is written.
        /// </summary>
        public bool ValidateForm(Review review, CustomForm customForm, PublishOption publishOption)
        {
            if (review != null && customForm != null) {
                _errorUtilService.ClearCDFErrorMessages();
                bool validated = true;
                int cdfMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(review.MobileID, customForm.ID);
                CustomForm clonedCustomForm = _customFormDataService.GetCDFForReviewsByFormID(customForm.ID, cdfMobileId, review.ReviewTypeID);
                if (clonedCustomForm != null) {
                    List<Control> controls = clonedCustomForm.Controls;
                    validated = CheckControls(controls, cdfMobileId);
                }

                return validated;
            }

            return false;
        }

        /// <summary>
        /// Each role reads the forms for its own publish option. Employers only get forms when the
        /// review has an EmployerID above 0, so for other employers, and for unlisted roles, the
        /// result is true with nothing checked.
        /// </summary>
        public bool ValidateForUser(Review review, User user)
        {
            if (review != null && user != null)
            {
                _errorUtilService.ClearCDFErrorMessages();
                bool validated = true;
                List<CustomForm> customForms = null;
                if (user.Role == RoleType.Assessor || user.Role == RoleType.TraineeAssessor)
                {
                    customForms = _customFormDataService.GetAllCustomFormsForPublishOption(review, PublishOption.ReviewAssessor);
                }
                else if (user.Role == RoleType.Learner)
                {
                    customForms = _customFormDataService.GetAllCustomFormsForPublishOption(review, PublishOption.ReviewLearner);
                }
                else if (user.Role == RoleType.Employer)
                {
                    if (review.EmployerID > 0) {
                        customForms = _customFormDataService.GetAllCustomFormsForPublishOption(review, PublishOption.ReviewEmployer);
                    }
                }

                if (customForms != null)
                {
                    foreach (CustomForm customForm in customForms)
                    {
                        int cdfMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(review.MobileID, customForm.ID);
                        CustomForm clonedCustomForm = _customFormDataService.GetCDFForReviewsByFormID(customForm.ID, cdfMobileId, review.ReviewTypeID);
                        if (clonedCustomForm != null)
                        {
                            List<Control> controls = clonedCustomForm.Controls;
                            validated = CheckControls(controls, cdfMobileId);
                        }
                    }
                }

                return validated;
            }

            return false;
        }

        /// <summary>
        /// The section's controls are fetched by the section's MobileID, the form, the form-data ID
        /// and the review type. CDF messages are not cleared here. A null section returns false.
        /// </summary>
        public bool ValidateSection(int customFormId, Control sectionControl, int formDataMobileId, int reviewTypeId)
        {
            if (sectionControl != null)
            {
                List<Control> controls = _customFormDataService.GetCDFSectionControlsForReviewsBySectionMobileID(sectionControl.MobileID, customFormId, formDataMobileId, reviewTypeId);
                Console.WriteLine($"Name: {sectionControl.Name}, TypeID: {sectionControl.ControlTypeID}, Num Controls: {controls?.Count}");
                return CheckControls(controls, formDataMobileId);
            }

            return false;
        }

        /// <summary>
        /// Adds no messages to the error service. A null list counts as not filled in.
        /// </summary>
        public bool SectionFilledIn(List<Control> controls, int formDataMobileId)
        {
            if (controls != null)
            {
                return ControlsHasData(controls, formDataMobileId);
            }

            return false;
        }

        /// <summary>
        /// Starts as true and turns false when any single-line, multi-line, multichoice or date
        /// control has an empty first entry. The loop keeps going after that. Data tables are
        /// skipped, and checkbox, attachment and other types, as well as controls with no data
        /// entries, never make the result false.
        /// </summary>
        private bool ControlsHasData(List<Control> controls, int formDataMobileId)
        {
            bool hasData = true;
            foreach (Control control in controls)
            {
                if (!control.Deleted && control.ControlTypeID != ControlType.Section && control.ControlTypeID != ControlType.Label && control.ControlTypeID != ControlType.DataTable)
                {
                    Control readOnlyControl = _customFormDataService.GetCDFControlByParentMobileID(control.ParentMobileID, formDataMobileId);
                    ControlType readOnlyControlTypeId = readOnlyControl.ControlTypeID;
                    if (control.ControlData != null && control.ControlData.Count > 0)
                    {
                        ControlData controlData = control.ControlData[0];
                        if (control.ControlTypeID == ControlType.SingleLine || control.ControlTypeID == ControlType.MultiLine)
                        {
                            // This is true only for null or "" text, so whitespace-only text such
                            // as "  " counts as filled.
                            if (string.IsNullOrEmpty(controlData.Data) && string.IsNullOrWhiteSpace(controlData.Data))
                            {
                                hasData = false;
                            }
                        }
                        else if (control.ControlTypeID == ControlType.Checkbox || control.ControlTypeID == ControlType.Attachment)
                        {
                            
                        }
                        else if (control.ControlTypeID == ControlType.MultiChoice)
                        {
                            // A null DataItems list counts as filled, and only an empty list makes
                            // the result false.
                            if (controlData.DataItems != null)
                            {
                                if (controlData.DataItems.Count == 0)
                                {
                                    hasData = false;
                                }
                                else
                                {
                                    var multiChoiceOption = control.ControlItems.Find(c => c.OptionID == controlData.DataItems[0].OptionID);
                                }
                            }
                        }
                        else if (control.ControlTypeID == ControlType.Date)
                        {
                            if (string.IsNullOrEmpty(controlData.Data) && string.IsNullOrWhiteSpace(controlData.Data))
                            {
                                hasData = false;
                            }
                        }
                    }
                }
            }

            return hasData;
        }

        /// <summary>
        /// Changes the control that is passed in and returns that same instance. A null or deleted
        /// control is returned unchanged. Otherwise it makes sure the list exists and adds a blank
        /// entry when no entry is found for the selected row.
        /// </summary>
        public Control CheckControlDataExists(Control control, int formDataMobileId)
        {
            if (control != null && !control.Deleted)
            {
                ControlData selectedControlData = null;
                if (control.ControlData == null)
                {
                    control.ControlData = new List<ControlData>();
                }

                selectedControlData = _customFormDataService.GetControlDataByRowSelected(control);
                // The list cannot be null after the step above, so this is true when the list is
                // empty or the lookup found nothing for the selected row. For example, with
                // CDF_RowSelected 2 and entries only for row 1, an entry for row 2 is added.
                bool create = control.ControlData == null || (control.ControlData != null && control.ControlData.Count == 0 || selectedControlData == null);
                if (create)
                {
                    // The new entry uses ID and MobileID 0 and exists only in memory until it is
                    // saved, for example by InsertUpdateSingleControlData. Its row position comes
                    // from the row the app state holds as selected.
                    ControlData newControlData = new ControlData
                    {
                        ControlID = control.ID,
                        ControlMobileID = control.MobileID,
                        Data = "",
                        DataItems = new List<ControlDataItem>(),
                        FormDataMobileID = formDataMobileId,
                        ID = 0,
                        MobileID = 0,
                        RowPosition = _appStateHolder.CDF_RowSelected
                    };

                    control.ControlData.Add(newControlData);
                }
            }

            return control;
        }

        /// <summary>
        /// First makes sure the selected row has an entry, then looks it up again so the text goes
        /// into the stored entry. When the lookup finds nothing, as can happen for a deleted
        /// control, nothing is saved.
        /// </summary>
        public void InsertUpdateSingleControlData(int formDataMobileId, Control control, string data, FeatureType featureType)
        {
            control = CheckControlDataExists(control, formDataMobileId);
            ControlData controlData = _customFormDataService.GetControlDataByRowSelected(control);
            if (controlData != null)
            {
                controlData.Data = data;
                _customFormDataDataService.InsertUpdateSingleControlData(formDataMobileId, controlData, featureType);
            }
        }
    }
}
