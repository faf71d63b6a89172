namespace Meldaro.Constants
{
    /// <summary>
    /// Class of constants relating to the databases used for this app.
    /// </summary>
    internal static class DatabaseConstants
	{
		public const string DATABASE_ENCRYPTION_KEY = "YOUR_DATABASE_ENCRYPTION_KEY";

		public const string DELETE_KEYCHAIN_USERS = "DELETE FROM KeychainUser WHERE KeychainMobileID = ?";
		public const string GET_KEYCHAIN_BY_KEYCHAIN_ID = "SELECT * FROM Keychain WHERE KeychainID = ?";
		public const string GET_KEYCHAIN_BY_KEYCHAIN_MOBILE_ID = "SELECT * FROM KeychainUser WHERE KeychainMobileID = ?";
		public const string GET_KEYCHAIN_USER_BY_MOBILE_ID = "SELECT * FROM KeychainUser WHERE KeychainMobileID = ?";
		/// <summary>
		/// SQLite returns the rowid of the most recent successful insert on the same connection, so
		/// this must run on the connection that did the insert.
		/// </summary>
		public const string GET_LAST_INSERT_ROW_ID = "SELECT last_insert_rowid()";
		public const string GET_VERSION = "PRAGMA user_version";
		public const string INSERT_KEYCHAIN = "SELECT MobileID FROM Keychain WHERE KeychainID = ?";

		#region Config
		public const int CONFIG_DB_VERSION = 1;
		public const string CONFIG_ENCRYPTION_KEY = "YOUR_CONFIG_ENCRYPTION_KEY";
		public const string CONFIG_DATABASE_NAME_ENCRYPTED = "configdb.sqlite"; // database filename
		#endregion

		#region Login
		public const string KEY = "YOUR_LOGIN_DATABASE_KEY";
		public const string LOGIN_DATABASE_NAME_ENCRYPTED = "logindb.sqlite"; // database filename
		public const int LOGIN_DB_VERSION = 1; // database version used to upgrade database
		public const string LOGIN_USER_EXISTS = "SELECT MobileID FROM LoginUser WHERE Username = ? AND ServerID = ?";
		#endregion

		#region Main
		public const string MAIN_DATABASE_NAME_ENCRYPTED = "maindb.sqlite";
		public const int MAIN_DB_VERSION = 1;
		#endregion

		#region Error Table
		public const string ERROR_DATABASE_KEY = "YOUR_ERROR_DATABASE_KEY";
		public const string ERROR_DATABASE_NAME_ENCRYPTED = "errordb.sqlite";
		public const int ERROR_DB_VERSION = 1;
		#endregion

		#region Generic
		/// <summary>
		/// SQLite leaves foreign key enforcement off by default, and this setting lasts only for
		/// one connection, so it has to be issued on each new connection.
		/// </summary>
		public const string SET_FOREIGN_KEY = "PRAGMA foreign_keys = ON;";
		public const string SET_VERSION = "PRAGMA user_version = ";
		public const bool STORE_DATE_TIME_AS_TICKS = false;
        #endregion

        #region Logging
        public const string LOG_DATABASE_CREATED = "Database created";
		public const string LOG_DATABASE_UPDATED = "Database updated";
		#endregion
    }
}
