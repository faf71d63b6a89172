/*
 * Declares saving of Outcome records singly or as a list, each call returning Outcome results.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IOutcomeDataService
    {
        Outcome InsertUpdateOutcome(Outcome outcome);

        List<Outcome> InsertUpdateOutcomes(List<Outcome> outcomes);
    }
}
