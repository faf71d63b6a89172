/*
 * Holds a Visit and a NewPlan flag. The empty constructor leaves Visit null and NewPlan false.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class PlanStateHolder : IPlanStateHolder
    {
        public PlanStateHolder()
        {
        }

        public bool NewPlan { get; set; }

        public Visit Visit { get; set; }
    }
}
