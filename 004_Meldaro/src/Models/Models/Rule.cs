/*
 * Describes one rule. Through Newtonsoft's ShouldSerialize convention, it leaves Text, PlainText
 * and Ref out of JSON when they are null or empty.
 */
namespace Meldaro.Models.Models
{
    public class Rule
    {
        public string UnitID { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Returning false drops the key entirely. For example, Text = "" writes no Text field at
        /// all rather than an empty string.
        /// </summary>
        public bool ShouldSerializeText()
        {
            return !string.IsNullOrEmpty(Text);
        }
        public string PlainText { get; set; }
        public bool ShouldSerializePlainText()
        {
            return !string.IsNullOrEmpty(PlainText);
        }
        public int Type { get; set; }

        public string Ref { get; set; }
        public bool ShouldSerializeRef()
        {
            return !string.IsNullOrEmpty(Ref);
        }

        /// <summary>
        /// Order has no ShouldSerialize method, so a null Order is still written.
        /// </summary>
        public float? Order { get; set; }

        public int ElementID { get; set; }

        public int RuleCategoryID { get; set; }
    }
}
