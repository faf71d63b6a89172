/*
 * Opens the config SQLite file in the user's documents folder and sets it up on first run. The
 * constructor checks for the file before connecting, because connecting creates it. A new file
 * gets its ConfigStorage table and user_version 1, then raises newDatabaseCreated; an existing
 * file raises databaseExists instead. If setup fails on a new file, the connection is closed and
 * the file deleted before the exception is rethrown.
 */
using System.IO;
using SQLite;
using System;
using Meldaro.Models.Database;
using ConfigStorage = Meldaro.Models.Database.ConfigStorage;

namespace Meldaro.Databases
{
    public class ConfigDatabase : Database
    {
        /// <summary>
        /// Each access starts a new sqlite-net query over the ConfigStorage table.
        /// </summary>
        public TableQuery<ConfigStorage> ConfigStorage => Connection.Table<ConfigStorage>();
        public static string EncryptedPath => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "configdb.sqlite");

        public ConfigDatabase(string key, EventHandler newDatabaseCreated, EventHandler databaseExists)
            : base(EncryptedPath, key)
        {
            var exists = File.Exists(EncryptedPath);
            try
            {
                CreateIfNotExistAndConnect();

                if (!exists)
                {
                    CreateTables();
                    SetVersion(1);
                    newDatabaseCreated?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    databaseExists?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
                // A file created by this attempt is removed so the next run sets it up again.
                if (!exists)
                {
                    try
                    {
                        // Closing comes first so the open handle doesn't block the delete. A
                        // failure here is swallowed so that the exception rethrown below is the
                        // original one.
                        Connection?.Close();
                        File.Delete(EncryptedPath);
                    }
                    catch (Exception) { }
                }
                throw;
            }
        }

        private void CreateTables()
        {
            Connection.CreateTable<ConfigStorage>();
        }
    }
}
