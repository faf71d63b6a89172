/*
 * Extension methods that create groups of sqlite-net tables on a connection, one group for login
 * data and one for main data.
 */
using Meldaro.Models.Database;
using SQLite;

namespace Meldaro.Extensions
{
    public static class SqlLiteExtensions
    {
        /// <summary>
        /// CreateTable creates a missing table and adds missing columns to an existing one, so
        /// repeated calls are harmless.
        /// </summary>
        public static void CreateLoginTablesIfNotExist(this SQLiteConnection connection)
        {
            connection.CreateTable<LoginUser>();
            connection.CreateTable<Keychain>();
            connection.CreateTable<KeychainUser>();
        }

        public static void CreateMainTablesIfNotExist(this SQLiteConnection connection)
        {
            connection.CreateTable<User>();
            // Models.Models.File resolves to Meldaro.Models.Models.File, not System.IO.File.
            connection.CreateTables<Standard, Models.Models.File>();
            connection.CreateTable<Models.Database.Configuration>();
            connection.CreateTables<DeviceFile, Thumbnail>();
        }

        public static void ResetAutoIncrement<T>(this SQLiteConnection connection)
        {
            connection.Execute($"", "");
        }
    }
}
