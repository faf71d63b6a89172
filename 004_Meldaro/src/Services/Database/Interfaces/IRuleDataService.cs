/*
 * Declares storage of Rule and RuleCategory lists under a unit and element mobile ID pair, plus
 * reads of rules by rule ID or element mobile ID.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IRuleDataService
    {
        void InsertRules(IList<Rule> rules, int unitMobileId, int elementMobileId);

        void InsertRuleCategory(IList<RuleCategory> ruleCategories, int unitMobileId, int elementMobileId);

        Rule GetLearningAimRuleByRuleID(int RuleID);

        List<Rule> GetRulesByElementMobileID(int ElementMobileID);
    }
}
