/*
 * Declares local access to custom forms and their controls for reviews, plans and plan templates.
 * It covers storing forms, checking whether any apply, navigating sections and child controls,
 * listing assigned or publishable forms, and mapping a form to the form-data mobile ID of the
 * record that owns it. Most control lookups take a formDataMobileId with the form or control ID,
 * so a control is resolved within one owner's form data.
 */
using Meldaro.Enums;
using Meldaro.Models.Database;
using System.Collections.Generic;

namespace Meldaro.Services.Database.Interfaces
{
    public interface ICustomFormDataService
    {
        void InsertUpdateCustomForms(List<CustomForm> customForms);
        List<CustomForm> GetCustomFormsForReviews(Review review);

        bool CDFAvailableForReviews(Review review);
        bool CDFAvailableForPlans(Plan plan);

        Control GetReviewControlByMobileID(int reviewMobileId, int mobileId, int formDataMobileId);
        Control GetPlanControlByMobileID(int planMobileId, int mobileId, int formDataMobileId);

        //For Control
        List<Control> GetCDFControlsByParentMobileID(int parentMobileId, int formDataMobileId);
        string GetCDFTitleByFormID(int id, int formDataMobileId);

        //For Reviews
        List<Control> GetCDFSectionsForReviewsByFormID(int formId, int formDataMobileId, int reviewTypeId);
        /// <summary>
        /// The review section and form lookups also take a review type ID, which the plan versions
        /// do not.
        /// </summary>
        List<Control> GetCDFSectionControlsForReviewsBySectionMobileID(int sectionMobileID, int customFormId, int formDataMobileId, int reviewTypeId);
        CustomForm GetCDFForReviewsByFormID(int id, int formDataMobileId, int reviewTypeId);

        //For Plans and Plan Tasks
        List<Control> GetCDFSectionsForPlansByFormID(int formId, int formDataMobileId);
        List<Control> GetCDFSectionControlsForPlansBySectionMobileID(int sectionMobileID, int customFormId, int formDataMobileId);
        CustomForm GetCDFForPlansByFormID(int id, int formDataMobileId);

        Control GetCDFControlByParentMobileID(int parentMobileID, int formDataMobileId);

        //For assigned cdf for a review, plan and plan templates
        List<CustomForm> GetAssignedCustomForms(Review review);
        List<CustomForm> GetAssignedCustomForms(Plan plan);
        List<CustomForm> GetAssignedCustomForms(PlanTemplate planTemplate);

        //For publish options for review, plans and plan task
        List<CustomForm> GetAllCustomFormsForPublishOption(Review review, PublishOption publishOption);
        /// <summary>
        /// The plan overload adds a published flag that the review overload lacks.
        /// </summary>
        List<CustomForm> GetAllCustomFormsForPublishOption(Plan plan, PublishOption publishOption, bool published);

        Control GetControlByMobileID(int mobileId, int formDataMobileId);
        ControlData GetControlDataByRowSelected(Control control);
        /// <summary>
        /// These return the form-data mobile ID for a form on a review, a plan or a plan template;
        /// plan templates are keyed by ID, not mobile ID.
        /// </summary>
        int GetFormDataMobileIdByCustomFormIDForReview(int reviewMobileId, int formId);
        int GetFormDataMobileIdByCustomFormIDForPlan(int planMobileId, int formId);
        int GetFormDataMobileIdByTemplateID(int planTemplateId, int formId);
    }
}
