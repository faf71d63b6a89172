/*
 * Declares batch saving of settings and reading of one Setting by name through two lookups.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface ISettingDataService
    {
        Setting GetValueForSetting(string Name);

        void InsertUpdateSettings(List<Setting> settings);

        Setting GetSetting(string name);
    }
}
