/*
 * Declares storage of LearnerStatus lists; every call takes an organisation ID, including the
 * lookup of a single status by its ID.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface ILearnerStatusDataService
    {
        void InsertUpdateLearnerStatus(int organisationId, List<LearnerStatus> learnerStatuses);

        List<LearnerStatus> GetLearnerStatus(int organisationId);

        LearnerStatus GetLearnerStatusById(int organisationId, int LearnerStatusID);
    }
}
