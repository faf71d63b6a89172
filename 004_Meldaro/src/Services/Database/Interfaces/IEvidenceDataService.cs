/*
 * Declares the evidence store contract: lookups by mobile ID or user, listings filtered by
 * MimeCategory, status changes, trashing and deleting, and lists tied to reviews, plans and their
 * control data records. Trashing and deleting are separate calls, and each has a single and a
 * batch form.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Enums;
    using Meldaro.Models.Database;

    public interface IEvidenceDataService
    {
        Evidence GetEvidenceByMobileIDExcludeTrashed(int mobileID);

        List<Evidence> GetEvidenceToUploadForUser(int userId);

        List<Evidence> GetFilteredEvidenceForUser(MimeCategory mimeFilter);

        bool IsAllEvidenceUploaded(int userId);

        void InsertUpdateEvidence(Evidence evidence);

        void InsertUpdateEvidenceReadyForUpload(Evidence evidence);

        /// <summary>
        /// The new status is passed as a separate EvidenceStatus argument rather than read from the
        /// Evidence object.
        /// </summary>
        void UpdateStatus(Evidence evidence, EvidenceStatus status);

        void Trash(Evidence evidence);

        void TrashAll(IList<Evidence> evidences);

        void Delete(Evidence evidence);

        void DeleteByMobileId(int evidenceMobileId);

        void DeleteAll(IList<Evidence> evidences);

        List<Evidence> FetchEvidenceAndExcludeFilterByMime(MimeCategory mimeFilter);

        List<Evidence> FetchEvidenceAndExclude();

        List<Evidence> FetchTrashedEvidenceAndExcludeFilterByMime(MimeCategory mimeFilter);

        List<Evidence> FetchTrashedEvidenceAndExclude();

        List<Evidence> GetEvidenceForReview(int reviewMobileId);

        List<Evidence> GetReviewCDFEvidenceByControlMobileID(int controlDataMobileID);

        List<Evidence> GetEvidenceForPlan(int mobileId);

        List<Evidence> GetPlanCDFEvidenceByControlMobileID(int controlDataMobileID);
    }
}
