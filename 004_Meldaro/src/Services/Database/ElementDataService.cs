/*
 * Saves a unit's elements into the main database, along with each element's rules and rule
 * category through the rule service, and reads elements back. Saving replaces any stored row with
 * the same ID, so saving the same elements again leaves one row per ID. Reading by unit attaches
 * each element's rules, but not its rule category.
 */
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
    public class ElementDataService : IElementDataService
    {
        private readonly IDatabaseConnectionService _connection;
        private readonly IRuleDataService _ruleDataService;

        /// <summary>
        /// Evaluated on each access, so it always uses the current DbMain, including after
        /// InitDbMain has replaced it.
        /// </summary>
        private SQLite.TableQuery<Element> Element { get { return _connection.DbMain.Element; } }

        public ElementDataService(IDatabaseConnectionService databaseConnectionService, IRuleDataService ruleDataService)
        {
            _connection = databaseConnectionService;
            _ruleDataService = ruleDataService;
        }

        public void InsertElements(IList<Element> elements, int unitMobileID)
        {
            if (elements != null)
            {
                foreach (var element in elements)
                {
                    element.UnitMobileID = unitMobileID;
                    // Deleting by ID before inserting keeps re-saved elements from piling up as
                    // duplicates.
                    Element.Delete(a => a.ID == element.ID);
                    _connection.DbMain.Insert(element);

                    // These calls use element.MobileID, so they must come after the Insert above.
                    _ruleDataService.InsertRules(element.Rules, unitMobileID, element.MobileID);
                    _ruleDataService.InsertRuleCategory(element.RuleCategory, unitMobileID, element.MobileID);
                }
            }
        }

        public Element GetElementByElementMobileID(int elementMobileID)
        {
            return Element.FirstOrDefault(e => e.MobileID == elementMobileID);
        }

        public Element GetElementByElementID(int elementID)
        {
            return Element.FirstOrDefault(e => e.ID == elementID);
        }

        public List<Element> GetElementsByUnitMobileID(int unitMobileID)
        {
            var list = Element.Where(e => e.UnitMobileID == unitMobileID).ToList();
            foreach (var element in list)
            {
                // Runs one rule query per element.
                element.Rules = _ruleDataService.GetRulesByElementMobileID(element.MobileID);
            }
            return list;
        }
    }
}
