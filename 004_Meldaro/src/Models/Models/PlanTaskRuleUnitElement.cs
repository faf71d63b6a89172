/*
 * Ties a plan task's PlanTaskMobileID to a rule and an element by integer IDs, plus a string
 * UnitID and a Title.
 */
namespace Meldaro.Models.Models
{
    public class PlanTaskRuleUnitElement
    {
        public int PlanTaskMobileID { get; set; }
        public int RuleID { get; set; }
        public int ElementID { get; set; }
        public string UnitID { get; set; }
        public string Title { get; set; }
    }
}
