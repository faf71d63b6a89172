/*
 * Groups a list of Rule objects under a category, together with its display text, order, element
 * ID and unit ID.
 */
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Models.Models
{
    public class RuleCategory
    {
        public string Category { get; set; }

        public string CategoryText { get; set; }

        public int Order { get; set; }

        public List<Rule> Rules { get; set; }

        /// <summary>
        /// Returns null when Rules is null, false when the list is empty and true when it holds at
        /// least one rule.
        /// </summary>
        public bool? ShouldSerializeRules()
        {
            return Rules?.Any();
        }

        public int ElementID { get; set; }

        public string UnitID { get; set; }
    }
}
