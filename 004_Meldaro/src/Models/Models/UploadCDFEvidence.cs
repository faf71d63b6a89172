/*
 * Bundles an Evidence item and its Url with an InConflict flag and the review, plan, control and
 * row position values it is tied to.
 */
using Meldaro.Models.Database;

namespace Meldaro.Models.Models
{
    public class UploadCDFEvidence
    {
        public bool InConflict { get; set; }
        public int ReviewID { get; set; }
        public int PlanID { get; set; }
        public int ControlID { get; set; }
        public int RowPosition { get; set; }
        public Evidence Evidence { get; set; }
        public string Url { get; set; }        
    }
}
