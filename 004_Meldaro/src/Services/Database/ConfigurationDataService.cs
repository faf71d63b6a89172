/*
 * Stores the app configuration in the main local database, where inserting first clears every
 * existing Configuration row so only the new one remains.
 */
using Meldaro.Services.Database.Interfaces;
using Meldaro.Models.Database;

namespace Meldaro.Services.Database
{
    using Configuration = Meldaro.Models.Database.Configuration;
    public class ConfigurationDataService : IConfigurationDataService
    {
        private readonly IDatabaseConnectionService _connection;

        public ConfigurationDataService(IDatabaseConnectionService databaseConnectionService)
        {
            _connection = databaseConnectionService;
        }

        public void InsertConfiguration(Configuration config)
        {
            _connection.DbMain.DeleteAll<Configuration>();
            _connection.DbMain.Insert(config);
        }

        public void UpdateConfiguration(Configuration config)
        {
            // Update writes to the row matching the object's primary key, so the object must
            // already be stored.
            _connection.DbMain.Update(config);
        }
    }
}
