using System.Collections.Generic;

namespace JalraTo.Models
{
    /// <summary>
    /// The criteria of one outcome, grouped under the outcome's name.
    /// </summary>
    public class OutcomeGroup : List<RuleCheckbox>
    {
        public string Name { get; }

        public OutcomeGroup(string name, List<RuleCheckbox> ruleCheckboxes) : base(ruleCheckboxes)
        {
            Name = name;
        }
    }
}
