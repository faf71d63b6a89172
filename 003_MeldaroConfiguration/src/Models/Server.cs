/*
 * Mutable implementation of IServer whose settable properties are filled through object
 * initializers. The three API path segments are get-only and initialized from the shared
 * constants, so every instance carries identical Mobile, LearningJournal and Baseline paths and
 * only the hosts, name, login site, app id and flag vary.
 */
using Meldaro.Configuration.Constants;
using Meldaro.Configuration.Enums;
using Meldaro.Configuration.Models.Interfaces;

namespace Meldaro.Configuration.Models
{
    public class Server : IServer
    {
        public ServerType ServerId
        {
            get; set;
        }
        public string ServerName
        {
            get; set;
        }
        public string BaseUrl
        {
            get; set;
        }
        public string Mobile { get; } = ServerConstants.MOBILE_API_V2;
        public string LearningJournalBase
        {
            get; set;
        }
        public string LearningJournal { get; } = ServerConstants.LEARNING_JOURNAL_API_V1;
        public string Baseline { get; } = ServerConstants.BASELINE_API_V2;
        public string FacebookAppId
        {
            get; set;
        }
        public string LoginWebsite
        {
            get; set;
        }
        public bool DeveloperMode
        {
            get; set;
        }
    }
}
