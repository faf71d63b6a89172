/*
 * Provides two keyed SQLite databases, each a file in the user's documents folder, built on the
 * shared Database base class. Each constructor records whether the file existed, then connects
 * through the base class. A database with no file beforehand gets its tables created, its version
 * set to 1, and the caller's event raised. If any step fails for such a new database, the
 * connection is closed and the file deleted before the exception is rethrown.
 */
using System;
using Meldaro.Models.Database;
using SQLite;
using Xamarin.Essentials;

namespace Meldaro.Databases
{
    public class ErrorDatabase : Database
    {
        public TableQuery<Error> Error => Connection.Table<Error>();

        public static string EncryptedPath => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "errordb.sqlite");

        public ErrorDatabase(string key, EventHandler newDatabaseCreated) : base(EncryptedPath, key)
        {
            // Starts true, so a failure before the existence check deletes no file.
            bool DatabaseExist = true;
            try
            {
                Console.WriteLine(EncryptedPath);
                // Read before the connect call, so it reflects the file's state before anything is
                // created there.
                DatabaseExist = System.IO.File.Exists(EncryptedPath);

                CreateIfNotExistAndConnect();

                if (!DatabaseExist)
                {
                    CreateTables();
                    SetVersion(1);
                    // Raised only after tables and version are in place.
                    newDatabaseCreated?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
                if (!DatabaseExist)
                {
                    Connection?.Close();
                    System.IO.File.Delete(EncryptedPath);
                }
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }

        private void CreateTables()
        {
            Connection.CreateTable<Error>();
        }
    }

    /// <summary>
    /// Follows the same create-or-open lifecycle as ErrorDatabase, but uses a separate file and
    /// three tables.
    /// </summary>
    public class LoginDatabase : Database
    {
        public TableQuery<Keychain> KeyChain => Connection.Table<Keychain>();
        public TableQuery<KeychainUser> KeychainUser => Connection.Table<KeychainUser>();

        public TableQuery<LoginUser> LoginUser => Connection.Table<LoginUser>();

        public static string EncryptedPath => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "logindb.sqlite");

        public LoginDatabase(string key, EventHandler newDatabaseCreated) : base(EncryptedPath, key)
        {
            bool DatabaseExist = true;
            try
            {
                Console.WriteLine(EncryptedPath);
                DatabaseExist = System.IO.File.Exists(EncryptedPath);

                CreateIfNotExistAndConnect();

                if (!DatabaseExist)
                {
                    CreateTables();
                    SetVersion(1);
                    newDatabaseCreated?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
                if (!DatabaseExist)
                {
                    Connection?.Close();
                    System.IO.File.Delete(EncryptedPath);
                }
                throw;
            }
        }

        private void CreateTables()
        {
            // All three login tables are created in one call.
            Connection.CreateTables<LoginUser, Keychain, KeychainUser>();
        }
    }
}
