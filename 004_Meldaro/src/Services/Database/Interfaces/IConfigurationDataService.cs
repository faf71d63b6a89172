/*
 * Declares separate insert and update calls for a Configuration record, with the name aliased to
 * the Meldaro.Models.Database type.
 */
using Meldaro.Models.Database;

namespace Meldaro.Services.Database.Interfaces
{
    using Configuration = Meldaro.Models.Database.Configuration;
    public interface IConfigurationDataService
    {
        void InsertConfiguration(Configuration config);
        void UpdateConfiguration(Configuration config);
    }
}
