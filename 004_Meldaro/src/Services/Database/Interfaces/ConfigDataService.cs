/*
 * Reads and writes ConfigStorage rows in the config database reached through the connection
 * service. InsertUpdateConfigStorage decides between update and insert by looking for a stored row
 * with the same ID. The two getters search the same table by MobileID or by ID.
 */
using System.Linq;
using Meldaro.Models.Database;
using Meldaro.Services.Database;

namespace Meldaro.Services.Database.Interfaces
{
    public class ConfigDataService : IConfigDataService
    {
        private readonly IDatabaseConnectionService _connection;

        public ConfigDataService(IDatabaseConnectionService databaseConnectionService)
        {
            this._connection = databaseConnectionService;
        }

        /// <summary>
        /// Matches on ID and, when a row is found, copies the stored MobileID onto the incoming
        /// object. For example, an object with ID 5 and MobileID 0 goes to Update carrying the
        /// stored row's MobileID, such as 12.
        /// </summary>
        private bool CheckConfigStorageExists(ConfigStorage configStorage){
            ConfigStorage result = ConfigStorage.FirstOrDefault(c => c.ID == configStorage.ID);

            if (result != null)
            {
                configStorage.MobileID = result.MobileID;
                return true;
            }
            return false;
        }

        public void InsertUpdateConfigStorage(ConfigStorage configStorage)
        {
            if (CheckConfigStorageExists(configStorage))
            {
                _connection.DbConfig.Update(configStorage);
            }
            else
            {
                _connection.DbConfig.Insert(configStorage);
            }
        }

        public ConfigStorage GetConfigStorageByMobileId(int mobileId)
        {
            // Zero is treated as no id and returns null without querying. Otherwise the result is
            // the first row with a matching MobileID, or null if there is none.
            if (mobileId == 0)
            {
                return null;
            }
            return ConfigStorage.FirstOrDefault(c => c.MobileID == mobileId);
        }
        public ConfigStorage GetConfigStorageById(int id)
        {
            // As with the MobileID lookup, an id of zero returns null before any query is made.
            if (id == 0){
                return null;
            }
            return ConfigStorage.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>
        /// Goes through _connection.DbConfig on every use rather than being stored, so each lookup
        /// queries whatever connection the service currently holds.
        /// </summary>
        private SQLite.TableQuery<ConfigStorage> ConfigStorage
        {
            get
            {
                return this._connection.DbConfig.ConfigStorage;
            }
        }
    }
}
