/*
 * Declares inserting and updating Unit lists under a standard mobile ID, and reading a unit by
 * string ID or mobile ID.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IUnitDataService
    {
        void InsertUnits(IList<Unit> units, int StandardMobileID);

        void UpdateUnits(IList<Unit> units, int StandardMobileID);

        Unit GetUnitById(string unitID);

        Unit GetUnitByUnitMobileId(int unitMobileID);
    }
}
