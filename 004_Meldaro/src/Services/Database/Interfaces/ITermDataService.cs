/*
 * Declares saving Terminology records one at a time or as a list.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface ITermDataService
    {
        void Insert(Terminology terminology);

        void InsertTerminologies(List<Terminology> terminology);
    }
}
