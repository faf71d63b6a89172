/*
 * Builds one fixed Server record per environment from the constants, exposes them as a read-only
 * list and looks one up by its ServerType. The records are static readonly and created once, when
 * the class is first used; the list holds those same instances, so GetServer returns shared
 * objects, not copies. They are exposed through IServer, which has no setters.
 */
using Meldaro.Configuration.Enums;
using Meldaro.Configuration.Models;
using Meldaro.Configuration.Models.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Meldaro.Configuration.Constants;

namespace Meldaro.Configuration.Utils
{
    public class ServerUtil
    {
        /// <summary>
        /// Typed as IServer while the others are typed as Server; all of them fit the IServer array
        /// below.
        /// </summary>
        private static readonly IServer _liveServer = new Server
        {
            ServerId = ServerType.Live,
            ServerName = "Live",
            BaseUrl = ServerConstants.LIVE_API_BASE_URL,
            LearningJournalBase = ServerConstants.LIVE_LEARNING_JOURNAL_BASE_URL,
            LoginWebsite = ServerConstants.LIVE_LOGIN_BASE_URL,
            FacebookAppId = ServerConstants.LIVE_FACEBOOK_APP_ID,
            DeveloperMode = false
        };

        /// <summary>
        /// The display name differs from the enum name Demo, so ServerName cannot be parsed back
        /// into a ServerType.
        /// </summary>
        private static readonly Server _demoServer = new Server
        {
            ServerId = ServerType.Demo,
            ServerName = "Practice",
            BaseUrl = ServerConstants.DEMO_API_BASE_URL,
            LearningJournalBase = ServerConstants.DEMO_LEARNING_JOURNAL_BASE_URL,
            LoginWebsite = ServerConstants.DEMO_LOGIN_BASE_URL,
            FacebookAppId = ServerConstants.DEMO_FACEBOOK_APP_ID,
            DeveloperMode = false
        };

        /// <summary>
        /// DeveloperMode is true for Beta, Office, UAT1, UAT2, Development and DevelopmentDevice,
        /// and false for Live, Demo and QA.
        /// </summary>
        private static readonly Server _betaServer = new Server
        {
            ServerId = ServerType.Beta,
            ServerName = "Beta",
            BaseUrl = ServerConstants.BETA_API_BASE_URL,
            LearningJournalBase = ServerConstants.BETA_LEARNING_JOURNAL_BASE_URL,
            LoginWebsite = ServerConstants.BETA_LOGIN_BASE_URL,
            FacebookAppId = ServerConstants.BETA_FACEBOOK_APP_ID,
            DeveloperMode = true
        };

        private static readonly Server _qaServer = new Server
        {
            ServerId = ServerType.QA,
            ServerName = "QA",
            BaseUrl = ServerConstants.QA_API_BASE_URL,
            LearningJournalBase = ServerConstants.QA_LEARNING_JOURNAL_BASE_URL,
            LoginWebsite = ServerConstants.QA_LOGIN_BASE_URL,
            FacebookAppId = ServerConstants.QA_FACEBOOK_APP_ID,
            DeveloperMode = false
        };

        private static readonly Server _officeServer = new Server
        {
            ServerId = ServerType.Office,
            ServerName = "Office",
            BaseUrl = ServerConstants.OFFICE_API_BASE_URL,
            LearningJournalBase = ServerConstants.OFFICE_LEARNING_JOURNAL_BASE_URL,
            LoginWebsite = ServerConstants.OFFICE_LOGIN_BASE_URL,
            FacebookAppId = ServerConstants.OFFICE_FACEBOOK_APP_ID,
            DeveloperMode = true
        };

        private static readonly Server _uat1Server = new Server
        {
            ServerId = ServerType.UAT1,
            ServerName = "UAT1",
            BaseUrl = ServerConstants.UAT1_API_BASE_URL,
            LearningJournalBase = ServerConstants.UAT1_LEARNING_JOURNAL_BASE_URL,
            LoginWebsite = ServerConstants.UAT1_LOGIN_BASE_URL,
            FacebookAppId = ServerConstants.UAT1_FACEBOOK_APP_ID,
            DeveloperMode = true
        };

        private static readonly Server _uat2Server = new Server
        {
            ServerId = ServerType.UAT2,
            ServerName = "UAT2",
            BaseUrl = ServerConstants.UAT2_API_BASE_URL,
            LearningJournalBase = ServerConstants.UAT2_LEARNING_JOURNAL_BASE_URL,
            LoginWebsite = ServerConstants.UAT2_LOGIN_BASE_URL,
            FacebookAppId = ServerConstants.UAT2_FACEBOOK_APP_ID,
            DeveloperMode = true
        };
        
        /// <summary>
        /// Both development records share DEV_FACEBOOK_APP_ID and differ only in the host of their
        /// three URLs.
        /// </summary>
        private static readonly Server _devServer = new Server
        {
            ServerId = ServerType.Development,
            ServerName = "Development",
            BaseUrl = ServerConstants.DEVELOPMENT_API_BASE_URL,
            LearningJournalBase = ServerConstants.DEVELOPMENT_LEARNING_JOURNAL_BASE_URL,
            LoginWebsite = ServerConstants.DEVELOPMENT_LOGIN_BASE_URL,
            FacebookAppId = ServerConstants.DEV_FACEBOOK_APP_ID,
            DeveloperMode = true
        };
        
        private static readonly Server _devOnDeviceServer = new Server
        {
            ServerId = ServerType.DevelopmentDevice,
            ServerName = "DevelopmentDevice",
            BaseUrl = ServerConstants.DEVELOPMENT_DEVICE_API_BASE_URL,
            LearningJournalBase = ServerConstants.DEVELOPMENT_DEVICE_LEARNING_JOURNAL_BASE_URL,
            LoginWebsite = ServerConstants.DEVELOPMENT_DEVICE_LOGIN_BASE_URL,
            FacebookAppId = ServerConstants.DEV_FACEBOOK_APP_ID,
            DeveloperMode = true
        };

        /// <summary>
        /// Static field initializers run in textual order, so every server field above is already
        /// set when this array is built; moving this declaration above them would fill the list
        /// with nulls. The list order (Live, Beta, Demo, QA, …) differs from the enum order, and
        /// code enumerating SERVERS sees this order. The nine entries cover each ServerType except
        /// None exactly once.
        /// </summary>
        public static readonly IReadOnlyCollection<IServer> SERVERS = new ReadOnlyCollection<IServer>(new[]
        {
            _liveServer,
            _betaServer,
            _demoServer,
            _qaServer,
            _officeServer,
            _uat1Server,
            _uat2Server,
            _devServer,
            _devOnDeviceServer
        });

        /// <summary>
        /// Scans SERVERS in order and returns the first record with a matching ServerId; for
        /// example, ServerType.Demo returns the record named "Practice". First throws
        /// InvalidOperationException when nothing matches, which happens for ServerType.None or any
        /// integer cast to ServerType outside the defined values.
        /// </summary>
        public static IServer GetServer(ServerType type)
        {
            return SERVERS.First(server => server.ServerId == type);
        }
    }
}
