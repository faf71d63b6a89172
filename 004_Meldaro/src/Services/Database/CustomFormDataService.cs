using Meldaro.Enums;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Models.Database;
using Meldaro.Api;
using SQLite;
using SQLiteNetExtensions.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Services.Database
{
    public class CustomFormDataService : ICustomFormDataService
    {
        private readonly IDatabaseConnectionService _connection;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IEvidenceDataService _evidenceDataService;

        private TableQuery<CustomForm> CustomForm { get => _connection.DbMain.CustomForm; }
        private TableQuery<Control> Control { get => _connection.DbMain.Control; }
        private TableQuery<ControlData> ControlData { get => _connection.DbMain.ControlData; }
        private TableQuery<ControlItem> ControlItem { get => _connection.DbMain.ControlItem; }
        private TableQuery<ControlDataItem> ControlDataItem { get => _connection.DbMain.ControlDataItem; }
        private TableQuery<ControlSetting> ControlSetting { get => _connection.DbMain.ControlSetting; }
        private TableQuery<ReviewFormData> ReviewFormData { get => _connection.DbMain.ReviewFormData; }
        private TableQuery<PlanFormData> PlanFormData { get => _connection.DbMain.PlanFormData; }
        private TableQuery<ControlDataEvidence> ControlDataEvidence { get => _connection.DbMain.ControlDataEvidence; }
        private TableQuery<Evidence> Evidence { get => _connection.DbMain.Evidence; }
        private TableQuery<UserCustomForms> UserCustomForms { get => _connection.DbMain.UserCustomForms; }
        private TableQuery<FormData> FormData { get => _connection.DbMain.FormData; }
        private TableQuery<ReviewForm> ReviewForm { get => _connection.DbMain.ReviewForm; }
        private TableQuery<PlanForm> PlanForm { get => _connection.DbMain.PlanForm; }
        private TableQuery<CustomFormAllowedReviewType> CustomFormAllowedReviewType { get => _connection.DbMain.CustomFormAllowedReviewType; }
        private TableQuery<ControlAllowedReviewType> ControlAllowedReviewType { get => _connection.DbMain.ControlAllowedReviewType; }
        private TableQuery<PlanTemplateForm> PlanTemplateForm { get => _connection.DbMain.PlanTemplateForm; }
        private TableQuery<PlanTemplateFormData> PlanTemplateFormData { get => _connection.DbMain.PlanTemplateFormData; }

        public CustomFormDataService(IDatabaseConnectionService connection, IAppStateHolder appStateHolder, IEvidenceDataService evidenceDataService)
        {
            _connection = connection;
            _appStateHolder = appStateHolder;
            _evidenceDataService = evidenceDataService;
        }

        private void InsertUpdateCustomFormReviewTypeIDs(int customFormId, List<int> allowedReviewTypeIDs)
        {
            // delete all first; could be only a few entries, but could be lost data
            CustomFormAllowedReviewType.Delete(f => f.CustomFormID == customFormId);

            foreach (var allowedReviewTypeID in allowedReviewTypeIDs)
            {
                if (allowedReviewTypeID > 0)
                {
                    // were only doing inserts because we've just deleted.
                    // + different server IDs so this "is" OK.
                    var item = new CustomFormAllowedReviewType { CustomFormID = customFormId, AllowedReviewTypeID = allowedReviewTypeID };
                    _connection.DbMain.Insert(item);
                }
            }
        }

        private bool CheckCustomFormIDExists(int formId)
        {
            if (formId > 0)
            {
                // IDs of 0 or less are treated as new, so they always take the insert path.
                var res = _connection.DbMain.CustomForm.FirstOrDefault(f => f.ID == formId);
                return (res != null && res.ID > 0);
            }
            return false;
        }

        public void InsertUpdateCustomForms(List<CustomForm> customForms)
        {
            if (customForms != null)
            {
                foreach (var item in customForms)
                {
                    if (item != null)
                    {
                        // Forms are matched by server ID: an existing row is updated, anything
                        // else is inserted. Null entries in the list are skipped.
                        if (CheckCustomFormIDExists(item.ID))
                        {
                            Update(item);
                        }
                        else
                        {
                            Insert(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The form row is written before its controls and review types, and the children are
        /// linked by customForm.ID, so that ID must already be the server's.
        /// </summary>
        private void Insert(CustomForm customForm)
        {
            _connection.DbMain.Insert(customForm);

            if (customForm.Controls != null && customForm.Controls.Count > 0)
            {
                InsertUpdateControls(customForm.ID, customForm.Controls);
            }

            if (customForm.AllowedReviewTypeIDs != null && customForm.AllowedReviewTypeIDs.Count > 0)
            {
                InsertUpdateCustomFormReviewTypeIDs(customForm.ID, customForm.AllowedReviewTypeIDs);
            }
        }

        private void Update(CustomForm customForm)
        {
            // Update matches the stored row by primary key, so the same form and its children are
            // refreshed in place.
            _connection.DbMain.Update(customForm);

            if (customForm.Controls != null && customForm.Controls.Count > 0)
            {
                InsertUpdateControls(customForm.ID, customForm.Controls);
            }

            if (customForm.AllowedReviewTypeIDs != null && customForm.AllowedReviewTypeIDs.Count > 0)
            {
                InsertUpdateCustomFormReviewTypeIDs(customForm.ID, customForm.AllowedReviewTypeIDs);
            }
        }

        private bool CheckControlIDExists(int customFormID, Control control)
        {
            if (control.ID > 0)
            {
                var res = _connection.DbMain.Control.FirstOrDefault(cd => cd.CustomFormID == customFormID && cd.ID == control.ID);
                if (res != null)
                {
                    // The incoming control comes from the server without the local MobileID;
                    // copying it from the stored row lets Update match the existing record instead
                    // of a zero key.
                    control.MobileID = res.MobileID; // make sure server ID is actually in mobile ID
                    return true;
                }
            }
            return false;
        }

        private void InsertControlReviewTypes(int controlId, List<int> controlAllowedReviewTypes)
        {
            // delete all first; could be only a few entries, but could be lost data
            ControlAllowedReviewType.Delete(f => f.ControlID == controlId);

            foreach (var reviewTypeId in controlAllowedReviewTypes)
            {
                // were only doing inserts because we've just deleted.
                var item = new ControlAllowedReviewType { ControlID = controlId, AllowedReviewTypeID = reviewTypeId };
                _connection.DbMain.Insert(item);
            }
        }

        private void InsertUpdateControls(int customFormID, List<Control> controls)
        {
            foreach (var control in controls)
            {
                if (control != null)
                {
                    // Every control is tied to the form it arrived with, whatever CustomFormID it
                    // carried, so later queries by form ID find it.
                    control.CustomFormID = customFormID; // link

                    // really just clutching at straws, and trying to solve issues with ParentId 
                    // never get populated in database.....
                    if (control.ParentID > 0)
                    {
                        var parentControl = _connection.DbMain.Control.FirstOrDefault(c => c.ID == control.ParentID);
                        control.ParentMobileID = parentControl?.MobileID ?? 0;
                    }

                    // This runs after ParentMobileID is set, so the insert or update stores the
                    // parent link. CheckControlIDExists also copies the stored MobileID onto the
                    // control, so the update targets the existing row and the settings and items
                    // below are keyed to the same MobileID.
                    if (CheckControlIDExists(customFormID, control))
                    {
                        UpdateControl(control);
                    }
                    else
                    {
                        InsertControl(control);
                    }

                    // Settings and items are written after the control row, so control.MobileID is
                    // already set from the insert or from the existing row when they are keyed to
                    // it.
                    if (control.ControlSettings != null && control.ControlSettings.Count > 0)
                    {
                        // An empty or null settings list skips this call, so settings already
                        // stored for the control are kept rather than cleared.
                        InsertUpdateControlSetting(control.MobileID, control.ID, control.ControlSettings);
                    }

                    if (control.ControlItems != null && control.ControlItems.Count > 0)
                    {
                        InsertUpdateControlItems(control.MobileID, control.ID, control.ControlItems);
                    }

                    if (control.AllowedReviewTypeIDs != null && control.AllowedReviewTypeIDs.Count > 0)
                    {
                        InsertControlReviewTypes(control.ID, control.AllowedReviewTypeIDs);
                    }
                }
            }
        }

        private void InsertControl(Control control)
        {
            _connection.DbMain.Insert(control);
        }

        private void UpdateControl(Control control)
        {
            _connection.DbMain.Update(control);
        }

        private void InsertUpdateControlSetting(int controlMobileID, int controlID, List<ControlSetting> controlSettings)
        {
            // must check for and delete setting that already exists ...
            ControlSetting.Delete(f => f.ControlID == controlID);

            foreach (var setting in controlSettings)
            {
                if (setting != null)
                {
                    setting.ControlMobileID = controlMobileID;
                    setting.ControlID = controlID;
                    InsertControlSetting(setting);
                }
            }
        }

        private void InsertControlSetting(ControlSetting controlSetting)
        {
            _connection.DbMain.Insert(controlSetting);
        }

        private void InsertUpdateControlItems(int controlMobileID, int controlID, List<ControlItem> controlItems)
        {
            // must check for and delete items that already exists ...
            ControlItem.Delete(f => f.ControlID == controlID);

            foreach (var item in controlItems)
            {
                if (item != null)
                {
                    item.ControlMobileID = controlMobileID;
                    // This resolves to the ControlItem overload below, which inserts into the item
                    // table, not the settings table.
                    InsertControlSetting(item);
                }
            }
        }

        private void InsertControlSetting(ControlItem controlItem)
        {
            _connection.DbMain.Insert(controlItem);
        }

        List<ControlItem> GetControlItemByMobileID(int mobileId)
        {
            // The organisation ID is read but takes no part in the query; the read still requires
            // LoggedInUser to be set.
            var res = _appStateHolder.LoggedInUser.OrganisationID;
            return ControlItem.Where(c => c.ControlMobileID == mobileId).ToList();
        }

        List<ControlSetting> GetControlSettingByMobileID(int mobileId)
        {
            var res = _appStateHolder.LoggedInUser.OrganisationID;
            return ControlSetting.Where(c => c.ControlMobileID == mobileId).ToList();
        }

        private List<ControlDataItem> GetControlDataItemsByMobileID(int mobileId)
        {
            return ControlDataItem.Where(c => c.ControlDataMobileID == mobileId).ToList();
        }

        private List<ControlData> GetControlDataByControlMobileID(int controlMobileId, int formDataMobileId)
        {
            var controlData = ControlData
                .Where(c => c.ControlMobileID == controlMobileId && c.FormDataMobileID == formDataMobileId)
                    .ToList();
            foreach (var cd in controlData)
            {
                // Each link row adds one evidence item, looked up with trashed items excluded;
                // Attachments stays null when the value has no links.
                var attachments = ControlDataEvidence.Where(c => c.ControlDataMobileID == cd.MobileID).ToList();
                foreach(var attachment in attachments)
                {
                    if(cd.Attachments==null)
                    {
                        cd.Attachments = new List<Evidence>();
                    }
                    var evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(attachment.EvidenceMobileID);
                    cd.Attachments.Add(evidence);
                }
            }
            return controlData;
        }

        public int GetFormDataMobileIdByCustomFormIDForReview(int reviewMobileId, int formId)
        {
            var allowedFormIds = ReviewForm
                .Where(rf => rf.ReviewMobileID == reviewMobileId)
                    .Select(x => x.CustomFormID).ToList();
            var reviewFormDatas = ReviewFormData
                .Where(rf => rf.ReviewMobileID == reviewMobileId)
                    .Select(x => x.FormDataMobileID).ToList();

            // Returns the first form instance of this form among those linked to the review, or 0
            // when none is linked. Callers use 0 to mean no entered data.
            var formData = FormData
                .Where(rf => rf.CustomFormID == formId)
                    .Where(x => reviewFormDatas.Contains(x.MobileID)).ToList();
                    
            if (formData != null && formData.Count > 0)
            {
                return formData[0].MobileID;
            }

            return 0;
        }

        public int GetFormDataMobileIdByCustomFormIDForPlan(int planMobileId, int formId)
        {
            var planFormDatas = PlanFormData
                .Where(rf => rf.PlanMobileID == planMobileId)
                    .Select(x => x.FormDataMobileID).ToList();

            // Same lookup as for reviews, through the plan's form-data links: the first match wins
            // and 0 means none.
            var formData = FormData
                .Where(rf => rf.CustomFormID == formId)
                    .Where(x => planFormDatas.Contains(x.MobileID)).ToList();

            if (formData != null && formData.Count > 0)
            {
                return formData[0].MobileID;
            }

            return 0;
        }

        /// <summary>
        /// Requires planTemplateId and its corresponding formId.
        /// 
        /// Obtains the PlanTemplateForms information which contains all CDFs (we can got
        /// the ids here) that have been filled in for the planTemplate with planTemplateId.
        /// 
        /// Obtains the PlanTemplateFormDatas information which contains the mobile ids which
        /// are used by the FormDatas relevant for the planTemplate with planTemplateId.
        /// 
        /// These ids are used to get all the FormDatas further below.
        /// 
        /// Note that the search to FormData uses the id from planTemplateFormData.
        /// 
        /// Gets a particular customFormData item based upon its mobile ID, if the
        /// customFormData with that mobile id is in the FormDatas.
        /// 
        /// The FormData table provides the information about which forms have CDF values filled in
        /// and entered into the customFormData table.
        /// 
        /// Recall that a form holds controls.  The controls hold the CDF form data
        /// as the "values" these are the ones we need.  And as they are children of forms they need the
        /// appropriate form id.
        /// 
        /// We take this id returned, which logically identifies the CDF form associated with planTemplateId, 
        /// and then return the customFormData for showing all its controls and values.
        /// </summary>
        /// <param name="planTemplateId"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        public int GetFormDataMobileIdByTemplateID(int planTemplateId, int formId)
        {
            var allowedFormIds = PlanTemplateForm
                .Where(rf => rf.PlanTemplateID == planTemplateId)
                    .Select(x => x.CustomFormID).ToList();
            var planTemplateFormDatas = PlanTemplateFormData
                .Where(rf => rf.PlanTemplateID == planTemplateId)
                    .Select(x => x.FormDataMobileID).ToList();

            // The form-data mobile IDs come from PlanTemplateFormData. FormData is then narrowed
            // to the requested form; the first match wins and 0 means none.
            var formData = FormData
                .Where(rf => rf.CustomFormID == formId)
                .Where(x => planTemplateFormDatas.Contains(x.MobileID)).ToList();

            if (formData != null && formData.Count > 0)
            {
                return formData[0].MobileID;
            }

            return 0;
        }

        /// <summary>
        /// FormData is a singular instance of the form that contains values.
        /// Using the formData mobile id, get the particular control instance which will then also hold the values.
        /// 
        /// Note: we do not seem to need the custom form id to get the control from the mobile id.
        /// The control itself will have a property for the custom form id, instance which will be used later on in
        /// the processing.  
        /// 
        /// Recall Control is a "template" form for each value, while ControlData is the "instance" of that value.
        /// So when the control is retrieved below, we attach its data children, which then holds its value(s) ... the point of
        /// this feature in the first place.
        /// 
        /// </summary>
        /// <param name="mobileId"></param>
        /// <param name="formDataMobileId"></param>
        /// <returns></returns>
        public Control GetControlByMobileID(int mobileId, int formDataMobileId)
        {
            // Children are always attached here, even when formDataMobileId is 0; the review and
            // plan variants below skip that step for non-positive IDs.
            var control = _connection.DbMain.Control.FirstOrDefault(cd => cd.MobileID == mobileId);
            if (control != null)
            {
                AttachChildrenToControl(formDataMobileId, control);
                return control;
            }

            return null;
        }

        public ControlData GetControlDataByRowSelected(Control control)
        {
            if ((control != null) && (control.ControlData != null) && (control.ControlData.Count > 0))
            {
                Console.WriteLine(String.Format($"GetControlDataByRowSelected: Id: {control.ID}, count: {control.ControlData.Count}"));
                // Selects the value row for the table row currently picked in app state; null when
                // no row has that position.
                return control.ControlData.Where(c => c.RowPosition == _appStateHolder.CDF_RowSelected).FirstOrDefault();
            }
            else
            {
                Console.WriteLine(String.Format($"GetControlDataByRowSelected: returniung null"));
                return null;
            }
        }

        public Control GetReviewControlByMobileID(int reviewMobileId, int mobileId, int formDataMobileId)
        {
            var control = Control.FirstOrDefault(c => c.MobileID == mobileId);
            // Without a positive form-data ID, the control is returned bare, with no settings,
            // items or values loaded.
            if (control != null && formDataMobileId > 0)
            {
                AttachChildrenToControl(formDataMobileId, control);
            }
            return control;
        }

        public Control GetPlanControlByMobileID(int planMobileId, int mobileId, int formDataMobileId)
        {
            var control = Control.FirstOrDefault(c => c.MobileID == mobileId);
            if (control != null && formDataMobileId > 0)
            {
                AttachChildrenToControl(formDataMobileId, control);
            }
            return control;
        }

        private Control AttachChildrenToControl(int formDataMobileId, Control control)
        {
            control.ControlSettings = GetControlSettingByMobileID(control.MobileID);
            control.ControlItems = GetControlItemByMobileID(control.MobileID);
            // ControlData is filtered by both the control's MobileID and formDataMobileId, so the
            // same control template yields only the values entered in one form instance; a
            // formDataMobileId of 0 matches only rows stored with FormDataMobileID 0.
            control.ControlData = GetControlDataByControlMobileID(control.MobileID, formDataMobileId);
            if (control.ControlData != null && control.ControlData.Count > 0)
            {
                foreach (var cd in control.ControlData)
                {
                    // Rows with ControlMobileID 0 are given the owning control's MobileID in
                    // memory only; nothing here writes that back to the database.
                    if (cd.ControlMobileID == 0)
                    {
                        cd.ControlMobileID = control.MobileID;
                    }
                    cd.DataItems = GetControlDataItemsByMobileID(cd.MobileID);

                    var attachments = ControlDataEvidence.Where(e => e.ControlDataMobileID == cd.MobileID).ToList();
                    if (attachments.Count > 0)
                    {
                        cd.Attachments = new List<Evidence>();
                    }
                    foreach (var controlDataEvidence in attachments)
                    {
                        // The list is rebuilt from the links, one untrashed evidence item per link,
                        // rather than appended to the list built earlier by GetControlDataByControlMobileID.
                        var evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(controlDataEvidence.EvidenceMobileID);
                        if (evidence != null)
                        {
                            cd.Attachments.Add(evidence);
                        }
                    }
                }
            }
            return control;
        }

        private List<Control> AttachChildrenToControls(int formDataMobileId, List<Control> controls)
        {
            foreach (var control in controls)
            {
                AttachChildrenToControl(formDataMobileId, control);
            }

            return controls;
        }

        private List<Control> GetCDFControlsByFormID(int formId, int formDataMobileId)
        {
            // formDataMobileId is not used for filtering here; callers attach values separately.
            // Controls come back in their Order value.
            var controls = Control.Where(c => c.CustomFormID == formId)
                .OrderBy(o => o.Order).ToList();
            return controls;
        }

        /// <summary>
        /// Returns the title of the custom form with the given id, or an empty string if no such form exists.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="formDataMobileId"></param>
        /// <returns></returns>
        public string GetCDFTitleByFormID(int id, int formDataMobileId)
        {
            var customForm = CustomForm.FirstOrDefault(c => c.ID == id);
            if (customForm == null)
            {
                // A missing form gives an empty title rather than null, so callers can show it
                // directly.
                return "";
            }

            return customForm.Title;
        }

        public CustomForm GetCDFForReviewsByFormID(int id, int formDataMobileId, int reviewTypeId)
        {
            // A form qualifies when it is open to all review types or listed for this review type;
            // otherwise null is returned even if the ID exists.
            var customDataFormsAllowed = CustomFormAllowedReviewType.Where(rt => rt.AllowedReviewTypeID == reviewTypeId).Select(x => x.CustomFormID);
            var customForm = CustomForm.FirstOrDefault(c => c.ID == id && (c.IsAvailableToAllReviewTypes || customDataFormsAllowed.Contains(c.ID)));

            if (customForm != null)
            {
                customForm.Controls = GetCDFControlsByFormID(customForm.ID, formDataMobileId);
                AttachChildrenToControls(formDataMobileId, customForm.Controls);
            }
            return customForm;
        }

        public CustomForm GetCDFForPlansByFormID(int id, int formDataMobileId)
        {
            var customForm = CustomForm.FirstOrDefault(c => c.ID == id);

            if (customForm != null)
            {
                customForm.Controls = GetCDFControlsByFormID(customForm.ID, formDataMobileId);
                AttachChildrenToControls(formDataMobileId, customForm.Controls);
            }
            return customForm;
        }

        public List<Control> GetCDFSectionsForReviewsByFormID(int formId, int formDataMobileId, int reviewTypeId)
        {
            var controlIdAllowed = ControlAllowedReviewType.Where(rt => rt.AllowedReviewTypeID == reviewTypeId).Select(x => x.ControlID);
            // Sections are filtered by review type per control, using the control's server ID
            // against ControlAllowedReviewType.
            var sections = GetCDFControlsByFormID(formId, formDataMobileId).Where(c => c.ControlTypeID == ControlType.Section)
                .Where(c => (c.IsAvailableToAllReviewTypes || controlIdAllowed.Contains(c.ID))).OrderBy(o => o.Order).ToList();

            AttachChildrenToControls(formDataMobileId, sections);
            return sections;
        }

        public List<Control> GetCDFSectionsForPlansByFormID(int formId, int formDataMobileId)
        {
            var sections = GetCDFControlsByFormID(formId, formDataMobileId).Where(c => c.ControlTypeID == ControlType.Section)
                .OrderBy(o => o.ID).ToList();

            AttachChildrenToControls(formDataMobileId, sections);
            return sections;
        }

        public List<Control> GetCDFControlsByParentMobileID(int parentMobileID, int formDataMobileId)
        {
            var controls = Control.Where(c => c.ParentMobileID == parentMobileID)
                .OrderBy(o => o.Order).ToList();

            AttachChildrenToControls(formDataMobileId, controls);

            return controls;
        }

        public List<Control> GetCDFSectionControlsForReviewsBySectionMobileID(int sectionMobileID, int customFormId, int formDataMobileId, int reviewTypeId)
        {
            // The allowed list is built but not used in the filter below.
            var controlIdAllowed = ControlAllowedReviewType.Where(rt => rt.AllowedReviewTypeID == reviewTypeId).Select(x => x.ControlID).ToList();
            // Children of DataTable controls, their column headers, are fetched through the parent
            // link and appended after the ordered section controls, so headers always come last.
            var sectionControls = GetCDFControlsByFormID(customFormId, formDataMobileId).Where(c => c.ParentMobileID == sectionMobileID)
                .OrderBy(o => o.Order).ToList();

            // Collect header items
            var headerItems = new List<Control>();
            foreach (var c in sectionControls)
            {
                if (c != null && c.ControlTypeID == ControlType.DataTable)
                {
                    var headers = GetCDFControlsByParentMobileID(c.MobileID, formDataMobileId);
                    if (headers != null && headers.Count > 0)
                    {
                        headerItems.AddRange(headers);
                    }
                }
            }
            
            // Header controls already had children attached inside GetCDFControlsByParentMobileID;
            // this call loads them a second time.
            sectionControls.AddRange(headerItems);
            AttachChildrenToControls(formDataMobileId, sectionControls);
            return sectionControls;
        }

        public List<Control> GetCDFSectionControlsForPlansBySectionMobileID(int sectionMobileID, int customFormId, int formDataMobileId)
        {
            var sectionControls = GetCDFControlsByFormID(customFormId, formDataMobileId).Where(c => c.ParentMobileID == sectionMobileID)
                .OrderBy(o => o.Order).ToList();

            // Collect header items
            var headerItems = new List<Control>();
            foreach (var c in sectionControls)
            {
                if (c != null && c.ControlTypeID == ControlType.DataTable)
                {
                    var headers = GetCDFControlsByParentMobileID(c.MobileID, formDataMobileId);
                    if (headers != null && headers.Count > 0)
                    {
                        headerItems.AddRange(headers);
                    }
                }
            }

            sectionControls.AddRange(headerItems);
            AttachChildrenToControls(formDataMobileId, sectionControls);
            return sectionControls;
        }

        public Control GetCDFControlByParentMobileID(int parentMobileID, int formDataMobileId)
        {
            // The lookup is by the control's own MobileID, so this returns the parent itself with
            // its children attached, or null.
            var control = Control.FirstOrDefault(c => c.MobileID == parentMobileID);
            if (control != null)
            {
                return AttachChildrenToControl(formDataMobileId, control);
            }

            return control;
        }

        public List<CustomForm> GetAssignedCustomForms(Review review)
        {
            // The review-type filter built here is not applied below;
            // GetAllCustomFormsForPublishOption applies it.
            var assignedIds = CustomFormAllowedReviewType.Where(rt => rt.AllowedReviewTypeID == review.ReviewTypeID).Select(c => c.CustomFormID);

            int userId = review.LearnerID;       // value should come from a learner
            var res = _appStateHolder.LoggedInUser.OrganisationID;
            // Forms must be assigned to the review's learner, be published and have one of the
            // three review publish options.
            var assigned = UserCustomForms
                .Where(ucf => ucf.UserID == userId)
                    .Select(x => x.CustomFormID).ToList();

            var cdfs = CustomForm
                .Where(c => c.IsPublished == true)
                    .Where(po => (
                     po.PublishOptionID == PublishOption.ReviewAssessor
                    || po.PublishOptionID == PublishOption.ReviewLearner
                     || po.PublishOptionID == PublishOption.ReviewEmployer
                    ))
                 .Where(t => assigned.Contains(t.ID))
                    .ToList();

            return cdfs;
        }

        public List<CustomForm> GetAssignedCustomForms(Plan plan)
        {
            int userId = plan.LearnerID;       // value should come from a learner
            var assigned = UserCustomForms
                .Where(p => p.UserID == userId)
                    .Select(x => x.CustomFormID).ToList();

            // The plan's own form links are only counted for the log line; the result depends on
            // learner assignment alone.
            var planForms = PlanForm
                .Where(p => p.PlanMobileID == plan.MobileID)
                    .Select(x => x.CustomFormID).ToList();
            var cdfs = CustomForm
                .Where(po => (po.PublishOptionID == PublishOption.PlanAssessor))
                .Where(c => c.IsPublished == true)
                .Where(t => assigned.Contains(t.ID))
                .ToList();

            Console.WriteLine($"Plans CDF: assigned:{assigned.Count}, planforms:{planForms.Count}, customForms {cdfs.Count}");

            return cdfs;
        }

        public List<CustomForm> GetAssignedCustomForms(PlanTemplate planTemplate)
        {
            // Plan template forms are not filtered by IsPublished, unlike the plan and review
            // versions.
            var assigned = PlanTemplateForm
                .Where(ucf => ucf.PlanTemplateID == planTemplate.ID)
                    .Select(x => x.CustomFormID);

            var cdfs = CustomForm
                .Where(po => (po.PublishOptionID == PublishOption.PlanAssessor))
                .Where(t => assigned.Contains(t.ID))
                .ToList();


            return cdfs;
        }

        public List<CustomForm> GetAllCustomFormsForPublishOption(Review review, PublishOption publishOption)
        {
            // A null review returns null, and callers that AddRange it would throw;
            // GetCustomFormsForReviews also reads review.EmployerID.
            if (review != null)
            {
                int reviewTypeId = review.ReviewTypeID;
                var customDataFormsAllowed = CustomFormAllowedReviewType.Where(rt => rt.AllowedReviewTypeID == reviewTypeId).Select(c => c.CustomFormID);
                var assignedCustomForms = GetAssignedCustomForms(review).Where(c => c.PublishOptionID == publishOption).Where(c => (c.IsAvailableToAllReviewTypes || customDataFormsAllowed.Contains(c.ID))).ToList();
                return assignedCustomForms;
            }
            return null;
        }

        public List<CustomForm> GetAllCustomFormsForPublishOption(Plan plan, PublishOption publishOption, bool published)
        {
            var assignedCustomForms = GetAssignedCustomForms(plan)
                .Where(c => c.PublishOptionID == publishOption)
                .Where(d => d.IsPublished == published)
                .ToList();
            return assignedCustomForms;
        }

        /// <summary>
        /// Obtains all CDFs that meet the following criteria:
        /// * Must be in the user's assigned CDFs (typically this means an organisation's or contractor's org). This also
        ///   implies the CDFs are published as well.
        /// * The CDF must have a publish option that is for review assessor, or review leaner (learner or apprentice in the
        ///   web app), or review employer.
        ///   
        ///   For top-level top-level modal, only the learner form should be appearing since it's an apprentice clicking.
        ///   For the in-review pages, all three forms can include both employer and assessor review.
        /// * Expects the eonly forms are those for the review provided.  This is needed because the custom forms are different
        ///   for each review type, and thus only those allowed should appear for <i>each</i> review modal.
        /// </summary>
        /// <param name="review">The review needed to filter assigned CDFs by for allowable forms for each type of review.</param>
        /// <returns></returns>
        public List<CustomForm> GetCustomFormsForReviews(Review review)
        {
            var customForms = new List<CustomForm>();

            customForms.AddRange(GetAllCustomFormsForPublishOption(review, PublishOption.ReviewAssessor));
            customForms.AddRange(GetAllCustomFormsForPublishOption(review, PublishOption.ReviewLearner));
            // Employer forms are added only when the review has an employer, so a review with
            // EmployerID 0 shows just assessor and learner forms.
            if (review.EmployerID > 0)
            {
                customForms.AddRange(GetAllCustomFormsForPublishOption(review, PublishOption.ReviewEmployer)); 
            }

            return customForms;
        }

        /// <summary>
        /// Simply returns a boolean indicating whether any CDFs are available in the CDFs assigned to this review so the add-on button 
        /// can be activated or not.
        /// </summary>
        /// <param name="review"></param>
        /// <returns></returns>
        public bool CDFAvailableForReviews(Review review)
        {
            var cdfs = GetCustomFormsForReviews(review);
            // True when at least one form passes the publish option, learner-assignment and
            // review-type filters.
            return (cdfs != null && cdfs.Count > 0);
        }

        public List<CustomForm> GetCustomFormsForPlans(Plan plan)
        {
            var customForms = new List<CustomForm>();
            // Only published plan-assessor forms count; the same publishing check is applied
            // twice, here and in GetAssignedCustomForms.
            customForms.AddRange(GetAllCustomFormsForPublishOption(plan, PublishOption.PlanAssessor, true));
            return customForms;
        }

        public bool CDFAvailableForPlans(Plan plan)
        {
            var cdfs = GetCustomFormsForPlans(plan);
            return (cdfs != null && cdfs.Count > 0);
        }
    }
}
