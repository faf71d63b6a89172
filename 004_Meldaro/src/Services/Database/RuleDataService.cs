/*
 * Saves and reads rules and rule categories tied to a unit and an element by their MobileIDs.
 * Saving stamps both parent MobileIDs on each record, deletes any stored row with the same server
 * ID, then inserts it, so repeated saves replace rows rather than duplicate them.
 */
using System.Collections.Generic;
using System.Linq;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using SQLite;

namespace Meldaro.Services.Database
{
    public class RuleDataService : IRuleDataService
    {
        private readonly IDatabaseConnectionService _connection;

        TableQuery<Rule> Rule => _connection.DbMain.Rule;
        TableQuery<RuleCategory> RuleCategory => _connection.DbMain.RuleCategory;

        public RuleDataService(IDatabaseConnectionService databaseConnectionService)
        {
            _connection = databaseConnectionService;
        }

        /// <summary>
        /// A null list does nothing. Each rule is given the passed parent keys before its row is
        /// replaced, so one server ID keeps a single row that points at the latest element and
        /// unit.
        /// </summary>
        public void InsertRules(IList<Rule> rules, int unitMobileId, int elementMobileId)
        {
            if (rules != null)
            {
                foreach (var rule in rules)
                {
                    rule.ElementMobileID = elementMobileId;
                    rule.UnitMobileID = unitMobileId;

                    // first try deleting previous record            
                    Rule.Delete(r => r.ID == rule.ID);

                    // then try inserting
                    _connection.DbMain.Insert(rule);
                }
            }
        }

        public void InsertRuleCategory(IList<RuleCategory> ruleCategories, int unitMobileId, int elementMobileId)
        {
            if (ruleCategories != null)
            {
                foreach (var ruleCategory in ruleCategories)
                {
                    ruleCategory.ElementMobileID = elementMobileId;
                    ruleCategory.UnitMobileID = unitMobileId;

                    // first try deleting previous record
                    RuleCategory.Delete(rc => rc.ID == ruleCategory.ID);

                    // then try inserting
                    _connection.DbMain.Insert(ruleCategory);
                }
            }
        }

        /// <summary>
        /// Looks the rule up by server ID and returns null when none is stored.
        /// </summary>
        public Rule GetLearningAimRuleByRuleID(int RuleID)
        {
            return Rule.FirstOrDefault(u => u.ID == RuleID);
        }
        /// <summary>
        /// Matches on the element MobileID stamped during InsertRules.
        /// </summary>
        public List<Rule> GetRulesByElementMobileID(int ElementMobileID)
        {
            return Rule.Where(r => r.ElementMobileID == ElementMobileID).ToList();
        }

    }
}
