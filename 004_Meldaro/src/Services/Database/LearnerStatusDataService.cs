/*
 * Upserts LearnerStatus rows for one organisation and reads them back. A row counts as existing
 * when ID and OrganisationID both match a stored row with a positive MobileID, and before
 * updating, the stored MobileID is copied onto the incoming object.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Models.Database;

namespace Meldaro.Services.Database
{
    public class LearnerStatusDataService : ILearnerStatusDataService
    {

        readonly IDatabaseConnectionService _connection;

        TableQuery<LearnerStatus> LearnerStatus => _connection.DbMain.LearnerStatus;
        

        public LearnerStatusDataService(IDatabaseConnectionService databaseConnectionService)
        {
            _connection = databaseConnectionService;
        }

        /// <summary>
        /// Null input or a non-positive ID returns false, so such statuses are always inserted. A
        /// matching row whose MobileID is not positive also returns false.
        /// </summary>
        bool CheckLearnerStatusExists(LearnerStatus learnerStatus)
        {
            // ID is greater than 0, so check if the the LearnerStatus exists in the local mobile database
            if (learnerStatus != null && learnerStatus.ID > 0)
            {
                var checkLearnerStatus = _connection.DbMain.LearnerStatus.FirstOrDefault(l => l.ID == learnerStatus.ID && l.OrganisationID == learnerStatus.OrganisationID);
                return checkLearnerStatus != null && checkLearnerStatus.MobileID > 0;
            }

            return false;
        }

        public void InsertUpdateLearnerStatus(int organisationId, List<LearnerStatus> learnerStatuses)
        {
            foreach (var learnerStatus in learnerStatuses)
            {
                // Stamped before the existence check because the check matches on OrganisationID.
                learnerStatus.OrganisationID = organisationId;

                if (CheckLearnerStatusExists(learnerStatus))
                {
                    UpdateLearnerStatus(learnerStatus);
                }
                else
                {
                    InsertLearnerStatus(learnerStatus);
                }
            }
        }

        void InsertLearnerStatus(LearnerStatus learnerStatus)
        {
            _connection.DbMain.Insert(learnerStatus);
        }

        void UpdateLearnerStatus(LearnerStatus learnerStatus)
        {
            // The row is looked up again; it is non-null only because CheckLearnerStatusExists
            // found it just before, and calling this without that check can throw on a missing
            // row.
            var existingLearnerStatus = LearnerStatus.FirstOrDefault(l => l.ID == learnerStatus.ID && l.OrganisationID == learnerStatus.OrganisationID);
            // Ensures the object handed to Update carries the local MobileID rather than the value
            // that came in.
            learnerStatus.MobileID = existingLearnerStatus.MobileID;
            _connection.DbMain.Update(learnerStatus);
        }

        public List<LearnerStatus> GetLearnerStatus(int organisationId)
        {
            return LearnerStatus.Where(l => l.OrganisationID == organisationId).ToList();
        }

        public LearnerStatus GetLearnerStatusById(int organisationId, int LearnerStatusID)
        {
            return LearnerStatus.FirstOrDefault(l => l.OrganisationID == organisationId && l.ID == LearnerStatusID);
        }
    }
}
