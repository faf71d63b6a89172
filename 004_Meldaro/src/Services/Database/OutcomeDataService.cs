/*
 * Saves outcome records to the main SQLite database, updating rows whose ID already exists and
 * inserting the rest. The bulk path first clears the outcomes of the organisation whose ID is held
 * in the app state.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
	public class OutcomeDataService : IOutcomeDataService
	{
		readonly IDatabaseConnectionService _connection;
		readonly IAppStateHolder _appStateHolder;
		TableQuery<Outcome> Outcome
		{
			get
			{
				return _connection.DbMain.Outcome;
			}
		}

		public OutcomeDataService(IDatabaseConnectionService databaseConnectionService, IAppStateHolder appStateHolder)
		{
			_connection = databaseConnectionService;
			_appStateHolder = appStateHolder;
		}

		public bool CheckOutcomeExists(Outcome outcome)
		{
			var check = Outcome.FirstOrDefault(e => e.ID == outcome.ID);

			// A match with an ID of 0 or below counts as absent, so the outcome is inserted rather
			// than updated.
			if (check != null && check.ID > 0)
			{
				outcome.ID = check.ID;
				return true;
			}
			else return false;

		}

		public Outcome InsertUpdateOutcome(Outcome outcome)
		{
			if (CheckOutcomeExists(outcome))
				_connection.DbMain.Update(outcome);
			else
				_connection.DbMain.Insert(outcome);

			return outcome;
		}
		public List<Outcome> InsertUpdateOutcomes(List<Outcome> outcomes)
		{
			if (outcomes != null)
			{
				// After this delete the current organisation's outcomes are gone, so the loop
				// inserts them. A null list deletes nothing, and an empty list leaves the
				// organisation with no outcomes.
				Outcome.Delete(a => a.OrganisationID == _appStateHolder.OrganisationID);

				foreach (var item in outcomes)
				{
					InsertUpdateOutcome(item);				
				}
			}

			return outcomes;
		}
	}
}
