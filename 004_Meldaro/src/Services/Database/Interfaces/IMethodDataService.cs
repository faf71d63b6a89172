/*
 * Declares the Method store contract, split into primary, secondary and support methods: saving,
 * deletion for a whole organisation, and lookups by ID, user, assessment mobile ID or
 * organisation.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Enums;
    using Meldaro.Models.Database;

    public interface IMethodDataService
    {
        void InsertMethod(List<Method> methods);

        void InsertUpdateMethods(List<Method> methods);

        void DeleteMethodsForOrganisation(int organisationId);

        List<Method> GetSecondaryMethodsByAssessmentMobileId(int assessmentMobileId);

        List<Method> GetSupportMethodsByAssessmentMobileId(int assessmentMobileId);
        
        Method GetPrimaryMethodByID(int id);

        List<Method> GetMethodsFromInts(List<int> methodsIds);

        List<Method> GetPrimaryMethodsForUser(User user);

        List<Method> GetPrimaryMethods();

        List<Method> GetPrimaryMethodsForAssessmentTask(int organisationId);

        List<Method> GetSecondaryMethods();

        List<Method> GetSupportMethods();
        
        /// <summary>
        /// Answers one MethodSetting flag for one primary method ID as a bool.
        /// </summary>
        bool GetPrimaryMethodSettings(int methodId, MethodSetting settingId);
    }
}
