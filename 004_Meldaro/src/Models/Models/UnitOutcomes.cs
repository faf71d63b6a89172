/*
 * Implements IUnitOutcomes with no members beyond an empty constructor, so an instance carries no
 * data of its own.
 */
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class UnitOutcomes : IUnitOutcomes
    {
        public UnitOutcomes()
        {
        }
    }
}
