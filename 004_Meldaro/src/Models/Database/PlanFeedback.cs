/*
 * A link row pairing PlanMobileID with FeedbackMobileID; both default to 0 and no primary key is
 * declared.
 */
using SQLite;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Meldaro.Models.Database
{
    [Table("PlanFeedback")]
    public class PlanFeedback
    {
        [DefaultValue(0)]
        public int PlanMobileID { get; set; }

        [DefaultValue(0)]
        public int FeedbackMobileID { get; set; }
    }
}
