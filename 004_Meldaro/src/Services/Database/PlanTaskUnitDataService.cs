/*
 * Holds a database connection, a written question form service and a user service, and exposes the
 * plan, plan task unit, plan evidence, document version, feedback evidence and evidence tables as
 * query accessors. The class declares nothing beyond these and a constructor that stores its three
 * dependencies, so it runs no queries itself.
 */
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Enums;

namespace Meldaro.Services.Database
{
    public class PlanTaskUnitDataService : IPlanTaskUnitDataService
    {
        private readonly IDatabaseConnectionService _connection;
        private readonly IWrittenQuestionFormDataService _writtenQuestionFormDataService;
        private readonly IUserDataService _userDataService;

        /// <summary>
        /// Each accessor re-reads its table from _connection.DbMain on every use.
        /// </summary>
        private SQLite.TableQuery<Plan> Plan => _connection.DbMain.Plan;
        private SQLite.TableQuery<PlanTaskUnits> PlanTaskUnit => _connection.DbMain.PlanTaskUnits;
        private SQLite.TableQuery<PlanEvidence> PlanEvidence => _connection.DbMain.PlanEvidence;
        private SQLite.TableQuery<DocumentVersion> DocumentVersion => _connection.DbMain.DocumentVersion;
        private SQLite.TableQuery<FeedbackEvidence> FeedbackEvidence => _connection.DbMain.FeedbackEvidence;
        private SQLite.TableQuery<Evidence> Evidence => _connection.DbMain.Evidence;
   

        public PlanTaskUnitDataService(IDatabaseConnectionService databaseConnectionService,
            IWrittenQuestionFormDataService writtenQuestionFormDataService,
            IUserDataService userDataService)
        {
            _connection = databaseConnectionService;
            _writtenQuestionFormDataService = writtenQuestionFormDataService;
            _userDataService = userDataService;
        }

      
    }
}
