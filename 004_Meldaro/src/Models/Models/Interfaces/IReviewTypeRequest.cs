/*
 * Carries an organisation ID plus an Archive flag for the request.
 */
namespace Meldaro.Models.Models.Interfaces
{
    public interface IReviewTypeRequest
    {
        int OrganisationID { get; set; }
        bool Archive { get; set; }
    }
}
