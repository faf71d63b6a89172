/*
 * A link row pairing PlanMobileID with a CustomFormID, both defaulting to 0, with no key declared.
 */
using SQLite;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Meldaro.Models.Database
{
    [Table("PlanForm")]
    public class PlanForm
    {
        [DefaultValue(0)]
        public int PlanMobileID { get; set; }

        [DefaultValue(0)]
        public int CustomFormID { get; set; }
    }
}
