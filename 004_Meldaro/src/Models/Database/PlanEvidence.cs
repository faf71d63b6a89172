/*
 * A link row pairing PlanMobileID with EvidenceMobileID; both default to 0 and no primary key is
 * declared.
 */
using SQLite;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Meldaro.Models.Database
{
    [Table("PlanEvidence")]
    public class PlanEvidence
    {
        [DefaultValue(0)]
        public int PlanMobileID { get; set; }

        [DefaultValue(0)]
        public int EvidenceMobileID { get; set; }
    }
}
