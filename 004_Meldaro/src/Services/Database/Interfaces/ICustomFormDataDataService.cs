using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using System.Collections.Generic;

namespace Meldaro.Services.Database.Interfaces
{
    /// <summary>
    /// Local store for custom form data attached to reviews, plans and plan templates. FeatureType
    /// chooses which parent the control data belongs to.
    /// </summary>
    public interface ICustomFormDataDataService
    {
        /// <summary>
        /// Records which custom forms are assigned to the given parent.
        /// </summary>
        void InsertReviewCustomFormIDs(int reviewMobileId, List<int> customFormIds);
        void InsertPlanCustomFormIDs(int planMobileId, List<int> customFormIds);
        void InsertPlanTemplateCustomFormIDs(int planTemplateId, List<int> customFormIds);

        void InsertUpdateSingleControlData(int formDataMobileID, ControlData controlData, FeatureType featureType);
        void InsertUpdateControlData(int formDataMobileID, List<ControlData> controlDatas, FeatureType featureType);
        /// <summary>
        /// Links evidence to one row of control data. CheckCDFEvidenceExists can be used to avoid
        /// duplicate links.
        /// </summary>
        void InsertReviewCDFEvidence(int evidenceMobileId, int controlDataMobileId);
        void InsertPlanCDFEvidence(int evidenceMobileId, int controlDataMobileId);
        void CreateControlData(Control c, int formDataMobileId, FeatureType featureType);
        void ParseFormDataForReview(int ReviewMobileID, List<CustomFormData> customFormDatas); //Used to parse & insert form datas for a Review
        void CreateNewFormDataForReview(Review review); //Creates a new row for editors (i.e. learners)
        void ParseFormDataForPlan(int PlanMobileID, List<CustomFormData> customFormDatas); //Used to parse & insert form datas for a Plan
        void CreateNewFormDataForPlan(Plan plan);
        /// <summary>
        /// Seeds a plan's form data from the forms of its template.
        /// </summary>
        void CreateNewFormDataForPlanFromTemplate(Plan plan, PlanTemplate planTemplate);
        void ParseFormDataForPlanTemplate(int planTemplateID, List<CustomFormData> customFormDatas); //Used to parse & insert form datas for a PlanTemplate

        //Used by editors to add a new rows to the forms.
        List<Control> AddNewRow(int parentMobileId, int formDataMobileId, FeatureType featureType);

        bool CheckCDFEvidenceExists(int evidenceMobileId, int controlDataMobileId);
        /// <summary>
        /// Builds the upload shape, with sections and field data items, for the review's forms.
        /// </summary>
        List<CustomFormDataUpload> GetAllCustomFormDataForReviewUpload(Review review);
        List<CustomFormDataUpload> GetAllCustomFormDataForPlanUpload(Plan plan);

        /// <summary>
        /// Writes server IDs onto local rows after an upload. The mobile ID stays the key.
        /// </summary>
        void UpdateFieldDataId(int mobileId, int id);
        void UpdateFieldItemId(int mobileId, int id);

        List<UploadCDFEvidence> GetAllCustomFormDataEvidenceForReviewUpload(Review review);
        List<UploadCDFEvidence> GetAllCustomFormDataEvidenceForPlanUpload(Plan plan);
    }
}
