/*
 * Writes Log rows to the local database and reads back the date of the row whose text is "Database
 * created". When that row is absent, a fixed earliest-date constant is returned instead.
 */
using System;
using System.Linq;
using SQLite;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Models.Database;

namespace Meldaro.Services.Database
{
    public class LogDataService : ILogDataService
    {
        readonly IDatabaseConnectionService _connection;

        TableQuery<Log> Log => _connection.DbMain.Log;
        
        public LogDataService(IDatabaseConnectionService databaseConnectionService)
        {
            _connection = databaseConnectionService;
        }

        /// <summary>
        /// With this constructor _connection stays null, and every method below dereferences it.
        /// </summary>
        public LogDataService()
        {
        }

        public void Insert(Log log)
        {
            _connection.DbMain.Insert(log);
        }

        public void InsertLog(string text)
        {
            // The entry is timestamped in UTC at insert time.
            var log = new Log { Date = DateTime.UtcNow, LogDescription = text };
            _connection.DbMain.Insert(log);
        }

        public DateTime GetDatabaseCreated()
        {
            // Needs an exact text match, and returns the first such row if several exist.
            var log = _connection.DbMain.Log.FirstOrDefault(log => log.LogDescription == "Database created");
            if (log != null)
            {
                return log.Date;
            }

            // DateTime.Parse followed by ToUniversalTime treats the parsed value as local time
            // unless the string carries an offset.
            return DateTime.Parse(Constants.StringConstants.EARLIEST_DATE).ToUniversalTime();
        }
    }
}
