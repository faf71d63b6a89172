/*
 * Read-only view of one server environment: its identity, host base URLs, fixed API path segments,
 * login site, Facebook app id and a developer-mode flag.
 */
using Meldaro.Configuration.Enums;

namespace Meldaro.Configuration.Models.Interfaces
{
    public interface IServer
    {
        ServerType ServerId { get; }

        string ServerName { get; }

        string BaseUrl { get; }

        string Mobile { get; }

        string LearningJournalBase { get; }

        string LearningJournal { get; }

        string Baseline { get; }

        string FacebookAppId { get; }

        string LoginWebsite { get; }

        bool DeveloperMode { get; }
    }
}
