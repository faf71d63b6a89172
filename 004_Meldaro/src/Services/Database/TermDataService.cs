/*
 * Writes terminology rows to the local database, either one at a time or a whole list through
 * InsertAll, with no check for rows that are already stored.
 */
using System.Collections.Generic;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using SQLite;

namespace Meldaro.Services.Database
{
	public class TermDataService : ITermDataService
	{
		private readonly IDatabaseConnectionService _connection;

		public TermDataService(IDatabaseConnectionService databaseConnectionService)
		{
			_connection = databaseConnectionService;
		}

		public void Insert(Models.Database.Terminology terminology)
		{			
			_connection.DbMain.Insert(terminology);
		}
		public void InsertTerminologies(List<Models.Database.Terminology> terminology)
		{
			_connection.DbMain.InsertAll(terminology);
		}
	}
}
