/*
 * Carries only an OrganisationID, exposed through IPlanTemplateRequest.
 */
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class PlanTemplateRequest : IPlanTemplateRequest
    {
        public int OrganisationID { get; set; }
    }
}
