/*
 * Carries a single organisation ID for a request scoped to one organisation.
 */
namespace Meldaro.Models.Models.Interfaces
{
    public interface IPlanTemplateRequest
    {
        int OrganisationID { get; set; }
    }
}
