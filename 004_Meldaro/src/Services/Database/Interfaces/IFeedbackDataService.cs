/*
 * Declares the feedback store contract: lookups by ID or mobile ID, an existence check, single and
 * batch saves, deletion, evidence linking, batch ID updates and creation of a blank Feedback from
 * one user to another.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IFeedbackDataService
    {
        Feedback GetFeedbackByID(int id);

        Feedback GetFeedbackByMobileID(int mobileId);

        bool CheckFeedbackExists(Feedback feedback);

        void InsertUpdateFeedbacks(List<Feedback> feedbacks);

        void InsertUpdateFeedback(Feedback feedback);

        void DeleteFeedback(Feedback feedback);

        void InsertFeedbackEvidenceLink(Feedback feedback);

        void UpdateFeedbackIDs(List<Feedback> feedbacks);

        Feedback CreateBlankFeedback(int fromUser, int toUser, string subject, string message);
    }
}
