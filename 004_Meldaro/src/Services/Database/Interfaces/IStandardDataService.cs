/*
 * Declares batch insertion of Standard records and reads of all complete standards or one standard
 * by ID.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IStandardDataService
    {
        void InsertStandards(IList<Standard> standards);

        List<Standard> GetAllCompleteStandards();

        Standard GetStandardById(int id);
    }
}
