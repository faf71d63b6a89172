/*
 * Links a plan's PlanMobileID to an element, a criteria and a rule by integer IDs. It also carries
 * a string UnitID and a Title.
 */
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class PlanTaskOutcomeUnitCriteria : IPlanTaskOutcomeUnitCriteria
    {
        public int PlanMobileID { get; set; }

        public int ElementID { get; set; }
        public int CriteriaID { get; set; }
        public string UnitID { get; set; }
        public int RuleID { get; set; }
        public string Title { get; set; }
    }
}
