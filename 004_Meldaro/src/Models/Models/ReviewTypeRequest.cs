/*
 * Request data for IReviewTypeRequest: an organisation ID and an Archive flag. There are no JSON
 * attributes, so the JSON names match the property names.
 */
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class ReviewTypeRequest : IReviewTypeRequest
    {
        public int OrganisationID { get; set; }
        public bool Archive { get; set; }
    }
}
