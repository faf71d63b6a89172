/*
 * Holds the handles to the four local databases that the data services read and write through.
 * Each handle stays null until its own Init method runs. Config, login and error each get an event
 * to raise when their database is created, and config also gets one for when it already exists.
 * InitDbMain takes a server and a user and replaces DbMain with a handle for that pair on every
 * call.
 */
using Meldaro.Configuration.Enums;
using Meldaro.Databases;
using Meldaro.Services.Database.Interfaces;
using System;

namespace Meldaro.Services.Database
{
    public class DatabaseConnectionService : IDatabaseConnectionService
    {
        /// <summary>
        /// Handlers must be attached before the matching Init call, because the event's current
        /// delegate is passed as a value into the database constructor, so later subscribers are
        /// not seen.
        /// </summary>
        public event EventHandler NewConfigDatabaseCreatedReceived;
        public event EventHandler NewLoginDatabaseCreatedReceived;
        public event EventHandler NewErrorDatabaseCreatedReceived;
        public event EventHandler ExistsConfigDatabaseCreatedReceived;

        public ConfigDatabase DbConfig { get; private set; }
        public LoginDatabase DbLogin { get; private set; }
        public MainDatabase DbMain { get; private set; }
        public ErrorDatabase DbError { get; private set; }

        public DatabaseConnectionService()
        {
        }

        public void InitDbConfig()
        {
            DbConfig = new ConfigDatabase("597996DA-9838-4F1F-9604-DA3FD19A5378", NewConfigDatabaseCreatedReceived, ExistsConfigDatabaseCreatedReceived);
        }

        public void InitDbLogin()
        {
            DbLogin = new LoginDatabase("uk.co.eportfolio.x", NewLoginDatabaseCreatedReceived);
        }

        public void InitDbMain(ServerType serverId, int userId)
        {
            DbMain = new MainDatabase("uk.co.eportfolio.x", serverId, userId);
        }

        public void InitDbError()
        {
            DbError = new ErrorDatabase("uk.co.eportfolio.x", NewErrorDatabaseCreatedReceived);
        }
    }
}
