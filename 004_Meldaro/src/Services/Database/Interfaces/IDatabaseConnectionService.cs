namespace Meldaro.Services.Database.Interfaces
{
    using System;

    using Meldaro.Configuration.Enums;
    using Meldaro.Databases;

    /// <summary>
    /// Opens and holds the app's local databases. Config, login and error are set up on their own,
    /// while the main database is opened per server and user.
    /// </summary>
    public interface IDatabaseConnectionService
    {
        /// <summary>
        /// Gets the Config Database.
        /// </summary>
        ConfigDatabase DbConfig { get; }

        /// <summary>
        /// Gets the Main Database.
        /// </summary>
        MainDatabase DbMain { get; }

        /// <summary>
        /// Gets the login database.
        /// </summary>
        LoginDatabase DbLogin { get; }

        /// <summary>
        /// Gets the error database.
        /// </summary>
        ErrorDatabase DbError { get; }

        /// <summary>
        /// Triggers when a new Config database is created.
        /// </summary>
        event EventHandler NewConfigDatabaseCreatedReceived;

        /// <summary>
        /// Triggers when a new Login database is created.
        /// </summary>
        event EventHandler NewLoginDatabaseCreatedReceived;

        /// <summary>
        /// Triggers when a new Error database is created.
        /// </summary>
        event EventHandler NewErrorDatabaseCreatedReceived;

        /// <summary>
        /// Triggers when the ConfigDb is created.
        /// </summary>
        event EventHandler ExistsConfigDatabaseCreatedReceived;

        /// <summary>
        /// Sets up the config database. Either NewConfigDatabaseCreatedReceived or
        /// ExistsConfigDatabaseCreatedReceived signals the outcome.
        /// </summary>
        void InitDbConfig();
        /// <summary>
        /// Sets up the login database, which holds keychains and login users for offline sign-in.
        /// </summary>
        void InitDbLogin();
        /// <summary>
        /// Sets up the error database that error and warning records are written to.
        /// </summary>
        void InitDbError();
        /// <summary>
        /// Opens the main database for one user on one server, so DbMain must not be read before
        /// this is called for the signed-in user.
        /// </summary>
        public void InitDbMain(ServerType serverId, int userId);
    }
}
