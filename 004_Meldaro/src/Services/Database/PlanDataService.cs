/*
 * Stores and queries assessment plans in a local SQLite database, together with the link rows that
 * tie plans to evidence, feedback, forms, visits and control-data evidence. Plans and links are
 * matched mostly by MobileID, while ID holds a second key that UpdatePlanID can overwrite later.
 * Feedback and evidence records are saved through the injected feedback and evidence services, and
 * this class adds the link rows. Trashing a plan is a soft delete that sets flags, while
 * DeletePlan removes the plan row and its evidence and feedback link rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using SQLite;

namespace Meldaro.Services.Database
{
    public class PlanDataService : IPlanDataService
    {
        readonly IDatabaseConnectionService _connection;
        readonly IEvidenceDataService _evidenceDataService;
        readonly IFeedbackDataService _feedbackDataService;
        readonly IErrorUtilService _errorUtilService;

        #region Models
        /// <summary>
        /// Each of these properties builds a new query from the current DbMain on every access, so
        /// nothing is cached between calls.
        /// </summary>
        TableQuery<Plan> Plan => _connection.DbMain.Plan;
        TableQuery<PlanEvidence> PlanEvidence => _connection.DbMain.PlanEvidence;
        TableQuery<FeedbackEvidence> FeedbackEvidence => _connection.DbMain.FeedbackEvidence;
        TableQuery<PlanForm> PlanForm => _connection.DbMain.PlanForm;
        TableQuery<PlanFeedback> PlanFeedback => _connection.DbMain.PlanFeedback;
        TableQuery<ControlDataEvidence> ControlDataEvidence => _connection.DbMain.ControlDataEvidence;
        TableQuery<Visit> Visit => _connection.DbMain.Visit;
        TableQuery<Review> Review => _connection.DbMain.Review;
        TableQuery<User> User => _connection.DbMain.User;
        #endregion

        public PlanDataService(
            IDatabaseConnectionService databaseConnectionService,
            IEvidenceDataService evidenceDataService,
            IFeedbackDataService feedbackDataService,
            IErrorUtilService errorUtilService)
        {
            _connection = databaseConnectionService;
            _evidenceDataService = evidenceDataService;
            _feedbackDataService = feedbackDataService;
            _errorUtilService = errorUtilService;
        }

        #region Plans
        /// <summary>
        /// Get the specific version of a plan
        /// </summary>
        /// <param name="id">Plan ID value</param>
        public int GetPlanVersionFor(int id)
        {
            // Takes the highest Version among rows with this ID, so ID 42 with versions 1 and 3
            // gives 3; when no row matches, FirstOrDefault yields 0 rather than throwing.
            return Plan.Where(e => e.ID == id).OrderByDescending(o => o.Version).Select(o => o.Version).FirstOrDefault();
        }

        /// <summary>
        /// Get Plan by Mobile ID value
        /// </summary>
        /// <param name="mobileId">Mobile ID value</param>
        public Plan GetPlanByMobileID(int mobileId)
        {
            // Trashed plans are skipped, so this returns null for a plan that TrashPlan has
            // marked, even though its row still exists.
            return Plan.FirstOrDefault(e => e.MobileID == mobileId && !e.IsTrashed);
        }

        /// <summary>
        /// Return the linking feedback to a plan
        /// </summary>
        /// <param name="mobileId"></param>
        /// <returns></returns>
        public FeedbackEvidence GetFeedbackLinkForPlan(int mobileId)
        {
            return FeedbackEvidence.FirstOrDefault(af => af.FeedbackMobileID == mobileId);
        }

        /// <summary>
        /// Return the feedback links for a plan
        /// </summary>
        /// <param name="mobileId"></param>
        /// <returns></returns>
        public List<PlanFeedback> GetFeedbackLinksForPlan(int mobileId)
        {
            // Several link rows can point at the same feedback, because InsertPlanFeedbackLink
            // never removes earlier rows; grouping keeps one row per FeedbackMobileID, so two
            // links to feedback 9 come back as one.
            return PlanFeedback.Where(af => af.PlanMobileID == mobileId).GroupBy(p => p.FeedbackMobileID).Select(g => g.First()).ToList();
        }

        /// <summary>
        /// Return the linking forms
        /// </summary>
        /// <param name="mobileId"></param>
        /// <returns></returns>
        public List<PlanForm> GetPlanFormsByPlanMobileID(int mobileId)
        {
            return PlanForm.Where(pf => pf.PlanMobileID == mobileId).ToList();
        }

        /// <summary>
        /// Checks if a plan is already in the database
        /// </summary>
        /// <param name="plan"></param>
        /// <returns></returns>
        bool CheckPlanExists(Plan plan)
        {
            // A positive MobileID decides the check alone: if no row has that MobileID the result
            // is false, even if a row with the same ID exists.
            if (plan.MobileID > 0)
            {
                var existingPlan = Plan.FirstOrDefault(e => e.MobileID == plan.MobileID);
                // The trashed flag is not checked, so a trashed plan still counts as existing and
                // gets updated rather than inserted again.
                return existingPlan != null && existingPlan.MobileID > 0;
            }

            // With no MobileID, the plan is matched by its ID instead.
            var existingPlanById = Plan.FirstOrDefault(e => e.ID == plan.ID);
            if (existingPlanById != null && existingPlanById.ID > 0)
            {
                // Copies the stored MobileID onto the caller's object as a side effect, so a later
                // Update or log message uses the stored key; for example, ID 42 stored under
                // MobileID 7 leaves plan.MobileID set to 7.
                plan.MobileID = existingPlanById.MobileID;
                return true;
            }
            return false;
        }

        /// <summary>
        /// If new it inserts, if not it updates 
        /// </summary>
        /// <param name="plan"></param>
        /// <returns>Plan</returns>
        public Plan InsertUpdatePlan(Plan plan)
        {
            // Backfill VisitMobileID from the local Visit if plan was created without it
            if (plan.VisitID > 0 && plan.VisitMobileID == 0)
            {
                // This lookup runs before CheckPlanExists, so the copied VisitMobileID is part of
                // whatever the following Insert or Update writes; if no local visit has that ID,
                // VisitMobileID stays 0.
                var localVisit = Visit.FirstOrDefault(v => v.ID == plan.VisitID);
                if (localVisit != null)
                {
                    plan.VisitMobileID = localVisit.MobileID;
                }
            }

            // CheckPlanExists may also fill in plan.MobileID, which is why the Update branch can
            // work for a plan that arrived with only an ID.
            if (CheckPlanExists(plan))
            {
                _connection.DbMain.Update(plan);
            }
            else
            {
                _connection.DbMain.Insert(plan);
            }

            // The same instance that was passed in is returned, carrying any MobileID and
            // VisitMobileID values set above.
            return plan;
        }

        /// <summary>
        /// Deletes the plan evidence only
        /// </summary>
        public void DeletePlanEvidenceLink(int planMobileId)
        {
            PlanEvidence.Delete(pe => pe.PlanMobileID == planMobileId);
        }

        public void InsertPlanEvidenceLink(int evidenceMobileId, int planMobileId)
        {
            // A zero or negative id on either side makes the call do nothing, with no error.
            if (evidenceMobileId > 0 && planMobileId > 0)
            {
                //first delete the duplicates if any
                PlanEvidence.Delete(d => d.EvidenceMobileID == evidenceMobileId && d.PlanMobileID == planMobileId);

                PlanEvidence planEvidence = new PlanEvidence
                {
                    PlanMobileID = planMobileId,
                    EvidenceMobileID = evidenceMobileId
                };
                _connection.DbMain.Insert(planEvidence);
            }
        }

        /// <summary>
        /// Returns the list of Plans based on the criteria
        /// </summary>
        /// <param name="forUser">For which User</param>
        /// <param name="currentUser">Current LoggedIn User</param>
        public List<Plan> GetAllPlans(User forUser, User currentUser)
        {
            // A null user on either side returns null rather than an empty list, so callers must
            // check for null.
            if (forUser != null && currentUser != null)
            {
                var isCurrentUser = forUser.ID == currentUser.ID;
                // An assessor or trainee assessor viewing their own list gets every plan they
                // assess.
                if ((forUser.Role == RoleType.Assessor || forUser.Role == RoleType.TraineeAssessor) && isCurrentUser)
                {
                    return _connection.DbMain.Plan.Where(k => k.AssessorID == forUser.ID && !k.IsTrashed).OrderByDescending(o => o.PlanOn).ToList();
                }
                // A learner viewing their own list gets every plan where they are the learner.
                if (forUser.Role == RoleType.Learner && isCurrentUser)
                {
                    return _connection.DbMain.Plan.Where(k => k.LearnerID == forUser.ID && !k.IsTrashed).OrderByDescending(o => o.PlanOn).ToList();
                }
                // Every other case, including a learner looking at someone else, returns plans
                // where forUser is the assessor and currentUser is the learner; for example,
                // learner 12 viewing assessor 5 gets plans with AssessorID 5 and LearnerID 12.
                return _connection.DbMain.Plan.Where(k => k.AssessorID == forUser.ID && k.LearnerID == currentUser.ID && !k.IsTrashed).OrderByDescending(o => o.PlanOn).ToList();
            }
            return null;
        }

        /// <summary>
        /// Returns the list of Plans based on the criteria
        /// </summary>
        /// <param name="forUser">For which User</param>
        /// <param name="currentUser">Current LoggedIn User</param>
        public List<Plan> GetAllPendingPlans(User forUser, User currentUser)
        {
            if (forUser != null && currentUser != null)
            {
                var isCurrentUser = forUser.ID == currentUser.ID;
                if ((forUser.Role == RoleType.Assessor || forUser.Role == RoleType.TraineeAssessor) && isCurrentUser)
                {
                    // Uses the same three cases as GetAllPlans but keeps only plans with SyncReady
                    // false, so this list and GetAllSyncReadyPlans split the untrashed plans
                    // between them.
                    return Plan.Where(k => k.AssessorID == forUser.ID && k.SyncReady == false && !k.IsTrashed).OrderByDescending(o => o.PlanOn).ToList();
                }
                if (forUser.Role == RoleType.Learner && isCurrentUser)
                {
                    return Plan.Where(k => k.LearnerID == forUser.ID && k.SyncReady == false && !k.IsTrashed).OrderByDescending(o => o.PlanOn).ToList();
                }
                return Plan.Where(k => k.AssessorID == forUser.ID && k.LearnerID == currentUser.ID && k.SyncReady == false && !k.IsTrashed).OrderByDescending(o => o.PlanOn).ToList();
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetAllPendingPlans but keeps only plans with SyncReady set, and returns null
        /// when either user is null.
        /// </summary>
        public List<Plan> GetAllSyncReadyPlans(User forUser, User currentUser)
        {
            if (forUser != null && currentUser != null)
            {
                var isCurrentUser = forUser.ID == currentUser.ID;
                if ((forUser.Role == RoleType.Assessor || forUser.Role == RoleType.TraineeAssessor) && isCurrentUser)
                {
                    return Plan.Where(k => k.AssessorID == forUser.ID && k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.PlanOn).ToList();
                }
                if (forUser.Role == RoleType.Learner && isCurrentUser)
                {
                    return Plan.Where(k => k.LearnerID == forUser.ID && k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.PlanOn).ToList();
                }
                return Plan.Where(k => k.AssessorID == forUser.ID && k.LearnerID == currentUser.ID && k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.PlanOn).ToList();
            }
            return null;
        }
        #endregion

        #region Plan Feedback

        /// <summary>
        /// Insert feedback
        /// </summary>
        /// <param name="planMobileId"></param>
        /// <param name="feedback"></param>
        public void InsertPlanFeedback(int planMobileId, Feedback feedback)
        {
            _feedbackDataService.InsertUpdateFeedback(feedback);
            // The link is built from feedback.MobileID as it stands after InsertUpdateFeedback
            // returns, so the feedback must be saved first.
            InsertPlanFeedbackLink(planMobileId, feedback.MobileID);
        }

        /// <summary>
        /// Insert feedback and evidence
        /// </summary>
        /// <param name="planMobileId"></param>
        /// <param name="feedback"></param>
        /// <param name="evidenceMobileId"></param>
        public void InsertPlanFeedbackAndEvidence(int planMobileId, Feedback feedback, int evidenceMobileId)
        {
            _feedbackDataService.InsertUpdateFeedback(feedback);
            InsertPlanFeedbackLink(planMobileId, feedback.MobileID);
            // The evidence link is attached to the feedback object before
            // InsertFeedbackEvidenceLink is called, because that call receives only the feedback.
            feedback.FeedbackEvidence = new FeedbackEvidence
            {
                FeedbackMobileID = feedback.MobileID,
                EvidenceMobileID = evidenceMobileId
            };
            _feedbackDataService.InsertFeedbackEvidenceLink(feedback);
        }

        /// <summary>
        /// Deletes the plan feedback link only
        /// </summary>
        public void DeletePlanFeedbackLink(int planMobileId)
        {
            PlanFeedback.Delete(pe => pe.PlanMobileID == planMobileId);
        }

        /// <summary>
        /// Unlike InsertPlanEvidenceLink, this adds a new row without removing earlier rows for the
        /// same pair, so repeated calls leave duplicate links.
        /// </summary>
        void InsertPlanFeedbackLink(int planMobileId, int feedbackMobileId)
        {
            PlanFeedback planFeedBack = new PlanFeedback
            {
                PlanMobileID = planMobileId,
                FeedbackMobileID = feedbackMobileId
            };
            _connection.DbMain.Insert(planFeedBack);
        }

        #endregion

        #region Delete records
        /// <summary>
        /// Removes a plan
        /// </summary>
        /// <param name="plan">Plan to remove</param>
        public void TrashPlan(Plan plan)
        {
            // Plans that are not found by MobileID or ID are left alone, with no log entry.
            if (CheckPlanExists(plan))
            {
                // Writes a log entry through the error service before the plan row changes.
                _errorUtilService.AddFeedbackErrorMessage("Trash Plan", $"Plan: {plan.MobileID}");

                // Soft delete: mark plan and its evidence as trashed, do NOT physically delete
                plan.IsTrashed = true;
                // The stamp is taken from DateTime.UtcNow, not local time, and each evidence item
                // below takes its own reading of the clock.
                plan.DeletedOn = DateTime.UtcNow;
                _connection.DbMain.Update(plan);

                // Mark plan evidence as trashed
                var evidenceList = plan.Attachments;
                if (evidenceList != null && evidenceList.Count > 0)
                {
                    foreach (var item in evidenceList)
                    {
                        item.IsTrashed = true;
                        item.DeletedOn = DateTime.UtcNow;
                        _evidenceDataService.InsertUpdateEvidence(item);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a set of Plans
        /// </summary>
        /// <param name="plans">Plans to remove</param>
        public void TrashPlans(List<Plan> plans)
        {
            if (plans != null && plans.Count > 0)
            {
                foreach (var plan in plans)
                {
                    TrashPlan(plan);
                }
            }
        }
        /// <summary>
        /// Delete a plan
        /// <para>
        /// This will delete the actual plan data
        /// </para>
        /// </summary>
        /// <param name="plan">Plan to delete</param>
        public void DeletePlan(Plan plan)
        {
            // There is no existence check; a null plan throws a NullReferenceException here,
            // before anything is deleted.
            _errorUtilService.AddFeedbackErrorMessage("Delete Plan", $"Plan: {plan.MobileID}");
            // The plan row and its evidence and feedback link rows are removed by MobileID, while
            // the evidence and feedback records themselves stay in their own tables.
            Plan.Delete(a => a.MobileID == plan.MobileID);
            PlanEvidence.Delete(a => a.PlanMobileID == plan.MobileID);
            PlanFeedback.Delete(f => f.PlanMobileID == plan.MobileID);
        }

        /// <summary>
        /// Remove a set of Plans
        /// </summary>
        /// <param name="plans">Plans to delete</param>
        public void DeletePlans(List<Plan> plans)
        {
            if (plans != null && plans.Count > 0)
            {
                foreach (var plan in plans)
                {
                    DeletePlan(plan);
                }
            }
        }

        /// <summary>
        /// Removes the record from db
        /// </summary>
        /// <param name="plan"></param>
        public void DeletePlanAndChildren(Plan plan)
        {
            _connection.DbMain.Delete(plan);
        }

        public List<PlanFeedbackEvidence> GetPlanFeedbackEvidence(int mobileId)
        {
            var planFeedbackEvidences = new List<PlanFeedbackEvidence>();
            return planFeedbackEvidences;
        }

        public void RemovePlanEvidenceLinksByMobileID(int planMobileId, List<Evidence> evidences)
        {
            // A null or empty list, or a plan id of zero or less, leaves the table unchanged;
            // otherwise each evidence item is removed through its own delete statement.
            if (evidences != null && evidences.Count > 0 && planMobileId > 0)
            {
                foreach (var evidence in evidences)
                {
                    PlanEvidence.Delete(a => a.PlanMobileID == planMobileId && a.EvidenceMobileID == evidence.MobileID);
                }
            }
        }

        public void RemovePlanCDFEvidenceLinksByMobileID(int controlDataMobileId, List<Evidence> evidences)
        {
            // Works like RemovePlanEvidenceLinksByMobileID but removes links from the control-data
            // evidence table.
            if (evidences != null && evidences.Count > 0 && controlDataMobileId > 0)
            {
                foreach (var evidence in evidences)
                {
                    ControlDataEvidence.Delete(a => a.ControlDataMobileID == controlDataMobileId && a.EvidenceMobileID == evidence.MobileID);
                }
            }
        }

        public List<ControlDataEvidence> GetControlDataEvidence(int mobileId)
        {
            return new List<ControlDataEvidence>();
        }

        public void InsertCDFEvidence(int evidenceMobileId, int controlDataMobileId)
        {
            // Nothing is removed first, so calling this twice for the same pair leaves two rows.
            if (evidenceMobileId > 0 && controlDataMobileId > 0)
            {
                ControlDataEvidence cdfEvidence = new ControlDataEvidence
                {
                    ControlDataMobileID = controlDataMobileId,
                    EvidenceMobileID = evidenceMobileId
                };
                _connection.DbMain.Insert(cdfEvidence);
            }
        }

        public void RemoveCDFEvidenceLinks(int controlMobileId)
        {
            // A zero or negative id skips the delete, so it cannot match link rows stored with a
            // zero id.
            if (controlMobileId > 0)
            {
                ControlDataEvidence.Delete(a => a.ControlDataMobileID == controlMobileId);
            }
        }

        public void UpdatePlanID(int mobileId, int id)
        {
            // GetPlanByMobileID excludes trashed plans, so trashed plans are looked up directly here.
            var plan = Plan.FirstOrDefault(e => e.MobileID == mobileId);
            if (plan == null)
            {
                return;
            }
            // Only ID changes; MobileID stays as the key that the link tables use, so existing
            // links still point at this plan.
            plan.ID = id;
            _connection.DbMain.Update(plan);
        }

        public List<AssessmentCriteria> GetPlanCriteriaByPlanMobileIDRuleID(int mobileId, int ruleId)
        {
            List<AssessmentCriteria> planCriteria = _connection.DbMain.AssessmentCriteria.Where(c => c.AssessmentMobileID == mobileId && c.RuleID == ruleId).OrderBy(c => c.RuleID).ToList();
            return planCriteria;
        }

        /// <summary>
        /// Returns existing visits for a plan filtered by visit dates, leaners and assessors
        /// </summary>
        public List<Visit> GetExistingVisitsForPlan(int planId, int learnerId, int assessorId)
        {
            var today = DateTime.Today;
            // Left-joins visits to plans on VisitMobileID, so a visit with no plan gets one row
            // and a visit with three plans gets three rows; the GroupBy at the end reduces these
            // back to one row per visit.
            return Visit
                .GroupJoin(
                    Plan,
                    v => v.MobileID,
                    p => p.VisitMobileID,
                    (v, plans) => new { Visit = v, Plans = plans })
                .SelectMany(
                    vp => vp.Plans.DefaultIfEmpty(),
                    (vp, p) => new { vp.Visit, Plan = p })
                .Join(
                    User,
                    vp => vp.Visit.AssessorID,
                    u => u.ID,
                    (vp, u) => new { vp.Visit, vp.Plan, User = u })
                .Where(x => (x.Visit.LearnerID == 0 || x.Visit.LearnerID == learnerId)
                         && x.User.ID == assessorId)
                .Select(x => new Visit
                {
                    MobileID = x.Visit.MobileID,
                    ID = x.Visit.ID,
                    LearnerID = x.Visit.LearnerID,
                    AssessorID = x.Visit.AssessorID,
                    DateFrom = x.Visit.DateFrom,
                    DateTo = x.Visit.DateTo,
                    Location = x.Visit.Location,
                    VisitTypeID = x.Visit.VisitTypeID,
                    SMSReminder = x.Visit.SMSReminder,
                    IsEditable = x.Visit.ID <= 0
                                 && Plan.Count(p => p.VisitMobileID == x.Visit.MobileID) <= 1
                                 && !Review.Any(r => r.VisitMobileID == x.Visit.MobileID)
                })
                .Where(e => e.DateFrom >= today && !e.IsEditable)
                .GroupBy(g => g.MobileID) // filter out duplicate visits
                .Select(s => s.First())
                .ToList();
        }

        #endregion
    }
}
