/*
 * Stores and reads Evidence rows in the local SQLite database through
 * IDatabaseConnectionService.DbMain, covering upserts, status changes, soft trashing and hard
 * deletes. Inserts and updates both go through CheckEvidenceExists, which matches first on
 * MobileID and otherwise on server ID, so a record known from either side is written to one row.
 * Trashing only flags the row, and reads outside the trash listings skip flagged rows. The listing
 * methods take the user from IAppStateHolder and return evidence that no link table references,
 * while the review, plan and control-data methods follow link rows to the evidence they point at.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using SQLite;
using Meldaro.Enums;

namespace Meldaro.Services.Database
{
    /// <summary>
    /// Every data method reads _connection, and the two fetch-and-exclude methods also read
    /// _appStateHolder, so only an instance built with the two-argument constructor can run
    /// queries.
    /// </summary>
    public class EvidenceDataService : IEvidenceDataService
    {
        private readonly IDatabaseConnectionService _connection;
        /// <summary>
        /// Supplies LoggedInUser and SelectedUser, which only the fetch-and-exclude methods read.
        /// </summary>
        private readonly IAppStateHolder _appStateHolder;


        /// <summary>
        /// Leaves both dependencies unset.
        /// </summary>
        public EvidenceDataService()
        {
        }

        public EvidenceDataService(IDatabaseConnectionService connection, IAppStateHolder appStateHolder)
        {
            _connection = connection;
            _appStateHolder = appStateHolder;
        }

        /// <summary>
        /// Each of these properties goes back through _connection.DbMain on every access and
        /// returns a lazy TableQuery, so nothing runs against the table until it is enumerated.
        /// </summary>
        private TableQuery<Evidence> Evidence => _connection.DbMain.Evidence;
        private TableQuery<AssessmentCriteriaAttachment> AssessmentCriteriaEvidence => _connection.DbMain.AssessmentCriteriaEvidence;
        private TableQuery<AssessmentEvidence> AssessmentEvidence => _connection.DbMain.AssessmentEvidence;
        private TableQuery<FeedbackEvidence> FeedbackEvidence => _connection.DbMain.FeedbackEvidence;
        private TableQuery<ReviewEvidence> ReviewEvidence => _connection.DbMain.ReviewEvidence;
        private TableQuery<ControlDataEvidence> ControlDataEvidence =>_connection.DbMain.ControlDataEvidence;
        private TableQuery<PlanEvidence> PlanEvidence => _connection.DbMain.PlanEvidence;
        private TableQuery<PlanTaskEvidence> PlanTaskEvidence =>_connection.DbMain.PlanTaskEvidence;

        /// <summary>
        /// Returns the first non-trashed row with this MobileID, or null; the link-following
        /// methods below rely on it to drop trashed or missing evidence.
        /// </summary>
        public Evidence GetEvidenceByMobileIDExcludeTrashed(int mobileID)
        {
            return Evidence.FirstOrDefault(e => e.MobileID == mobileID && e.IsTrashed == false);
        }

        /// <summary>
        /// An upload leaves the status as it was, and a deleted recording is only marked trashed,
        /// so evidence with a server ID or in the trash is left out here.
        /// </summary>
        public List<Evidence> GetEvidenceToUploadForUser(int userId)
        {
            return Evidence.Where(evidence => evidence.Status == EvidenceStatus.ReadyToUpload && evidence.UserID == userId && evidence.ID == 0 && evidence.IsTrashed == false).ToList();
        }

        /// <summary>
        /// This filters on CreatorID, where GetEvidenceToUploadForUser filters on UserID.
        /// </summary>
        public bool IsAllEvidenceUploaded(int userId)
        {
            // Returns true only when no row with this CreatorID is still waiting to upload; an
            // upload sets ID but leaves the status, so uploaded or trashed evidence does not count.
            return Evidence.FirstOrDefault(e => e.CreatorID == userId && e.Status == EvidenceStatus.ReadyToUpload && e.ID == 0 && e.IsTrashed == false) == null;
        }

        /// <summary>
        /// Decides between insert and update, and may write a MobileID onto the incoming object.
        /// Example: incoming MobileID 0 and ID 57, stored non-trashed row MobileID 12 and ID 57, so
        /// MobileID becomes 12 and the result is true. Incoming MobileID 0 and ID 0 can only match
        /// rows with ID 0, which fail the ID &gt; 0 test, so the result is false.
        /// </summary>
        private bool CheckEvidenceExists(Evidence evidence)
        {
            // A positive MobileID means the object already refers to a local row; a trashed row
            // with the same MobileID counts as absent here.
            if (evidence.MobileID > 0)
            {
                Evidence evidenceInDb = Evidence.FirstOrDefault(e => e.MobileID == evidence.MobileID && e.IsTrashed == false);
                return (evidenceInDb != null && evidenceInDb.MobileID > 0);
            }

            Evidence evidenceOnServer = Evidence.FirstOrDefault(e => e.ID == evidence.ID && e.IsTrashed == false);
            if (evidenceOnServer != null && evidenceOnServer.ID > 0)
            {
                // Copying the stored MobileID means the update that follows carries the stored
                // row's MobileID rather than 0.
                evidence.MobileID = evidenceOnServer.MobileID;
                return true;
            }

            return false;
        }

        public void InsertUpdateEvidence(Evidence evidence)
        {
            // The outcome hinges on CheckEvidenceExists, which can change evidence.MobileID before
            // the write.
            if (!CheckEvidenceExists(evidence))
                InsertEvidence(evidence);
            else
                UpdateEvidence(evidence);
        }

        public void InsertUpdateEvidenceReadyForUpload(Evidence evidence)
        {
            // Status is set before the existence check, so the insert and the update both store
            // ReadyToUpload, which is the status GetEvidenceToUploadForUser and
            // IsAllEvidenceUploaded look for.
            evidence.Status = EvidenceStatus.ReadyToUpload;
            if (!CheckEvidenceExists(evidence))
                InsertEvidence(evidence);
            else
                UpdateEvidence(evidence);
        }

        /// <summary>
        /// Returns evidence.MobileID as read after the insert; the callers in this class ignore the
        /// value.
        /// </summary>
        private int InsertEvidence(Evidence evidence)
        {
            _connection.DbMain.Insert(evidence);
            return evidence.MobileID;
        }

        private void UpdateEvidence(Evidence evidence)
        {
            _connection.DbMain.Update(evidence);
        }

        /// <summary>
        /// Writes the whole object, so any other unsaved changes on it are stored along with the
        /// new status.
        /// </summary>
        public void UpdateStatus(Evidence evidence, EvidenceStatus status)
        {
            evidence.Status = status;
            _connection.DbMain.Update(evidence);
        }

        /// <summary>
        /// Soft delete: the row stays and GetEvidenceByMobileIDExcludeTrashed stops returning it,
        /// but the trashed listings do. DeletedOn is stored in UTC.
        /// </summary>
        public void Trash(Evidence evidence)
        {
            evidence.IsTrashed = true;
            evidence.DeletedOn = DateTime.UtcNow;
            evidence.Status = EvidenceStatus.InTrash;
            _connection.DbMain.Update(evidence);
        }

        /// <summary>
        /// Each item gets its own update with no shared transaction, so an exception partway leaves
        /// the earlier items trashed.
        /// </summary>
        public void TrashAll(IList<Evidence> evidences)
        {
            foreach (Evidence evidence in evidences)
            {
                Trash(evidence);
            }
        }

        /// <summary>
        /// Hard delete by predicate on the Evidence table only; rows in the link tables that name
        /// this MobileID are not touched by this call.
        /// </summary>
        public void DeleteByMobileId(int evidenceMobileId)
        {
            Evidence.Delete(e => e.MobileID == evidenceMobileId);
        }

        public void Delete(Evidence evidence)
        {
            _connection.DbMain.Delete(evidence);
        }

        public void DeleteAll(IList<Evidence> evidences)
        {
            // ForEach is the extension from Xamarin.Forms.Internals; each item is deleted in its
            // own call, in list order.
            evidences.ForEach(Delete);
        }

        /// <summary>
        /// MimeCategory.Unknown means no mime filter. The result is the user's non-trashed evidence
        /// that none of the seven link tables references, ordered by Extension ascending and then
        /// newest CreatedOn first. Example: a .jpg from today, a .jpg from two days ago and an .mp4
        /// come back in that order.
        /// </summary>
        public List<Evidence> FetchEvidenceAndExcludeFilterByMime(MimeCategory mimeFilter)
        {
            // Both users must be set, since their IDs are read without null checks.
            User loggedInUser = _appStateHolder.LoggedInUser;
            User selectedUser = _appStateHolder.SelectedUser;

            // Get all evidences not trashed
            IEnumerable<Evidence> evidences;
            // When the IDs differ the selected user's evidence is listed, and when they match the
            // logged-in user's ID is the same value, so either way the filter uses
            // selectedUser.ID.
            if (loggedInUser.ID != selectedUser.ID)
            {
                evidences = mimeFilter == MimeCategory.Unknown
                    ? Evidence.Where(full => full.IsTrashed == false && full.UserID == selectedUser.ID).Select(full => full)
                    : Evidence.Where(full => full.IsTrashed == false && full.UserID == selectedUser.ID 
                                                                              && full.MimeCategory == mimeFilter)
                        .Select(full => full);
            }
            else
            {
                evidences = mimeFilter == MimeCategory.Unknown
                    ? Evidence.Where(full => full.IsTrashed == false && full.UserID == loggedInUser.ID).Select(full => full)
                    : Evidence.Where(full => full.IsTrashed == false && full.UserID == loggedInUser.ID 
                                                                              && full.MimeCategory == mimeFilter)
                        .Select(full => full);
            }

            evidences.ToList();

            // These seven sequences are lazy queries over the link tables; none of them runs until
            // the final ToList enumerates the chain below.
            IEnumerable<AssessmentCriteriaAttachment> assessmentCriteriaLinks = 
                from ace1 in AssessmentCriteriaEvidence
                select ace1;

            IEnumerable<AssessmentEvidence> assessmentLinks =
                from ace2 in AssessmentEvidence
                select ace2;

            IEnumerable<FeedbackEvidence> feedbackLinks =
                from ace3 in FeedbackEvidence
                select ace3;

            IEnumerable<ReviewEvidence> reviewLinks =
                from reviewEvidence in ReviewEvidence
                select reviewEvidence;

            IEnumerable<ControlDataEvidence> controlDataLinks =
                from cdfEvidence in ControlDataEvidence
                select cdfEvidence;

            IEnumerable<PlanEvidence> planLinks =
                from planEvidence in PlanEvidence
                select planEvidence;

            IEnumerable<PlanTaskEvidence> planTaskLinks =
                from planTaskEvidence in PlanTaskEvidence 
                select planTaskEvidence;

            // Each link sequence is a TableQuery, so every Any here re-queries its link table
            // for each candidate evidence row; the cost grows with candidates times seven tables.
            return evidences.Where(f => assessmentCriteriaLinks.Any(f1 => f1.EvidenceMobileID == f.MobileID) == false
            ).Where(f => assessmentLinks.Any(f2 => f2.EvidenceMobileID == f.MobileID) == false
            ).Where(f => feedbackLinks.Any(f3 => f3.EvidenceMobileID == f.MobileID) == false
            ).Where(f => reviewLinks.Any(f3 => f3.EvidenceMobileID == f.MobileID) == false
            ).Where(f => controlDataLinks.Any(f4 => f4.EvidenceMobileID == f.MobileID) == false
            ).Where(f => planLinks.Any(f5 => f5.EvidenceMobileID == f.MobileID) == false
            ).Where(f => planTaskLinks.Any(f6 => f6.EvidenceMobileID == f.MobileID) == false
            ).OrderBy(f => f.Extension).ThenByDescending(f => f.CreatedOn).ToList();
        }

        /// <summary>
        /// Lists the user's unlinked, non-trashed evidence of every mime category.
        /// </summary>
        public List<Evidence> FetchEvidenceAndExclude()
        {
            return FetchEvidenceAndExcludeFilterByMime(MimeCategory.Unknown);
        }

        /// <summary>
        /// Gives the same result as FetchEvidenceAndExcludeFilterByMime for the same filter.
        /// </summary>
        public List<Evidence> GetFilteredEvidenceForUser(MimeCategory mimeFilter)
        {
            return FetchEvidenceAndExcludeFilterByMime(mimeFilter);
        }

        /* Retrieve Trashed Evidence Methods */

        public List<Evidence> FetchTrashedEvidenceAndExclude()
        {
            return FetchTrashedEvidenceAndExcludeFilterByMime(MimeCategory.Unknown);
        }

        /// <summary>
        /// Mirrors FetchEvidenceAndExcludeFilterByMime except that it keeps only trashed rows, so
        /// trashed evidence that a link table still references is left out.
        /// </summary>
        public List<Evidence> FetchTrashedEvidenceAndExcludeFilterByMime(MimeCategory mimeFilter)
        {
            User loggedInUser = _appStateHolder.LoggedInUser;
            User selectedUser = _appStateHolder.SelectedUser;

            // Get all trashed evidences
            IEnumerable<Evidence> evidences;
            if (loggedInUser.ID != selectedUser.ID)
            {
                evidences = mimeFilter == MimeCategory.Unknown ? Evidence.Where(full => full.IsTrashed == true && full.UserID == selectedUser.ID).Select(full => full)
                : Evidence.Where(full => full.IsTrashed == true && full.UserID == selectedUser.ID && full.MimeCategory == mimeFilter).Select(full => full);
            }
            else
            {
                evidences = mimeFilter == MimeCategory.Unknown ? Evidence.Where(full => full.IsTrashed == true && full.UserID == loggedInUser.ID).Select(full => full)
                : Evidence.Where(full => full.IsTrashed == true && full.UserID == loggedInUser.ID && full.MimeCategory == mimeFilter).Select(full => full);
            }

            evidences.ToList();

            IEnumerable<AssessmentCriteriaAttachment> assessmentCriteriaLinks = 
                from ace1 in AssessmentCriteriaEvidence
                select ace1;

            IEnumerable<AssessmentEvidence> assessmentLinks =
                from ace2 in AssessmentEvidence
                select ace2;

            IEnumerable<FeedbackEvidence> feedbackLinks =
                from ace3 in FeedbackEvidence
                select ace3;

            IEnumerable<ReviewEvidence> reviewLinks =
                from reviewEvidence in ReviewEvidence
                select reviewEvidence;

            IEnumerable<ControlDataEvidence> controlDataLinks =
                from cdfEvidence in ControlDataEvidence
                select cdfEvidence;

            IEnumerable<PlanEvidence> planLinks =
                from planEvidence in PlanEvidence
                select planEvidence;

            IEnumerable<PlanTaskEvidence> planTaskLinks =
                from planTaskEvidence in PlanTaskEvidence 
                select planTaskEvidence;

            // Applies the same seven-table exclusion and the same ordering as the non-trashed
            // listing, again run in memory for each candidate row.
            return evidences.Where(f => assessmentCriteriaLinks.Any(f1 => f1.EvidenceMobileID == f.MobileID) == false
            ).Where(f => assessmentLinks.Any(f2 => f2.EvidenceMobileID == f.MobileID) == false
            ).Where(f => feedbackLinks.Any(f3 => f3.EvidenceMobileID == f.MobileID) == false
            ).Where(f => reviewLinks.Any(f3 => f3.EvidenceMobileID == f.MobileID) == false
            ).Where(f => controlDataLinks.Any(f4 => f4.EvidenceMobileID == f.MobileID) == false
            ).Where(f => planLinks.Any(f5 => f5.EvidenceMobileID == f.MobileID) == false
            ).Where(f => planTaskLinks.Any(f6 => f6.EvidenceMobileID == f.MobileID) == false
            ).OrderBy(f => f.Extension).ThenByDescending(f => f.CreatedOn).ToList();
        }

        /// <summary>
        /// Returns null when the review has no link rows. Otherwise it returns a list, in link-row
        /// order, that is empty when every linked evidence is trashed or missing, so callers must
        /// handle both null and empty.
        /// </summary>
        public List<Evidence> GetEvidenceForReview(int reviewMobileId)
        {
            List<Evidence> EvidenceForReview = null;

            List<ReviewEvidence> ListReviewEvidence = ReviewEvidence.Where(e => e.ReviewMobileID == reviewMobileId).Distinct().ToList();

            if (ListReviewEvidence != null && ListReviewEvidence.Count > 0)
            {
                EvidenceForReview = new List<Evidence>();
                foreach (ReviewEvidence revEvidence in ListReviewEvidence)
                {
                    Evidence evidence = GetEvidenceByMobileIDExcludeTrashed(revEvidence.EvidenceMobileID);
                    if(evidence != null)
                    {
                        EvidenceForReview.Add(evidence);
                    }
                }
            }

            return EvidenceForReview;
        }

        /// <summary>
        /// Follows ControlDataEvidence link rows to their non-trashed evidence, returning null when
        /// there are no link rows and a possibly empty list otherwise.
        /// </summary>
        public List<Evidence> GetReviewCDFEvidenceByControlMobileID(int controlDataMobileID)
        {
            List<Evidence> EvidenceForControlData = null;

            List<ControlDataEvidence> ListControlDataEvidence = ControlDataEvidence.Where(e => e.ControlDataMobileID == controlDataMobileID).Distinct().ToList();

            if (ListControlDataEvidence != null && ListControlDataEvidence.Count > 0)
            {
                EvidenceForControlData = new List<Evidence>();
                foreach (ControlDataEvidence cdfEvidence in ListControlDataEvidence)
                {
                    Evidence evidence = GetEvidenceByMobileIDExcludeTrashed(cdfEvidence.EvidenceMobileID);
                    if(evidence != null)
                    {
                        EvidenceForControlData.Add(evidence);
                    }
                }
            }

            return EvidenceForControlData;
        }

        /* Retrieve Evidence For Plan */

        public List<Evidence> GetEvidenceForPlan(int mobileId)
        {
            List<Evidence> EvidenceForPlan = null;

            List<PlanEvidence> ListPlanEvidence = PlanEvidence.Where(e => e.PlanMobileID == mobileId).Distinct().ToList();

            if (ListPlanEvidence != null && ListPlanEvidence.Count > 0)
            {
                EvidenceForPlan = new List<Evidence>();
                foreach (PlanEvidence PlaEvidence in ListPlanEvidence)
                {
                    Evidence evidence = GetEvidenceByMobileIDExcludeTrashed(PlaEvidence.EvidenceMobileID);
                    if(evidence != null)
                    {
                        EvidenceForPlan.Add(evidence);
                    }
                }
            }

            return EvidenceForPlan;
        }

        /// <summary>
        /// Same query and null-or-list behaviour as GetReviewCDFEvidenceByControlMobileID, so both
        /// return equal results for the same control-data MobileID.
        /// </summary>
        public List<Evidence> GetPlanCDFEvidenceByControlMobileID(int controlDataMobileID)
        {
            List<Evidence> EvidenceForControlData = null;

            List<ControlDataEvidence> ListControlDataEvidence = ControlDataEvidence.Where(e => e.ControlDataMobileID == controlDataMobileID).Distinct().ToList();

            if (ListControlDataEvidence != null && ListControlDataEvidence.Count > 0)
            {
                EvidenceForControlData = new List<Evidence>();
                foreach (ControlDataEvidence cdfEvidence in ListControlDataEvidence)
                {
                    Evidence evidence= GetEvidenceByMobileIDExcludeTrashed(cdfEvidence.EvidenceMobileID);
                    if(evidence != null)
                    {
                        EvidenceForControlData.Add(evidence);
                    }
                }
            }

            return EvidenceForControlData;
        }
    }
}
