/*
 * Declares custom form data sync and validation. Sync reports through its own success and error
 * events, while the validation methods return bools directly. Reviews and plans get matching
 * overloads of ValidateForm and ValidateForUser, and sections and single controls are addressed by
 * the form data mobile id.
 */
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Enums;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
    public interface ICustomFormDataUtilService
    {
        event System.EventHandler<System.EventArgs> OnSyncCustomFormUtilSuccess;
        event ErrorHandler<Api.Responses.ErrorEventArgs> OnSyncCustomFormUtilError;

        void Sync();
        bool ValidateForm(Review review, CustomForm customForm, PublishOption publishOption);
        bool ValidateForm(Plan plan, CustomForm customForm, PublishOption publishOption);
        bool ValidateSection(int customFormId, Control sectionControl, int formDataMobileId, int reviewTypeId);
        bool ValidateForUser(Review review, User user);
        bool ValidateForUser(Plan plan, User user);
        bool SectionFilledIn(List<Control> controls, int formDataMobileId);
        /// <summary>
        /// Returns a Control rather than a bool, so the caller gets a control back for the given
        /// form data id.
        /// </summary>
        Control CheckControlDataExists(Control control, int formDataMobileId);
        void InsertUpdateSingleControlData(int formDataMobileId, Control control, string data, FeatureType featureType);
    }
}
