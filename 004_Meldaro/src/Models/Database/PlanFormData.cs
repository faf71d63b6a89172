/*
 * A link row pairing PlanMobileID with FormDataMobileID; both default to 0 and no primary key is
 * declared.
 */
using SQLite;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Meldaro.Models.Database
{
    [Table("PlanFormData")]
    public class PlanFormData
    {
        [DefaultValue(0)]
        public int PlanMobileID { get; set; }

        [DefaultValue(0)]
        public int FormDataMobileID { get; set; }
    }
}
