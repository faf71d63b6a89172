/*
 * Stores and reads the answers entered into custom forms for reviews, plans and plan templates in
 * the local SQLite database, and shapes them for upload. Link tables tie each owner to the custom
 * form ids it uses and to FormData rows. Each FormData row owns ControlData rows, one per control
 * and row position, and these own ControlDataItem rows and ControlDataEvidence links. Every write
 * ends in InsertUpdateControlData, which resolves keys, chooses update or insert, replaces data
 * items and relinks attachments; the create and parse methods first store the FormData and link
 * rows it needs. The upload builders walk sections and controls fetched through the custom form
 * service and turn the stored rows into upload objects.
 */
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
    /// <summary>
    /// Holds no state of its own beyond the injected services, so every read and write goes
    /// straight through the DbMain connection.
    /// </summary>
    public class CustomFormDataDataService : ICustomFormDataDataService
    {
        #region - FIELDS -

        /// <summary>
        /// Each table property re-reads its table from _connection.DbMain on every access, so
        /// queries and deletes made through it always reach whatever main database the connection
        /// service exposes at that moment.
        /// </summary>
        private SQLite.TableQuery<ControlDataEvidence> ControlDataEvidence => _connection.DbMain.ControlDataEvidence;
        private SQLite.TableQuery<ControlDataItem> ControlDataItem => _connection.DbMain.ControlDataItem;
        /// <summary>
        /// FormData rows are the per-owner instance of a custom form; ControlData rows refer to
        /// them through FormDataMobileID, which is the key most methods below pass around.
        /// </summary>
        private SQLite.TableQuery<Models.Database.FormData> FormData => _connection.DbMain.FormData;
        private SQLite.TableQuery<ReviewForm> ReviewForm => _connection.DbMain.ReviewForm;

        private SQLite.TableQuery<PlanForm> PlanForm => _connection.DbMain.PlanForm;

        private SQLite.TableQuery<PlanTemplateForm> PlanTemplateForm => _connection.DbMain.PlanTemplateForm;
        /// <summary>
        /// ReviewFormData, PlanFormData and PlanTemplateFormData link an owner to its FormData
        /// rows, while ReviewForm, PlanForm and PlanTemplateForm only record which custom form ids
        /// the owner uses.
        /// </summary>
        private SQLite.TableQuery<ReviewFormData> ReviewFormData => _connection.DbMain.ReviewFormData;
        private SQLite.TableQuery<PlanFormData> PlanFormData => _connection.DbMain.PlanFormData;
        private SQLite.TableQuery<PlanTemplateFormData> PlanTemplateFormData => _connection.DbMain.PlanTemplateFormData;
        private readonly IDatabaseConnectionService _connection;
        /// <summary>
        /// Supplies the logged-in user and CDF_RowSelected, the row position that CreateControlData
        /// gives to new entries.
        /// </summary>
        private readonly Models.Models.Interfaces.IAppStateHolder _appStateHolder;
        /// <summary>
        /// Supplies form definitions (assigned forms, sections and controls with their loaded
        /// ControlData), which this class reads but never stores itself.
        /// </summary>
        private readonly ICustomFormDataService _customFormDataService;
        /// <summary>
        /// Saves attachment evidence and looks up the evidence linked to a ControlData row for the
        /// evidence upload lists.
        /// </summary>
        private readonly IEvidenceDataService _evidenceDataService;

        #endregion - FIELDS -

        #region - CONSTRUCTORS -

        /// <summary>
        /// Dependencies are stored as given with no null checks, so a missing service only fails
        /// when a method first uses it.
        /// </summary>
        public CustomFormDataDataService(IDatabaseConnectionService connection,
                                        Models.Models.Interfaces.IAppStateHolder appStateHolder,
                                        ICustomFormDataService customFormDataService,
                                        IEvidenceDataService evidenceDataService)
        {
            _connection = connection;
            _appStateHolder = appStateHolder;
            _customFormDataService = customFormDataService;
            _evidenceDataService = evidenceDataService;
        }



        #endregion - CONSTRUCTORS -

        #region - METHODS -

        #region - INSERT -

        /// <summary>
        ///  Inserts the custom forms to be used for a review
        /// </summary>
        /// 
        /// <param name="reviewMobileId">The review mobile id</param>
        /// 
        /// <param name="customFormIds">A list of custom form ids</param>
        /// 
        /// <remarks>
        /// This method will:
        /// - Delete all custom form data assigned to the review
        /// - Insert the custom form data assigned to the review
        /// </remarks>
        /// 
        public void InsertReviewCustomFormIDs(int reviewMobileId, List<int> customFormIds)
        {
            //before inserting delete any existing ones
            ReviewForm.Delete(f => f.ReviewMobileID == reviewMobileId);

            //insert the submitted ones
            foreach (int i in customFormIds)
            {
                // Each id gets its own row in list order; a repeated id yields two ReviewForm
                // rows, and an empty list leaves the review with none once the delete above has
                // run.
                InsertForReview(reviewMobileId, i);
            }
        }

        /// <summary>
        ///  Inserts the custom forms to be used for a plan
        /// </summary>
        /// 
        /// <param name="planMobileId">The plan mobile id</param>
        /// 
        /// <param name="customFormIds">A list of custom form ids</param>
        /// 
        /// <remarks>
        /// This method will:
        /// - Delete all custom form data assigned to the plan
        /// - Insert the custom form data assigned to the plan
        /// </remarks>
        /// 
        public void InsertPlanCustomFormIDs(int planMobileId, List<int> customFormIds)
        {
            //before inserting delete any existing ones
            PlanForm.Delete(f => f.PlanMobileID == planMobileId);

            //insert the submitted ones
            foreach (int i in customFormIds)
            {
                // Same replace-all rule as the review version: repeated ids give repeated PlanForm
                // rows and an empty list just clears the plan.
                InsertForPlan(planMobileId, i);
            }
        }

        /// <summary>
        ///  Inserts the custom forms to be used for a plan template
        /// </summary>
        /// 
        /// <param name="planTemplateId">The plan template id</param>
        /// 
        /// <param name="customFormIds">A list of custom form ids</param>
        /// 
        /// <remarks>
        /// This method will:
        /// - Delete all custom form data assigned to the plan template
        /// - Insert the custom form data assigned to the plan template
        /// </remarks>
        /// 
        public void InsertPlanTemplateCustomFormIDs(int planTemplateId, List<int> customFormIds)
        {
            //before inserting delete any existing ones
            PlanTemplateForm.Delete(f => f.PlanTemplateID == planTemplateId);

            //insert the submitted ones
            foreach (int i in customFormIds)
            {
                // Same replace-all rule for templates; the template is keyed by its ID rather than
                // a mobile id.
                InsertForPlanTemplate(planTemplateId, i);
            }
        }

        /// <summary>
        /// Inserts the custom form to be used for a review
        /// </summary>
        /// 
        /// <param name="mobileId">The review mobile id</param>
        /// 
        /// <param name="customFormId">The custom form id</param>
        /// 
        /// <remarks>Inserts a CustomFormID</remarks>
        /// 
        private void InsertForReview(int mobileId, int customFormId)
        {
            ReviewForm rf = new ReviewForm
            {
                ReviewMobileID = mobileId,
                CustomFormID = customFormId
            };

            // No check for an existing pair is made here, so callers rely on the delete in
            // InsertReviewCustomFormIDs to avoid duplicate rows.
            _connection.DbMain.Insert(rf);
        }

        /// <summary>
        /// Inserts the custom form to be used for a plan
        /// </summary>
        /// 
        /// <param name="mobileId">The plan mobile id</param>
        /// 
        /// <param name="customFormId">The custom form id</param>
        /// 
        /// <remarks>Inserts a CustomFormID</remarks>
        /// 
        private void InsertForPlan(int mobileId, int customFormId)
        {
            PlanForm planForm = new PlanForm
            {
                PlanMobileID = mobileId,
                CustomFormID = customFormId
            };

            // Like InsertForReview, this adds a row without looking for an existing one.
            _connection.DbMain.Insert(planForm);
        }

        /// <summary>
        /// Inserts the custom form to be used for a plan template
        /// </summary>
        /// 
        /// <param name="planTemplateID">The plan template mobile id</param>
        /// 
        /// <param name="customFormId">The custom form id</param>
        /// 
        /// <remarks>Inserts a CustomFormID</remarks>
        /// 
        private void InsertForPlanTemplate(int planTemplateID, int customFormId)
        {
            PlanTemplateForm planTemplateForm = new PlanTemplateForm
            {
                PlanTemplateID = planTemplateID,
                CustomFormID = customFormId
            };

            // Like the other two helpers, this only inserts; duplicates are avoided only by the
            // delete in its caller.
            _connection.DbMain.Insert(planTemplateForm);
        }


        #endregion




        #region - QUERIES -

        /// <summary>
        /// Returns the MobileID of a specific Form Data (by Custom From ID)
        /// </summary>
        /// 
        /// <param name="customFormID">The Form ID</param>
        /// 
        /// <returns>Returns the Mobile ID of a specific formdata</returns>
        /// 
        public int GetFormDataMobileID(int customFormID)
        {
            // Ids of zero or below return 0 without a query. Otherwise the first FormData row with
            // this custom form id is used. Every create or parse call inserts a fresh FormData row
            // per form, so several rows can share an id; nothing here filters by review or plan,
            // so the row returned for form 7 stored under two reviews is whichever match the query
            // yields first.
            if (customFormID > 0)
            {
                return FormData.FirstOrDefault(f => f.CustomFormID == customFormID)?.MobileID ?? 0;
            }
            // 0 doubles as "not found" for callers, both for a non-positive id and for no matching
            // row.
            return 0;
        }

        /// <summary>
        /// Returns the Custom Form IDs of all stored form data
        /// </summary>
        /// 
        /// <returns>A list with Custom Form IDs</returns>
        /// 
        public List<int> GetAllCustomFormIDs()
        {
            // LoggedInUser is dereferenced here, so the method needs a logged-in user before it
            // runs.
            string strOrganisationID = _appStateHolder.LoggedInUser.OrganisationID.ToString();

            // Only rows with a positive MobileID are kept, ordered ascending by custom form id;
            // duplicates are not removed, so a form stored for three owners appears three times.
            var r = FormData.Where(c => c.MobileID > 0)
                .OrderBy(o => o.CustomFormID)
                .ToList();

            List<int> CustomFormIDs = new List<int>();
            foreach (var v in r)
            {
                CustomFormIDs.Add(v.CustomFormID);
            }
            return CustomFormIDs;
        }

        /// <summary>
        /// Looks for a stored ControlData row for the same control in the same FormData. A stored
        /// row at position 0 matches any incoming row position; a stored row at a positive position
        /// matches only an equal one. With stored rows at 0 and 2 and an incoming position of 2,
        /// both qualify and the first one returned wins. On a match its MobileID is written onto
        /// controlData, so the Update that follows targets that row and the evidence links use its
        /// key.
        /// </summary>
        bool CheckControlDataExists(int formDataMobileID, ControlData controlData)
        {
            var res = _connection.DbMain.ControlData.FirstOrDefault(cd => cd.ControlID == controlData.ControlID && cd.FormDataMobileID == formDataMobileID && (cd.RowPosition == 0 || (cd.RowPosition > 0 && cd.RowPosition == controlData.RowPosition)));
            if (res != null)
            {
                controlData.MobileID = res.MobileID;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when no ControlData row has this MobileID; UpdateFieldDataId relies on that
        /// to skip unknown rows.
        /// </summary>
        ControlData GetControlDataByMobileID(int mobileId)
        {
            return _connection.DbMain.ControlData.FirstOrDefault(cd => cd.MobileID == mobileId);
        }

        /// <summary>
        /// Returns null when no item has this MobileID, which UpdateFieldItemId treats as nothing
        /// to update.
        /// </summary>
        ControlDataItem GetControlDataItemByMobileID(int mobileId)
        {
            return ControlDataItem.FirstOrDefault(cd => cd.MobileID == mobileId);
        }
        /// <summary>
        /// Inserts or updates a single control data
        /// </summary>
        public void InsertUpdateSingleControlData(int formDataMobileID, ControlData controlData, FeatureType featureType)
        {
            // Single-entry form of InsertUpdateControlData with the same steps in the same order;
            // a null controlData is ignored.
            if (controlData != null)
            {
                // The local control key is looked up from the server control ID on every save and
                // overwrites whatever the caller set; an unknown control ID stores 0.
                controlData.ControlMobileID = GetControlMobileIDbyID(controlData.ControlID);

                // Must be set before the existence check, because the saved row has to carry the
                // same form data key that the check searched on.
                controlData.FormDataMobileID = formDataMobileID;
                if (CheckControlDataExists(formDataMobileID, controlData))
                {
                    UpdateControlData(controlData);
                }
                else
                {
                    InsertControlData(controlData);
                }
                // Attachments works as three states: null leaves existing evidence links alone, an
                // empty list removes them all, and a non-empty list replaces them. This runs after
                // the insert or update so that controlData.MobileID is the stored row's key.
                if (controlData.Attachments != null)
                {
                    ControlDataEvidence.Delete(a => a.ControlDataMobileID == controlData.MobileID);
                    // Distinct uses the Evidence type's default equality, so duplicates are
                    // dropped only as far as that equality recognises them.
                    var evidences = controlData.Attachments.Distinct().ToList();
                    if (evidences != null && evidences.Count > 0)
                    {
                        foreach (var evidence in evidences)
                        {
                            // The evidence is saved first so that its MobileID exists for the link
                            // row; the link methods skip any non-positive id.
                            _evidenceDataService.InsertUpdateEvidence(evidence);
                            // Only Reviews and Plans create a link; any other feature type saves
                            // the evidence but leaves it unlinked. Both link methods write the
                            // same ControlDataEvidence row.
                            if (featureType == FeatureType.Reviews)
                            {
                                InsertReviewCDFEvidence(evidence.MobileID, controlData.MobileID);
                            }
                            if (featureType == FeatureType.Plans)
                            {
                                InsertPlanCDFEvidence(evidence.MobileID, controlData.MobileID);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Inserts or updates control data
        /// </summary>
        public void InsertUpdateControlData(int formDataMobileID, List<ControlData> controlDatas, FeatureType featureType) 
        {
            // Applies the InsertUpdateSingleControlData steps to each entry in list order,
            // skipping nulls; controlDatas itself must not be null. Callers pass a control's whole
            // ControlData list, so existing entries are re-saved alongside any new one.
            foreach (var controlData in controlDatas)
            {
                if (controlData != null)
                {
                    controlData.ControlMobileID = GetControlMobileIDbyID(controlData.ControlID);

                    controlData.FormDataMobileID = formDataMobileID;
                    if (CheckControlDataExists(formDataMobileID, controlData))
                    {
                        UpdateControlData(controlData);
                    }
                    else
                    {
                        InsertControlData(controlData);
                    }
                    if (controlData.Attachments != null)
                    {
                        // Links for the row just saved are deleted and rebuilt from Attachments,
                        // with the same rule as the single-entry version: null keeps the links, an
                        // empty list clears them.
                        ControlDataEvidence.Delete(a => a.ControlDataMobileID == controlData.MobileID);
                        var evidences = controlData.Attachments.Distinct().ToList();
                        if (evidences != null && evidences.Count > 0)
                        {
                            foreach (var evidence in evidences)
                            {
                                _evidenceDataService.InsertUpdateEvidence(evidence);
                                if (featureType == FeatureType.Reviews)
                                {
                                    InsertReviewCDFEvidence(evidence.MobileID, controlData.MobileID);
                                }
                                if (featureType == FeatureType.Plans)
                                {
                                    InsertPlanCDFEvidence(evidence.MobileID, controlData.MobileID);
                                }
                            }
                        }
                    }
                }

                
            }
        }

        /// <summary>
        /// Maps a server control ID to the local Control row's MobileID and returns 0 when no
        /// Control has that ID; the result is stored as ControlMobileID.
        /// </summary>
        int GetControlMobileIDbyID(int id)
        {
            var res = _connection.DbMain.Control.FirstOrDefault(cd => cd.ID == id);
            if (res != null)
            {
                return res.MobileID;
            }
            return 0;
        }

        /// <summary>
        /// The insert comes first because the data items take their foreign key from
        /// controlData.MobileID, which exists only once the row is stored; null DataItems writes no
        /// items.
        /// </summary>
        void InsertControlData(ControlData controlData)
        {
            _connection.DbMain.Insert(controlData);

            if (controlData.DataItems != null)
            {
                InsertControlDataItems(controlData.MobileID, controlData.DataItems);
            }
        }

        /// <summary>
        /// Null DataItems leaves the stored items untouched, while any list, even an empty one,
        /// replaces them all.
        /// </summary>
        void UpdateControlData(ControlData controlData)
        {
            _connection.DbMain.Update(controlData);

            if (controlData.DataItems != null)
            {
                InsertControlDataItems(controlData.MobileID, controlData.DataItems);
            }
        }

        /// <summary>
        /// Replaces rather than merges: every item of this ControlData is deleted, then each given
        /// item is stamped with the parent key and inserted, so the stored set mirrors the list
        /// exactly and an empty list clears it.
        /// </summary>
        void InsertControlDataItems(int controlDataMobileID, List<ControlDataItem> controlDataItems)
        {
            //delete all control data items assigned to the control
            ControlDataItem.Delete(cdi => cdi.ControlDataMobileID == controlDataMobileID);

            //insert the control data items
            foreach (ControlDataItem df in controlDataItems)
            {
                df.ControlDataMobileID = controlDataMobileID;
                _connection.DbMain.Insert(df);
            }
        }

        /// <summary>
        /// Rebuilds a review's stored answers from CustomFormData objects. Only the ReviewFormData
        /// links are deleted first; the FormData, ControlData and item rows they pointed to stay in
        /// their tables. Each non-null entry gets a new FormData row and link, and its ControlData
        /// is saved under that new key, so the existence check cannot match rows from an earlier
        /// parse.
        /// </summary>
        public void ParseFormDataForReview(int reviewMobileID, List<CustomFormData> customFormDatas)
        {
            ReviewFormData.Delete(r => r.ReviewMobileID == reviewMobileID);

            foreach (var customFormData in customFormDatas)
            {
                if (customFormData != null)
                {
                    var formData = new Models.Database.FormData
                    {
                        CustomFormID = customFormData.FormID
                    };
                    _connection.DbMain.Insert(formData);
                    // The key is read straight after the insert, so the insert must already have
                    // filled MobileID on the object; the link row and all control data below
                    // depend on it.
                    var formDataMobileId = formData.MobileID;

                    var reviewFormData = new ReviewFormData
                    {
                        ReviewMobileID = reviewMobileID,
                        FormDataMobileID = formDataMobileId
                    };
                    _connection.DbMain.Insert(reviewFormData);

                    var cdList = customFormData.ControlData;

                    // An entry with no control data still keeps its FormData row and link.
                    if (cdList != null && cdList.Count > 0)
                    {
                        InsertUpdateControlData(formDataMobileId, cdList, FeatureType.Reviews);
                    }
                }
            }
        }

        /// <summary>
        /// Plan counterpart of ParseFormDataForReview: the plan's PlanFormData links are deleted,
        /// then each non-null entry gets a new FormData row, a link and its control data saved
        /// under FeatureType.Plans.
        /// </summary>
        public void ParseFormDataForPlan(int planMobileID, List<CustomFormData> customFormDatas)
        {
            PlanFormData.Delete(r => r.PlanMobileID == planMobileID);

            foreach (var customFormData in customFormDatas)
            {
                if (customFormData != null)
                {
                    var formData = new Models.Database.FormData
                    {
                        CustomFormID = customFormData.FormID
                    };
                    _connection.DbMain.Insert(formData);
                    var formDataMobileId = formData.MobileID;

                    var planFormData = new PlanFormData
                    {
                        PlanMobileID = planMobileID,
                        FormDataMobileID = formDataMobileId
                    };
                    _connection.DbMain.Insert(planFormData);

                    var cdList = customFormData.ControlData;

                    if (cdList != null && cdList.Count > 0)
                    {
                        InsertUpdateControlData(formDataMobileId, cdList, FeatureType.Plans);
                    }
                }
            }
        }

        /// <summary>
        /// Template counterpart; control data is saved with FeatureType.Plans, so attachments in
        /// template forms are linked through the plan evidence path.
        /// </summary>
        public void ParseFormDataForPlanTemplate(int planTemplateID, List<CustomFormData> customFormDatas)
        {
            PlanTemplateFormData.Delete(r => r.PlanTemplateID == planTemplateID);

            foreach (var customFormData in customFormDatas)
            {
                if (customFormData != null)
                {
                    var formData = new Models.Database.FormData
                    {
                        CustomFormID = customFormData.FormID
                    };
                    _connection.DbMain.Insert(formData);
                    var formDataMobileId = formData.MobileID;

                    var planFormData = new PlanTemplateFormData
                    {
                        PlanTemplateID = planTemplateID,
                        FormDataMobileID = formDataMobileId
                    };
                    _connection.DbMain.Insert(planFormData);

                    var cdList = customFormData.ControlData;

                    if (cdList != null && cdList.Count > 0)
                    {
                        InsertUpdateControlData(formDataMobileId, cdList, FeatureType.Plans);
                    }
                }
            }
        }

        /// <summary>
        /// Creates blank answers for every custom form assigned to a review. The old ReviewFormData
        /// links are removed, then for each form a new FormData row and link are stored and the
        /// form's controls are read back using the new key and the review type. A control inside a
        /// data table gets no entry of its own; its table instead receives one position 0 entry if
        /// it has none. Every other control gets one position 0 entry holding a type-based default.
        /// </summary>
        public void CreateNewFormDataForReview(Review review)
        {
            ReviewFormData.Delete(r => r.ReviewMobileID == review.MobileID);

            var assignedCustomForms = _customFormDataService.GetAssignedCustomForms(review);

            foreach (var customForm in assignedCustomForms)
            {
                var formData = new Models.Database.FormData
                {
                    CustomFormID = customForm.ID
                };
                _connection.DbMain.Insert(formData);
                int formDataMobileId = formData.MobileID;

                var reviewFormData = new ReviewFormData
                {
                    ReviewMobileID = review.MobileID,
                    FormDataMobileID = formDataMobileId
                };
                _connection.DbMain.Insert(reviewFormData);

                // The definition is fetched only after the FormData row exists because the lookup
                // takes its key; a null definition or control list leaves the form without control
                // data.
                var cdf = _customFormDataService.GetCDFForReviewsByFormID(customForm.ID, formDataMobileId, review.ReviewTypeID);

                if (cdf != null && cdf.Controls != null)
                {
                    foreach (var c in cdf.Controls)
                    {
                        // The parent is looked up for each control with the new form data key; a
                        // top-level control has no parent and goes to the default branch.
                        var parentControl = _customFormDataService.GetCDFControlByParentMobileID(c.ParentMobileID, formDataMobileId);
                        if (parentControl != null && parentControl.ControlTypeID == ControlType.DataTable)
                        {
                            // Only a table with no entries gets this entry, stored with Data
                            // "DataTable" and null DataItems, so no items are written for it.
                            if (parentControl.ControlData == null || (parentControl.ControlData != null && parentControl.ControlData.Count == 0))
                            {
                                parentControl.ControlData = new List<ControlData>();

                                var cd = new ControlData
                                {
                                    ControlID = parentControl.ID,
                                    ControlMobileID = parentControl.MobileID,
                                    Data = "DataTable",
                                    DataItems = null,
                                    FormDataMobileID = formDataMobileId,
                                    ID = 0,
                                    RowPosition = 0
                                };

                                parentControl.ControlData.Add(cd);

                                InsertUpdateControlData(formDataMobileId, parentControl.ControlData, FeatureType.Reviews);
                            }
                        }
                        else
                        {
                            // Defaults by type: Checkbox gets "false", Attachment "Review
                            // Attachment", DataTable "Data Table", Date today's date in the
                            // current culture's short format, and every other type an empty
                            // string.
                            string defaultData = "";
                            if (c.ControlTypeID == ControlType.Checkbox)
                            {
                                defaultData = "false";
                            }
                            if (c.ControlTypeID == ControlType.Attachment)
                            {
                                defaultData = "Review Attachment";
                            }


                            if (c.ControlTypeID == ControlType.DataTable)
                            {
                                defaultData = "Data Table";
                            }
                            if (c.ControlTypeID == ControlType.Date)
                            {
                                defaultData = DateTime.Now.ToShortDateString();
                            }
                            var cd = new ControlData
                            {

                                ControlID = c.ID,
                                //ControlMobileID should not be zero, so the correct id will be defined where this function is called
                                ControlMobileID = c.MobileID,
                                Data = defaultData,
                                DataItems = new List<ControlDataItem>(),
                                FormDataMobileID = formDataMobileId,
                                ID = 0,
                                RowPosition = 0
                            };
                            // The entry is appended to the control's own list and that whole list
                            // is saved, so c.ControlData must already be a list and any entries
                            // already in it are re-saved too.
                            c.ControlData.Add(cd);
                            if (c.ControlData != null && c.ControlData.Count > 0)
                            {
                                InsertUpdateControlData(formDataMobileId, c.ControlData, FeatureType.Reviews);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates and saves one default entry for a single control. Its row position comes from
        /// the shared _appStateHolder.CDF_RowSelected, so the caller must set the selected row
        /// first, or whatever value is there is used. Attachment defaults follow the feature type:
        /// "Review Attachment" for Reviews, "Plan Attachment" for Plans, "Attachment" otherwise;
        /// Checkbox gets "false".
        /// </summary>
        public void CreateControlData(Control c, int formDataMobileId, FeatureType featureType)
        {
            Console.WriteLine($"CustomFormDataService - CreateControlData : featureType: {featureType}");
            string defaultData = "";
            if (c.ControlTypeID == ControlType.Checkbox)
            {
                defaultData = "false";
            }
            if (c.ControlTypeID == ControlType.Attachment)
            {
                if (featureType == FeatureType.Reviews)
                {
                    defaultData = "Review Attachment";
                }
                else if (featureType == FeatureType.Plans)
                {
                    defaultData = "Plan Attachment";
                }
                else
                {
                    defaultData = "Attachment";
                }

            }

            if (c.ControlTypeID == ControlType.Date)
            {
                // For a Date control defaultData is still an empty string at this point, so
                // parsing fails and the else branch stores today's short date.
                if (DateTime.TryParse(defaultData, out DateTime inputDate))
                {
                    defaultData = inputDate.ToShortDateString();
                }
                else
                {
                    defaultData = DateTime.Now.ToShortDateString();
                }
            }

            var cd = new ControlData
            {

                ControlID = c.ID,
                //ControlMobileID should not be zero, so the correct id will be defined where this function is called
                ControlMobileID = c.MobileID,
                Data = defaultData,
                DataItems = new List<ControlDataItem>(),
                FormDataMobileID = formDataMobileId,
                ID = 0,
                RowPosition = _appStateHolder.CDF_RowSelected
            };
            // Appending and saving the whole list means earlier entries on this control are
            // re-saved with the new one; c.ControlData must not be null.
            c.ControlData.Add(cd);
            if (c.ControlData != null && c.ControlData.Count > 0)
            {
                InsertUpdateControlData(formDataMobileId, c.ControlData, featureType);
            }
        }


        /// <summary>
        /// Plan counterpart of CreateNewFormDataForReview, but existing PlanFormData links are
        /// kept, so every call adds a new FormData row and link for each assigned form. Null forms
        /// and null controls are skipped, and controls whose parent is a data table get no entry at
        /// all, with no placeholder added to the table.
        /// </summary>
        public void CreateNewFormDataForPlan(Plan plan)
        {
            var assignedCustomForms = _customFormDataService.GetAssignedCustomForms(plan);

            if (assignedCustomForms != null)
            {
                foreach (var customForm in assignedCustomForms)
                {
                    if (customForm != null)
                    {
                        var formData = new Models.Database.FormData
                        {
                            CustomFormID = customForm.ID
                        };
                        _connection.DbMain.Insert(formData);
                        int formDataMobileId = formData.MobileID;

                        var planFormData = new PlanFormData
                        {
                            PlanMobileID = plan.MobileID,
                            FormDataMobileID = formDataMobileId
                        };
                        _connection.DbMain.Insert(planFormData);

                        // No review type is passed; plan definitions are fetched by form id and
                        // the new form data key only.
                        var cdf = _customFormDataService.GetCDFForPlansByFormID(customForm.ID, formDataMobileId);

                        if (cdf != null && cdf.Controls != null)
                        {
                            foreach (var c in cdf.Controls)
                            {
                                if (c != null)
                                {
                                    var parentControl = _customFormDataService.GetCDFControlByParentMobileID(c.ParentMobileID, formDataMobileId);
                                    // Top-level controls and controls under a parent that is not a
                                    // data table get a default entry; table columns are passed
                                    // over.
                                    if (parentControl == null || parentControl.ControlTypeID != ControlType.DataTable)
                                    {
                                        string defaultData = "";
                                        if (c.ControlTypeID == ControlType.Checkbox)
                                        {
                                            defaultData = "false";
                                        }
                                        if (c.ControlTypeID == ControlType.Attachment)
                                        {
                                            // Plan forms use "Plan Attachment"; the other defaults
                                            // match the review version.
                                            defaultData = "Plan Attachment";
                                        }

                                        if (c.ControlTypeID == ControlType.DataTable)
                                        {
                                            defaultData = "Data Table";
                                        }
                                        if (c.ControlTypeID == ControlType.Date)
                                        {
                                            defaultData = DateTime.Now.ToShortDateString();
                                        }

                                        var cd = new ControlData
                                        {

                                            ControlID = c.ID,
                                            //ControlMobileID should not be zero, so the correct id will be defined where this function is called
                                            ControlMobileID = c.MobileID,
                                            Data = defaultData,
                                            DataItems = new List<ControlDataItem>(),
                                            FormDataMobileID = formDataMobileId,
                                            ID = 0,
                                            RowPosition = 0
                                        };
                                        c.ControlData.Add(cd);
                                        if (c.ControlData != null && c.ControlData.Count > 0)
                                        {
                                            InsertUpdateControlData(formDataMobileId, c.ControlData, FeatureType.Plans);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a plan's form data by copying answers from a plan template. For each form
        /// assigned to the template, a new FormData row and PlanFormData link are stored, then two
        /// definitions are loaded: one bound to the template's FormData and one to the new row.
        /// Template controls are walked in order and paired by index with the new definition's
        /// controls; their entries and option items are copied under the new key and saved with
        /// FeatureType.Plans.
        /// </summary>
        public void CreateNewFormDataForPlanFromTemplate(Plan plan, PlanTemplate planTemplate)
        {
            Console.WriteLine("CreateNewFormDataForPlanFromTemplate");
            var assignedCustomForms = _customFormDataService.GetAssignedCustomForms(planTemplate);

            if (assignedCustomForms != null)
            {
                foreach (var customForm in assignedCustomForms)
                {
                    if (customForm != null)
                    {
                        var formData = new Models.Database.FormData
                        {
                            CustomFormID = customForm.ID
                        };
                        _connection.DbMain.Insert(formData);
                        int formDataMobileId = formData.MobileID;

                        var planFormData = new PlanFormData
                        {
                            PlanMobileID = plan.MobileID,
                            FormDataMobileID = formDataMobileId
                        };
                        _connection.DbMain.Insert(planFormData);

                        // Finds the FormData key under which the template stored this form; the
                        // template's answers are read through it.
                        int planTemplateFormDataId = _customFormDataService.GetFormDataMobileIdByTemplateID(planTemplate.ID, customForm.ID);

                        var cdfTemplate = _customFormDataService.GetCDFForPlansByFormID(customForm.ID, planTemplateFormDataId);
                        var cdfNew = _customFormDataService.GetCDFForPlansByFormID(customForm.ID, formDataMobileId);

                        int controlIndex = 0;
                        // defaultData is declared outside the loop and reset for each control, so
                        // only Date controls get today's date.
                        string defaultData = "";
                        // cdfTemplate and its Controls must be non-null, because this loop has no
                        // guard for a missing definition.
                        foreach (var controlTemplate in cdfTemplate.Controls)
                        {
                            
                            if (controlTemplate != null)
                            {
                                Console.WriteLine($"Control: type: {controlTemplate.ControlTypeID}, mobile id:{controlTemplate.MobileID} - Parent control: {controlTemplate.ParentMobileID}");
                                var parentControl = _customFormDataService.GetCDFControlByParentMobileID(controlTemplate.ParentMobileID, formDataMobileId);
                                defaultData = "";
                                if (controlTemplate.ControlTypeID == ControlType.Date)
                                {
                                    defaultData = DateTime.Now.ToShortDateString();
                                }

                                // Pairing is by position: the nth non-null template control maps
                                // to the nth control of the new definition, so both must list
                                // controls in the same order and the new one must have at least as
                                // many. controlIndex advances only for non-null template controls.
                                var controlNew = cdfNew.Controls[controlIndex];
                                // A template control with no entries under a parent that is not a
                                // data table gets a placeholder (empty Data, or today's date for
                                // Date), so the copy step below still produces a row. Top-level
                                // controls and table columns get none. The placeholder is set on
                                // the template object in memory only and is not saved against the
                                // template.
                                if (parentControl != null && parentControl.ControlTypeID != ControlType.DataTable)
                                {

                                    if (controlTemplate.ControlData == null || (controlTemplate.ControlData != null && controlTemplate.ControlData.Count == 0))
                                    {
                                        var cdList = new List<ControlData>();
                                        var cd = new ControlData
                                        {

                                            MobileID=0,
                                            ID=0,
                                            ControlID = controlTemplate.ID,
                                            //ControlMobileID should not be zero, so the correct id will be defined where this function is called
                                            ControlMobileID = controlTemplate.MobileID,
                                            DataItems = new List<ControlDataItem>(),
                                            FormDataMobileID = formDataMobileId,
                                            Data = defaultData,
                                            RowPosition = 0,
                                            Attachments = new List<Evidence>(),
                                            IsAvailableToAllReviewTypes=false
                                        };
                                        cdList.Add(cd);
                                        controlTemplate.ControlData = cdList;
                                    }
                                }
                                if (controlTemplate.ControlData != null && controlTemplate.ControlData.Count > 0)
                                {
                                    foreach (var controlData in controlTemplate.ControlData)
                                    {


                                        if (controlData != null)
                                        {
                                            var dataItems = new List<ControlDataItem>();


                                            // Only OptionID is carried over; the item keys are
                                            // zeroed so the items are inserted as new rows under
                                            // the copied entry. Each template entry's DataItems
                                            // must not be null.
                                            foreach (var item in controlData.DataItems)
                                            {
                                                var controlDataItem = new ControlDataItem
                                                {
                                                    MobileID=0,
                                                    ID = 0,
                                                    ControlDataMobileID=0,
                                                    OptionID=item.OptionID
                                                    
                                                };
                                                dataItems.Add(controlDataItem);
                                            }

                                            // The copy keeps the template's Data, RowPosition,
                                            // Attachments and IsAvailableToAllReviewTypes but
                                            // takes the new FormData key and zeroed ids, so it
                                            // becomes a new row. Attachments refers to the same
                                            // list object as the template entry.
                                            var controlDataNew = new ControlData
                                            {
                                                MobileID = 0,
                                                ID = 0,
                                                ControlID = controlTemplate.ID,
                                                //ControlMobileID should not be zero, so the correct id will be defined where this function is called
                                                ControlMobileID = controlTemplate.MobileID,
                                                DataItems = dataItems,
                                                FormDataMobileID = formDataMobileId,
                                                Data = controlData.Data,
                                                RowPosition = controlData.RowPosition,
                                                Attachments = controlData.Attachments,
                                                IsAvailableToAllReviewTypes = controlData.IsAvailableToAllReviewTypes
                                            };
                                            if (controlData.RowPosition > 0)
                                            {
                                                Console.WriteLine();
                                            }
                                            // Inserted at once so the entry has a MobileID, then
                                            // added to the paired control's list.
                                            InsertControlData(controlDataNew);
                                            controlNew.ControlData.Add(controlDataNew);
                                        }
                                    }


                                }
                                // Saving the whole list resolves ControlMobileID from the control
                                // ID, finds each just-inserted row by control, form data and
                                // position, updates it, rewrites its items and relinks its
                                // attachments through the plan path. controlNew.ControlData must
                                // not be null.
                                InsertUpdateControlData(formDataMobileId, controlNew.ControlData, FeatureType.Plans);
                                controlIndex++;
                            }
                        }

                    }
                }
            }
        }



        /// <summary>
        /// Adds one row to a data table. The table control is first given a position 0 "DataTable"
        /// entry if it has none; then every column under it gets a new entry one past its current
        /// entry count, and each column's whole list is saved. The columns are then reloaded
        /// through GetCDFControlsByParentMobileID, so the caller gets their stored MobileIDs.
        /// </summary>
        public List<Control> AddNewRow(int parentMobileId, int formDataMobileId, FeatureType featureType)
        {
            // parentMobileId must resolve to a control for this form data, since its ControlData
            // is read on the next line.
            var cdf_Parent= _customFormDataService.GetControlByMobileID(parentMobileId, formDataMobileId);

            if(cdf_Parent.ControlData == null || (cdf_Parent.ControlData != null && cdf_Parent.ControlData.Count == 0))
            {
                cdf_Parent.ControlData = new List<ControlData>();

                var cd = new ControlData
                {
                    ControlID = cdf_Parent.ID,
                    ControlMobileID = cdf_Parent.MobileID,
                    Data = "DataTable",
                    DataItems = new List<ControlDataItem>(),
                    FormDataMobileID = formDataMobileId,
                    ID = 0,
                    RowPosition = 0
                };

                cdf_Parent.ControlData.Add(cd);

                InsertUpdateControlData(formDataMobileId, cdf_Parent.ControlData, featureType);
            }

            var cdf_controls = _customFormDataService.GetCDFControlsByParentMobileID(parentMobileId, formDataMobileId);

            foreach(Control c in cdf_controls)
            {
                string defaultData = "";

                // The row number is the existing entry count plus one: a column with entries at
                // positions 1 and 2 has Count 2, so the new entry gets RowPosition 3, and a column
                // with no entries gets 1.
                int rowPosition = 0;
                if(c.ControlData == null)
                {
                    c.ControlData = new List<ControlData>();
                }

                if(c.ControlData != null && c.ControlData.Count > 0)
                {
                    rowPosition = c.ControlData.Count;
                }
                // Only Date columns get a default (today's short date); every other column starts
                // empty.
                if (c.ControlTypeID == ControlType.Date)
                {
                    defaultData = DateTime.Now.ToShortDateString();
                }
                var cd = new ControlData
                {

                    ControlID = c.ID,
                    //ControlMobileID should not be zero, so the correct id will be defined where this function is called
                    ControlMobileID = c.MobileID,
                    Data = defaultData,
                    DataItems = new List<ControlDataItem>(),
                    FormDataMobileID = formDataMobileId,
                    ID = 0,
                    RowPosition = rowPosition+1
                };
                c.ControlData.Add(cd);
                
                if (c.ControlData != null && c.ControlData.Count > 0)

                {
                    // The full list is saved, so existing rows of the column are re-saved along
                    // with the new one.
                    InsertUpdateControlData(formDataMobileId, c.ControlData, featureType);
                }
            }

            return _customFormDataService.GetCDFControlsByParentMobileID(parentMobileId, formDataMobileId);
        }



        /// <summary>
        /// True when at least one link row joins this evidence to this ControlData; all matches are
        /// loaded into a list before the first is taken.
        /// </summary>
        public bool CheckCDFEvidenceExists(int evidenceMobileId, int controlDataMobileId)
        {
            return ControlDataEvidence.Where(e => e.EvidenceMobileID == evidenceMobileId && e.ControlDataMobileID == controlDataMobileId).ToList().FirstOrDefault() != null;
        }

        /// <summary>
        /// Inserts a Review Custom Form Data Evidence Record
        /// </summary>
        public void InsertReviewCDFEvidence(int evidenceMobileId, int controlDataMobileId)
        {
            // Non-positive keys are ignored, which covers evidence or control data that was never
            // stored. No check for an identical existing link is made here; the save path deletes
            // a row's links before adding them back.
            if (evidenceMobileId > 0 && controlDataMobileId > 0)
            {
                var cevidence = new ControlDataEvidence
                {
                    ControlDataMobileID = controlDataMobileId,
                    EvidenceMobileID = evidenceMobileId,
                };
                _connection.DbMain.Insert(cevidence);
            }
        }

        /// <summary>
        /// Inserts a Plan Custom Form Data Evidence Record
        /// </summary>
        public void InsertPlanCDFEvidence(int evidenceMobileId, int controlDataMobileId)
        {
            // Writes the same ControlDataEvidence row as InsertReviewCDFEvidence; only the
            // caller's feature type chooses between them.
            if (evidenceMobileId > 0 && controlDataMobileId > 0)
            {
                var cevidence = new ControlDataEvidence
                {
                    ControlDataMobileID = controlDataMobileId,
                    EvidenceMobileID = evidenceMobileId,
                };
                _connection.DbMain.Insert(cevidence);
            }
        }

        /// <summary>
        /// Stores an ID on the ControlData row found by its local MobileID and ignores an unknown
        /// MobileID. The upload builders send DataID only when ID is positive, so this value is
        /// what later uploads carry for the row.
        /// </summary>
        public void UpdateFieldDataId(int mobileId, int id)
        {
            var fd = GetControlDataByMobileID(mobileId);
            if (fd != null)
            {
                fd.ID = id;
                _connection.DbMain.Update(fd);
            }
        }

        /// <summary>
        /// Same for items: once ID is positive, DataItemUpload sends it instead of null.
        /// </summary>
        public void UpdateFieldItemId(int mobileId, int id)
        {
            var fdi = GetControlDataItemByMobileID(mobileId);
            if (fdi != null)
            {
                fdi.ID = id;
                _connection.DbMain.Update(fdi);
            }
        }


        #endregion

        /// <summary>
        /// Builds the review upload payload as form, then section, then field items, with data
        /// tables expanded into per-row column items. Only forms that have stored FormData linked
        /// to this review are included. Empty levels are dropped: a section with no field items and
        /// a form with no sections are left out. Labels and deleted controls are never sent.
        /// </summary>
        public List<CustomFormDataUpload> GetAllCustomFormDataForReviewUpload(Review review)
        {
            var result = new List<CustomFormDataUpload>();
            var assignedCustomForms = _customFormDataService.GetAssignedCustomForms(review);
            foreach (var customForm in assignedCustomForms)
            {
                var formDataIds = ReviewFormData.Where(r => r.ReviewMobileID == review.MobileID).Select(r => r.FormDataMobileID);
                // Takes the first FormData row for this form whose MobileID is among the review's
                // links; with none, formDataMobileId stays 0 and the form is skipped.
                var cust = FormData.Where(r => r.CustomFormID == customForm.ID)
                    .Where(t => formDataIds.Contains(t.MobileID))
                    .ToList()
                    .FirstOrDefault();
                int formDataMobileId = (cust == null) ? 0 : cust.MobileID;
                if (formDataMobileId > 0)
                {
                    var sectionDataItems = new List<SectionDataItemUpload>();
                    // Sections come from the definition for this review type, bound to the stored
                    // form data so that controls carry their saved ControlData.
                    var cdf = _customFormDataService.GetCDFSectionsForReviewsByFormID(customForm.ID, formDataMobileId, review.ReviewTypeID);
                    foreach (var cdfSection in cdf)
                    {
                        var fieldDataItems = new List<IFieldDataItemUpload>();

                        var cdfselect = _customFormDataService.GetCDFControlsByParentMobileID(cdfSection.MobileID, formDataMobileId);

                        foreach (var control in cdfselect)
                        {
                            if (control != null && control.ControlTypeID != ControlType.Label)
                            {


                                // A table sends its columns' entries as ColumnDataItemUpload
                                // cells; each stored entry of a column is one cell, tagged with
                                // its RowPosition.
                                if (control.ControlTypeID == ControlType.DataTable)
                                {
                                    var columnDataItems = new List<ColumnDataItemUpload>();
                                    foreach (var childControl in _customFormDataService.GetCDFControlsByParentMobileID(control.MobileID, formDataMobileId))
                                    {
                                        if (childControl.ControlTypeID != ControlType.Label)
                                        {
                                            if (childControl.ControlData != null && childControl.ControlData.Count > 0)
                                            {
                                                foreach (var childControlData in childControl.ControlData)
                                                {
                                                    var childDataItems = new List<DataItemUpload>();

                                                    foreach (var i in childControlData.DataItems)
                                                    {
                                                        // Item IDs of zero or less are sent as null, while
                                                        // MobileID is always sent.
                                                        childDataItems.Add(new DataItemUpload
                                                        {
                                                            ID = (i.ID > 0) ? i.ID : null,
                                                            MobileID = i.MobileID,
                                                            OptionID = i.OptionID,
                                                            ControlTypeID = childControl.ControlTypeID
                                                        });
                                                    }

                                                    // An empty item list is sent as null rather than an
                                                    // empty list.
                                                    if (childDataItems != null && childDataItems.Count == 0)
                                                    {
                                                        childDataItems = null;
                                                    }

                                                    // Only single-line, multi-line, date and checkbox
                                                    // columns produce cells, and only with non-empty
                                                    // Data on a column not marked deleted; attachment
                                                    // columns are covered by
                                                    // GetAllCustomFormDataEvidenceForReviewUpload.
                                                    if (childControl.ControlTypeID == ControlType.SingleLine || childControl.ControlTypeID == ControlType.MultiLine || childControl.ControlTypeID == ControlType.Date || childControl.ControlTypeID==ControlType.Checkbox)
                                                    {

                                                        if (!string.IsNullOrEmpty(childControlData.Data) && !childControl.Deleted)
                                                        {
                                                            columnDataItems.Add(new ColumnDataItemUpload
                                                            {
                                                                ID = (childControl.ID > 0) ? childControl.ID : null,
                                                                MobileDataID = childControlData.MobileID,
                                                                DataID = (childControlData.ID > 0) ? childControlData.ID : null,
                                                                DataItems = childDataItems,
                                                                Data = childControlData.Data,
                                                                RowPosition = childControlData.RowPosition,
                                                                ControlTypeID = childControl.ControlTypeID
                                                            });
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // A table with no cells sends null ColumnDataItems.
                                    if (columnDataItems.Count == 0)
                                    {
                                        columnDataItems = null;
                                    }

                                    // The table field is sent only when its first entry has been
                                    // stored (MobileID above 0) and the table is not deleted; it
                                    // carries no Data or items of its own, only the columns.
                                    if (control.ControlData != null && control.ControlData.Count > 0 && control.ControlData[0].MobileID > 0 && !control.Deleted)
                                    {
                                        fieldDataItems.Add(new FieldDataItemUpload
                                        {
                                            ID = control.ID,
                                            MobileDataID = control.ControlData[0].MobileID,
                                            DataID = null,
                                            DataItems = null,
                                            Data = null,
                                            ColumnDataItems = columnDataItems,
                                            ControlTypeID = control.ControlTypeID
                                        });
                                    }
                                }
                                else
                                {
                                    // For ordinary controls only the first entry is sent and any
                                    // later entries are ignored; datum.DataItems must not be null.
                                    if (control.ControlData != null && control.ControlData.Count > 0)
                                    {
                                        var datum = control.ControlData[0];
                                        var childDataItems = new List<DataItemUpload>();

                                        foreach (var i in datum.DataItems)
                                        {
                                            childDataItems.Add(new DataItemUpload
                                            {
                                                ID = (i.ID > 0) ? i.ID : null,
                                                MobileID = i.MobileID,
                                                OptionID = i.OptionID,
                                                ControlTypeID = control.ControlTypeID
                                            });
                                        }

                                        if (childDataItems != null && childDataItems.Count == 0)
                                        {
                                            childDataItems = null;
                                        }
                                        // Deleted controls are dropped only after their items have
                                        // been built.
                                        if (!control.Deleted)
                                        {
                                            fieldDataItems.Add(new FieldDataItemUpload
                                            {
                                                ID = control.ID,
                                                MobileDataID = datum.MobileID,
                                                DataID = (datum.ID > 0) ? datum.ID : null,
                                                Data = datum.Data,
                                                DataItems = childDataItems,
                                                ControlTypeID = control.ControlTypeID
                                            });
                                        }
                                    }
                                }
                            }
                        }

                        if (fieldDataItems.Count > 0)
                        {
                            sectionDataItems.Add(new SectionDataItemUpload
                            {
                                ID = cdfSection.ID,
                                FieldDataItems = fieldDataItems,
                                SectionName = cdfSection.Name
                            });
                        }
                    }
                    // FormName and SectionName are taken from the definition's titles, which the
                    // plan builder does not set.
                    if (sectionDataItems.Count > 0)
                    {
                        result.Add(new CustomFormDataUpload
                        {
                            ID = customForm.ID,
                            SectionDataItems = sectionDataItems,
                            FormName=customForm.Title
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Plan version of the upload builder, with these differences: table cells are sent only
        /// for entries at positions above 0, for every column type except labels, even with empty
        /// Data; no ControlTypeID, SectionName or FormName is set; empty or null Data on an
        /// ordinary control is replaced with "" before sending.
        /// </summary>
        public List<CustomFormDataUpload> GetAllCustomFormDataForPlanUpload(Plan plan)
        {
            var result = new List<CustomFormDataUpload>();
            var assignedCustomForms = _customFormDataService.GetAssignedCustomForms(plan);
            foreach (var customForm in assignedCustomForms)
            {
                var formDataIds = PlanFormData.Where(r => r.PlanMobileID == plan.MobileID).Select(r => r.FormDataMobileID);
                var cust = FormData.Where(r => r.CustomFormID == customForm.ID)
                    .Where(t => formDataIds.Contains(t.MobileID))
                    .ToList()
                    .FirstOrDefault();
                int formDataMobileId = (cust == null) ? 0 : cust.MobileID;
                if (formDataMobileId > 0)
                {
                    var sectionDataItems = new List<SectionDataItemUpload>();
                    var cdf = _customFormDataService.GetCDFSectionsForPlansByFormID(customForm.ID, formDataMobileId);
                    foreach (var cdfSection in cdf)
                    {
                        var fieldDataItems = new List<IFieldDataItemUpload>();

                        var cdfselect = _customFormDataService.GetCDFControlsByParentMobileID(cdfSection.MobileID, formDataMobileId);

                        foreach (var control in cdfselect)
                        {
                            if (control != null && control.ControlTypeID != ControlType.Label)
                            {
                                if (control.ControlTypeID == ControlType.DataTable)
                                {
                                    var columnDataItems = new List<ColumnDataItemUpload>();
                                    foreach (var childControl in _customFormDataService.GetCDFControlsByParentMobileID(control.MobileID, formDataMobileId))
                                    {
                                        if (childControl.ControlTypeID != ControlType.Label)
                                        {
                                            if (childControl.ControlData != null && childControl.ControlData.Count > 0)
                                            {
                                                foreach (var childControlData in childControl.ControlData)
                                                {
                                                    // Entries at position 0 are skipped, so only entries
                                                    // at positive positions become cells.
                                                    if (childControlData.RowPosition > 0)
                                                    {
                                                        var childDataItems = new List<DataItemUpload>();

                                                        foreach (var i in childControlData.DataItems)
                                                        {
                                                            childDataItems.Add(new DataItemUpload
                                                            {
                                                                ID = (i.ID > 0) ? i.ID : null,
                                                                MobileID = i.MobileID,
                                                                OptionID = i.OptionID
                                                            });
                                                        }

                                                        if (childDataItems != null && childDataItems.Count == 0)
                                                        {
                                                            childDataItems = null;
                                                        }

                                                        if (!childControl.Deleted)
                                                        {
                                                            columnDataItems.Add(new ColumnDataItemUpload
                                                            {
                                                                ID = (childControl.ID > 0) ? childControl.ID : null,
                                                                MobileDataID = childControlData.MobileID,
                                                                DataID = (childControlData.ID > 0) ? childControlData.ID : null,
                                                                DataItems = childDataItems,
                                                                Data = childControlData.Data,
                                                                RowPosition = childControlData.RowPosition
                                                            });
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (columnDataItems.Count == 0)
                                    {
                                        columnDataItems = null;
                                    }

                                    if (control.ControlData != null && control.ControlData.Count > 0 && control.ControlData[0].MobileID > 0 && !control.Deleted)
                                    {
                                        fieldDataItems.Add(new FieldDataItemUpload
                                        {
                                            ID = control.ID,
                                            MobileDataID = control.ControlData[0].MobileID,
                                            DataID = null,
                                            DataItems = null,
                                            Data = null,
                                            ColumnDataItems = columnDataItems
                                        });
                                    }
                                }
                                else
                                {
                                    if (control.ControlData != null && control.ControlData.Count > 0)
                                    {
                                        var datum = control.ControlData[0];
                                        var childDataItems = new List<DataItemUpload>();

                                        foreach (var i in datum.DataItems)
                                        {
                                            childDataItems.Add(new DataItemUpload
                                            {
                                                ID = (i.ID > 0) ? i.ID : null,
                                                MobileID = i.MobileID,
                                                OptionID = i.OptionID
                                            });
                                        }

                                        if (childDataItems != null && childDataItems.Count == 0)
                                        {
                                            childDataItems = null;
                                        }
                                        // Writes "" back onto the loaded entry, so the payload
                                        // never carries null Data for an ordinary control; nothing
                                        // is saved to the database here.
                                        if (string.IsNullOrEmpty(datum.Data))
                                        {
                                            datum.Data = "";
                                        }
                                        if (!control.Deleted)
                                        {
                                            fieldDataItems.Add(new FieldDataItemUpload
                                            {
                                                ID = control.ID,
                                                MobileDataID = datum.MobileID,
                                                DataID = (datum.ID > 0) ? datum.ID : null,
                                                Data = datum.Data,
                                                DataItems = childDataItems
                                            });
                                        }
                                    }
                                }
                            }
                        }

                        if (fieldDataItems.Count > 0)
                        {
                            sectionDataItems.Add(new SectionDataItemUpload
                            {
                                ID = cdfSection.ID,
                                FieldDataItems = fieldDataItems
                            });
                        }
                    }
                    if (sectionDataItems.Count > 0)
                    {
                        result.Add(new CustomFormDataUpload
                        {
                            ID = customForm.ID,
                            SectionDataItems = sectionDataItems
                        });
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Collects every attachment evidence of the review's custom forms as UploadCDFEvidence,
        /// both for top-level attachment controls and for attachment columns inside data tables.
        /// For each assigned form it walks every ReviewFormData row of the review, not only those
        /// for that form. ReviewID is the review's server ID and PlanID is 0.
        /// </summary>
        public List<UploadCDFEvidence> GetAllCustomFormDataEvidenceForReviewUpload(Review review)
        {
            List<UploadCDFEvidence> result = new List<UploadCDFEvidence>();

            var assignedCustomForms = _customFormDataService.GetAssignedCustomForms(review);

            var customDataFields = new List<CustomFormDataUpload>();
            foreach (var customForm in assignedCustomForms)
            {
                var reviewFormDatas = ReviewFormData.Where(r => r.ReviewMobileID == review.MobileID).ToList();
                foreach (var reviewFormData in reviewFormDatas)
                {

                    var formDataMobileId = reviewFormData.FormDataMobileID;
                    // Sections are requested with this form's id and each link's key in turn; what
                    // comes back for a key of another form depends on
                    // GetCDFSectionsForReviewsByFormID.
                    var cdf = _customFormDataService.GetCDFSectionsForReviewsByFormID(customForm.ID, formDataMobileId, review.ReviewTypeID);
                    foreach (var cdfSection in cdf)
                    {

                        var cdfselect = _customFormDataService.GetCDFControlsByParentMobileID(cdfSection.MobileID, formDataMobileId);

                        foreach (var control in cdfselect)
                        {
                            // Inside a table each entry of an attachment column is one row; its
                            // evidence is tagged with the entry's control ID and RowPosition.
                            if (control.ControlTypeID == ControlType.DataTable)
                            {
                                var dataTableRows = _customFormDataService.GetCDFControlsByParentMobileID(control.MobileID, formDataMobileId);
                                foreach (var dataTableRow in dataTableRows)
                                {
                                    if (dataTableRow.ControlTypeID == ControlType.Attachment)
                                    {
                                        if (dataTableRow.ControlData != null && dataTableRow.ControlData.Count > 0)
                                        {
                                            var datum = dataTableRow.ControlData;
                                            if (datum != null)
                                            {
                                                foreach (var d in datum)
                                                {
                                                    // Evidence is found through the review link lookup
                                                    // by the entry's MobileID; a null result adds
                                                    // nothing.
                                                    var evidences = _evidenceDataService.GetReviewCDFEvidenceByControlMobileID(d.MobileID);
                                                    if (evidences != null)
                                                    {
                                                        foreach (var evidence in evidences)
                                                        {
                                                            var e = new UploadCDFEvidence
                                                            {
                                                                ControlID = d.ControlID,
                                                                InConflict = false,
                                                                Evidence = evidence,
                                                                PlanID = 0,
                                                                ReviewID = review.ID,
                                                                RowPosition = d.RowPosition
                                                            };
                                                            result.Add(e);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (control.ControlTypeID == ControlType.Attachment)
                            {
                                // Outside tables only the first entry is read, and row position is
                                // sent as 0.
                                if (control.ControlData != null && control.ControlData.Count > 0)
                                {
                                    var datum = control.ControlData[0];
                                    if (datum != null)
                                    {
                                        var evidences = _evidenceDataService.GetReviewCDFEvidenceByControlMobileID(datum.MobileID);
                                        if (evidences != null)
                                        {
                                            foreach (var evidence in evidences)
                                            {
                                                var e = new UploadCDFEvidence
                                                {
                                                    ControlID = control.ID,
                                                    InConflict = false,
                                                    Evidence = evidence,
                                                    PlanID = 0,
                                                    ReviewID = review.ID,
                                                    RowPosition = 0
                                                };
                                                result.Add(e);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }



        /// <summary>
        /// Returns all the Plan
        /// evidences matching the Plan mobile id for the selected plan (if
        /// any), ready to be uploaded.
        /// </summary>
        /// 
        /// <param name="plan">An Plan</param>
        /// 
        /// <returns>
        /// A list of UploadCDFEvidence, empty if there are no evidences.
        /// </returns>
        /// 
        public List<UploadCDFEvidence> GetAllCustomFormDataEvidenceForPlanUpload(Plan plan)
        {
            // Plan version of the evidence list: evidence is read through the plan lookup, PlanID
            // is plan.ID.Value and ReviewID is 0. plan.ID must have a value, since reading Value
            // on an empty nullable throws InvalidOperationException.
            List<UploadCDFEvidence> result = new List<UploadCDFEvidence>();

            var assignedCustomForms = _customFormDataService.GetAssignedCustomForms(plan);

            var customDataFields = new List<CustomFormDataUpload>();
            foreach (var customForm in assignedCustomForms)
            {
                // As in the review version, every PlanFormData row of the plan is walked for each
                // assigned form.
                var planFormDatas = PlanFormData.Where(r => r.PlanMobileID == plan.MobileID).ToList();

                foreach (var planFormData in planFormDatas)
                {
                    var formDataMobileId = planFormData.FormDataMobileID;
                    var cdf = _customFormDataService.GetCDFSectionsForPlansByFormID(customForm.ID, formDataMobileId);
                    foreach (var cdfSection in cdf)
                    {

                        var cdfselect = _customFormDataService.GetCDFControlsByParentMobileID(cdfSection.MobileID, formDataMobileId);

                        foreach (var control in cdfselect)
                        {
                            if (control.ControlTypeID == ControlType.DataTable)
                            {
                                var dataTableRows = _customFormDataService.GetCDFControlsByParentMobileID(control.MobileID, formDataMobileId);
                                foreach (var dataTableRow in dataTableRows)
                                {
                                    if (dataTableRow.ControlTypeID == ControlType.Attachment)
                                    {
                                        if (dataTableRow.ControlData != null && dataTableRow.ControlData.Count > 0)
                                        {
                                            var datum = dataTableRow.ControlData;
                                            if (datum != null)
                                            {
                                                foreach (var d in datum)
                                                {
                                                    var evidences = _evidenceDataService.GetPlanCDFEvidenceByControlMobileID(d.MobileID);

                                                    if (evidences != null)
                                                    {
                                                        foreach (var evidence in evidences)
                                                        {
                                                            var e = new UploadCDFEvidence
                                                            {
                                                                ControlID = d.ControlID,
                                                                InConflict = false,
                                                                Evidence = evidence,
                                                                PlanID = plan.ID.Value,
                                                                ReviewID = 0,
                                                                RowPosition = d.RowPosition
                                                            };
                                                            result.Add(e);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (control.ControlTypeID == ControlType.Attachment)
                            {
                                if (control.ControlData != null && control.ControlData.Count > 0)
                                {
                                    var datum = control.ControlData[0];
                                    if (datum != null)
                                    {
                                        var evidences = _evidenceDataService.GetPlanCDFEvidenceByControlMobileID(datum.MobileID);
                                        if (evidences != null)
                                        {
                                            foreach (var evidence in evidences)
                                            {
                                                var e = new UploadCDFEvidence
                                                {
                                                    ControlID = control.ID,
                                                    InConflict = false,
                                                    Evidence = evidence,
                                                    PlanID = plan.ID.Value,
                                                    ReviewID = 0,
                                                    RowPosition = 0
                                                };
                                                result.Add(e);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the review's stored forms the same way as the review upload builder, without
        /// skipping deleted controls. It returns, for each form that yields at least one section
        /// with field items, a CustomFormData carrying only FormID.
        /// </summary>
        public List<CustomFormData> GetAllCustomFormDataForReview(Review review)
        {
            var result = new List<CustomFormData>();
            var assignedCustomForms = _customFormDataService.GetAssignedCustomForms(review);
            foreach (var customForm in assignedCustomForms)
            {
                var formDataIds = ReviewFormData.Where(r => r.ReviewMobileID == review.MobileID).Select(r => r.FormDataMobileID);
                var cust = FormData.Where(r => r.CustomFormID == customForm.ID)
                    .Where(t => formDataIds.Contains(t.MobileID))
                    .ToList()
                    .FirstOrDefault();
                int formDataMobileId = (cust == null) ? 0 : cust.MobileID;
                if (formDataMobileId > 0)
                {
                    var sectionDataItems = new List<SectionDataItemUpload>();
                    var cdf = _customFormDataService.GetCDFSectionsForReviewsByFormID(customForm.ID, formDataMobileId, review.ReviewTypeID);
                    foreach (var cdfSection in cdf)
                    {
                        var fieldDataItems = new List<IFieldDataItemUpload>();

                        var cdfselect = _customFormDataService.GetCDFControlsByParentMobileID(cdfSection.MobileID, formDataMobileId);

                        foreach (var control in cdfselect)
                        {
                            if (control != null && control.ControlTypeID != ControlType.Label)
                            {


                                if (control.ControlTypeID == ControlType.DataTable)
                                {
                                    var columnDataItems = new List<ColumnDataItemUpload>();
                                    foreach (var childControl in _customFormDataService.GetCDFControlsByParentMobileID(control.MobileID, formDataMobileId))
                                    {
                                        if (childControl.ControlTypeID != ControlType.Label)
                                        {
                                            if (childControl.ControlData != null && childControl.ControlData.Count > 0)
                                            {
                                                foreach (var childControlData in childControl.ControlData)
                                                {
                                                    var childDataItems = new List<DataItemUpload>();

                                                    foreach (var i in childControlData.DataItems)
                                                    {
                                                        childDataItems.Add(new DataItemUpload
                                                        {
                                                            ID = (i.ID > 0) ? i.ID : null,
                                                            MobileID = i.MobileID,
                                                            OptionID = i.OptionID,
                                                            ControlTypeID = childControl.ControlTypeID
                                                        });
                                                    }

                                                    if (childDataItems != null && childDataItems.Count == 0)
                                                    {
                                                        childDataItems = null;
                                                    }

                                                    if (childControl.ControlTypeID == ControlType.SingleLine || childControl.ControlTypeID == ControlType.MultiLine || childControl.ControlTypeID == ControlType.Date || childControl.ControlTypeID == ControlType.Checkbox)
                                                    {
                                                        // Same cell rule as the upload: only text, date and
                                                        // checkbox columns with non-empty Data count.
                                                        if (!string.IsNullOrEmpty(childControlData.Data))
                                                        {
                                                            columnDataItems.Add(new ColumnDataItemUpload
                                                            {
                                                                ID = (childControl.ID > 0) ? childControl.ID : null,
                                                                MobileDataID = childControlData.MobileID,
                                                                DataID = (childControlData.ID > 0) ? childControlData.ID : null,
                                                                DataItems = childDataItems,
                                                                Data = childControlData.Data,
                                                                RowPosition = childControlData.RowPosition,
                                                                ControlTypeID = childControl.ControlTypeID
                                                            });
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (columnDataItems.Count == 0)
                                    {
                                        columnDataItems = null;
                                    }

                                    //this should be done, even if we don't have data datatable data to send, let the server cleanup the rows it has for this dataTable
                                    if (control.ControlData != null && control.ControlData.Count > 0 && control.ControlData[0].MobileID > 0)
                                    {
                                        fieldDataItems.Add(new FieldDataItemUpload
                                        {
                                            ID = control.ID,
                                            MobileDataID = control.ControlData[0].MobileID,
                                            DataID = null,
                                            DataItems = null,
                                            Data = null,
                                            ColumnDataItems = columnDataItems,
                                            ControlTypeID = control.ControlTypeID
                                        });
                                    }
                                }
                                else
                                {
                                    if (control.ControlData != null && control.ControlData.Count > 0)
                                    {
                                        var datum = control.ControlData[0];
                                        var childDataItems = new List<DataItemUpload>();

                                        foreach (var i in datum.DataItems)
                                        {
                                            childDataItems.Add(new DataItemUpload
                                            {
                                                ID = (i.ID > 0) ? i.ID : null,
                                                MobileID = i.MobileID,
                                                OptionID = i.OptionID,
                                                ControlTypeID = control.ControlTypeID
                                            });
                                        }

                                        if (childDataItems != null && childDataItems.Count == 0)
                                        {
                                            childDataItems = null;
                                        }
                                        fieldDataItems.Add(new FieldDataItemUpload
                                        {
                                            ID = control.ID,
                                            MobileDataID = datum.MobileID,
                                            DataID = (datum.ID > 0) ? datum.ID : null,
                                            Data = datum.Data,
                                            DataItems = childDataItems,
                                            ControlTypeID = control.ControlTypeID
                                        });
                                    }
                                }
                            }
                        }

                        if (fieldDataItems.Count > 0)
                        {
                            sectionDataItems.Add(new SectionDataItemUpload
                            {
                                ID = cdfSection.ID,
                                FieldDataItems = fieldDataItems,
                                SectionName = cdfSection.Name
                            });
                        }
                    }
                    if (sectionDataItems.Count > 0)
                    {
                        // Only FormID is filled in; the section list built above decides whether
                        // the form is included but is not attached to the result.
                        result.Add(new CustomFormData
                        {
                            FormID = customForm.ID
                        });
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
