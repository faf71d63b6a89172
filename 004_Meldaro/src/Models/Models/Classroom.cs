using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Models.Models
{
    /// <summary>
    /// Classroom data serialized by Newtonsoft.Json. Properties without JsonProperty use their own
    /// names on the wire.
    /// </summary>
    public class Classroom
    {
        public string Name { get; set; }
        public int OrganisationID { get; set; }

        public string MISID { get; set; }

        public List<int> Methods { get; set; }
        public bool? ShouldSerializeMethods()
        {
            // only serialise the Assessment methods property if 
            //   there are Methods in the Methods list.
            return Methods?.Any() ?? null;
        }
    }
}
