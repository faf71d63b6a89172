/*
 * Declares insert-or-update of a ConfigStorage record and lookup by mobile ID or by ID.
 */
using Meldaro.Models.Database;

namespace Meldaro.Services.Database.Interfaces
{
    public interface IConfigDataService
    {
        void InsertUpdateConfigStorage(ConfigStorage configStorage);
        ConfigStorage GetConfigStorageByMobileId(int mobileId);
        ConfigStorage GetConfigStorageById(int Id);
    }
}
