/*
 * Reads and writes assessments and their linked records in a local SQLite database, treating each
 * assessment as a graph of link-table rows keyed by mobile IDs. The read methods start from an
 * assessment row, follow link tables (methods, criteria, document versions, evidence, feedback)
 * and attach the related objects to in-memory properties, dropping evidence that the evidence
 * service does not return. InsertUpdateAssessment does the reverse: it upserts the assessment row
 * first, because every later step keys its link rows on assessment.MobileID, then clears and
 * rebuilds most link tables from the in-memory lists. Trash methods set IsTrashed flags, while
 * delete methods remove rows outright. The list queries pick rows by role, start state, sync state
 * and status for a pair of users.
 */
using SQLite;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using System.Linq;
using System.Collections.Generic;
using Meldaro.Enums;
using System;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Database.Interfaces
{

    public class AssessmentDataService : IAssessmentDataService
    {
        /// <summary>
        /// Collaborators injected once through the constructor and never reassigned; the table
        /// properties below and most helpers read through _connection, while evidence, feedback,
        /// method, user and written-question work goes to the other services.
        /// </summary>
        private readonly IDatabaseConnectionService _connection;
        private readonly IMethodDataService _methodDataService;
        private readonly IDocumentVersionDataService _documentVersion;
        private readonly IEvidenceDataService _evidenceDataService;
        private readonly IFeedbackDataService _feedbackDataService;
        private readonly IUserDataService _userDataService;
        private readonly IWrittenQuestionFormDataService _writtenQuestionFormDataService;
        private readonly IErrorUtilService _errorUtilService;

        /// <summary>
        /// Each table property is evaluated on every access, so every query and delete goes through
        /// whatever DbMain the connection service returns at that moment rather than a cached
        /// handle.
        /// </summary>
        private TableQuery<Assessment> Assessment => _connection.DbMain.Assessment;
        private TableQuery<AssessmentFeedback> AssessmentFeedback => _connection.DbMain.AssessmentFeedback;
        private TableQuery<AssessmentSecondaryMethods> AssessmentSecondaryMethods => _connection.DbMain.AssessmentSecondaryMethods;
        private TableQuery<AssessmentCriteria> AssessmentCriteria => _connection.DbMain.AssessmentCriteria;
        private TableQuery<AssessmentEvidence> AssessmentEvidence => _connection.DbMain.AssessmentEvidence;
        /// <summary>
        /// Typed as AssessmentCriteriaAttachment rows; each row pairs an AssessmentCriteriaMobileID
        /// with an EvidenceMobileID, and all criteria-evidence reads and deletes in this class go
        /// through this property.
        /// </summary>
        private TableQuery<AssessmentCriteriaAttachment> AssessmentCriteriaEvidence => _connection.DbMain.AssessmentCriteriaEvidence;
        private TableQuery<AssessmentTaskEvidence> AssessmentTaskEvidence => _connection.DbMain.AssessmentTaskEvidence;
        private TableQuery<AssessmentDocumentVersion> AssessmentDocumentVersion => _connection.DbMain.AssessmentDocumentVersion;
        private TableQuery<DocumentVersion> DocumentVersion => _connection.DbMain.DocumentVersion;
        private TableQuery<FeedbackEvidence> FeedbackEvidence => _connection.DbMain.FeedbackEvidence;
        private TableQuery<Evidence> Evidence => _connection.DbMain.Evidence;

        public AssessmentDataService(IDatabaseConnectionService databaseConnectionService, IMethodDataService methodDataService, IDocumentVersionDataService documentVersion, IEvidenceDataService evidenceDataService, IFeedbackDataService feedbackDataService, IUserDataService userDataService, IWrittenQuestionFormDataService writtenQuestionFormDataService, IErrorUtilService errorUtilService)
        {
            _connection = databaseConnectionService;
            _methodDataService = methodDataService;
            _documentVersion = documentVersion;
            _evidenceDataService = evidenceDataService;
            _feedbackDataService = feedbackDataService;
            _userDataService = userDataService;
            _writtenQuestionFormDataService = writtenQuestionFormDataService;
            _errorUtilService = errorUtilService;
        }

        /// <summary>
        /// Follows AssessmentDocumentVersion link rows for the assessment to their DocumentVersion
        /// rows, one lookup per link, in the order the links are returned. If a link points at a
        /// MobileID with no DocumentVersion row, FirstOrDefault yields null and that null is still
        /// added, so callers can receive null entries; InsertDocumentVersions skips nulls when the
        /// list is saved back.
        /// </summary>
        public List<DocumentVersion> GetAssessmentDocumentVersionByAssessmentMobileID(int mobileId)
        {
            var lessonDocumentVersions = _connection.DbMain.AssessmentDocumentVersion.Where(c => c.AssessmentMobileID == mobileId).ToList();

            var documentVersions = new List<DocumentVersion>();
            foreach (var documentVersion in lessonDocumentVersions)
            {
                var version = _connection.DbMain.DocumentVersion.FirstOrDefault(d => d.MobileID == documentVersion.DocumentVersionMobileID);
                documentVersions.Add(version);
            }

            return documentVersions;
        }

        /// <summary>
        /// Collects live evidence attached to one criteria row by its MobileID. Links whose
        /// evidence the evidence service does not return (trashed or absent) are skipped, so the
        /// result can be shorter than the link count; with no links the result is an empty list.
        /// </summary>
        public List<Evidence> GetCriteriaEvidenceByCriteriaMobileID(int criteriaMobileId)
        {
            var evidences = new List<Evidence>();
            var criteriaEvidences = AssessmentCriteriaEvidence.Where(e => e.AssessmentCriteriaMobileID == criteriaMobileId).ToList();
            if (criteriaEvidences != null)
            {
                foreach (var e in criteriaEvidences)
                {
                    var evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(e.EvidenceMobileID);
                    if (evidence != null)
                    {
                        evidences.Add(evidence);
                    }
                }
            }
            return evidences;
        }

        /// <summary>
        /// Unlike the criteria variant, the result starts as null and is only created when at least
        /// one AssessmentEvidence link exists. So no links gives null, while links whose evidence
        /// is all trashed give an empty list; callers such as GetAssessmentByMobileID pass this
        /// value straight into Attachments.
        /// </summary>
        public List<Evidence> GetAssessmentEvidence(int mobileId)
        {
            List<Evidence> evidences = null;
            var assessmentEvidences = AssessmentEvidence.Where(e => e.AssessmentMobileID == mobileId).ToList();
            if (assessmentEvidences != null && assessmentEvidences.Count > 0)
            {
                evidences = new List<Evidence>();
                foreach (var e in assessmentEvidences)
                {
                    var evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(e.EvidenceMobileID);
                    if (evidence != null)
                    {
                        evidences.Add(evidence);
                    }
                }
            }
            return evidences;
        }

        /// <summary>
        /// Builds one entry per feedback linked to the assessment that has a FeedbackEvidence link
        /// whose evidence is still live. Feedback with no evidence link, or whose evidence is
        /// trashed, is left out entirely, and each entry carries a one-element Evidence list; the
        /// feedback object is also mutated with its FeedbackEvidence and Evidence along the way.
        /// </summary>
        public List<AssessmentFeedbackEvidence> GetAssessmentFeedbackEvidence(int mobileId)
        {
            var links = new List<AssessmentFeedbackEvidence>();
            var assessmentFeedbackLinks = GetFeedbackLinksForAssessment(mobileId);
            if (assessmentFeedbackLinks != null)
            {
                foreach (var af in assessmentFeedbackLinks)
                {
                    var feedback = _feedbackDataService.GetFeedbackByMobileID(af.FeedbackMobileID);
                    if (feedback != null)
                    {
                        // GetFeedbackLinkForAssessment is keyed by the feedback's MobileID here,
                        // not the assessment's, and returns the first evidence link for that
                        // feedback.
                        feedback.FeedbackEvidence = GetFeedbackLinkForAssessment(feedback.MobileID);
                        if (feedback.FeedbackEvidence != null)
                        {
                            feedback.Evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(feedback.FeedbackEvidence.EvidenceMobileID);
                            if (feedback.Evidence != null)
                            {
                                links.Add(new AssessmentFeedbackEvidence
                                {
                                    AssessmentMobileId = mobileId,
                                    Feedback = feedback,
                                    Evidence = new List<Evidence>
                                    {
                                        feedback.Evidence
                                    }
                                });
                            }
                        }
                    }
                }
            }
            return links;
        }

        /// <summary>
        /// Criteria are returned sorted by RuleID, and each one gets its Attachments loaded and
        /// NumberOfAttachments set to that count. Because GetCriteriaEvidenceByCriteriaMobileID
        /// never returns null, the count is 0 rather than missing when a criteria has no live
        /// evidence.
        /// </summary>
        public List<AssessmentCriteria> GetAssessmentCriteriaByAssessmentMobileID(int mobileId)
        {
            var assessmentCriteria = _connection.DbMain.AssessmentCriteria.Where(c => c.AssessmentMobileID == mobileId).OrderBy(c => c.RuleID).ToList();
            if (assessmentCriteria != null)
            {
                foreach (var criteria in assessmentCriteria)
                {
                    criteria.Attachments = GetCriteriaEvidenceByCriteriaMobileID(criteria.MobileID);
                    criteria.NumberOfAttachments = criteria.Attachments != null ? criteria.Attachments.Count : 0;
                }
            }
            return assessmentCriteria;
        }

        /// <summary>
        /// Every loop pass replaces evidences with the attachments of the current criteria, so the
        /// result comes from the last matching row. InsertUpdateCriteria only inserts when no row
        /// exists for the same assessment and RuleID, so through this class there is one such row;
        /// with none, the initial empty list is returned.
        /// </summary>
        public List<Evidence> GetEvidenceForRuleByRuleID(int assessmentMobileId, int ruleId)
        {
            var evidences = new List<Evidence>();
            var assessmentCriteria = _connection.DbMain.AssessmentCriteria.Where(c => (c.AssessmentMobileID == assessmentMobileId && c.RuleID == ruleId)).OrderBy(c => c.RuleID).ToList();
            if (assessmentCriteria != null)
            {
                foreach (var criteria in assessmentCriteria)
                {
                    evidences = GetCriteriaEvidenceByCriteriaMobileID(criteria.MobileID);
                }
            }
            return evidences;
        }

        /// <summary>
        /// Same enrichment as GetAssessmentCriteriaByAssessmentMobileID, narrowed to one RuleID;
        /// the OrderBy has no effect on order since all rows share that RuleID.
        /// </summary>
        public List<AssessmentCriteria> GetAssessmentCriteriaByAssMobileIDRuleID(int mobileId, int ruleId)
        {
            var assessmentCriteria = _connection.DbMain.AssessmentCriteria.Where(c => (c.AssessmentMobileID == mobileId && c.RuleID == ruleId)).OrderBy(c => c.RuleID).ToList();
            if (assessmentCriteria != null)
            {
                foreach (var criteria in assessmentCriteria)
                {
                    criteria.Attachments = GetCriteriaEvidenceByCriteriaMobileID(criteria.MobileID);
                    criteria.NumberOfAttachments = criteria.Attachments != null ? criteria.Attachments.Count : 0;
                }
            }
            return assessmentCriteria;
        }

        /// <summary>
        /// Produces one entry per criteria row, sorted by RuleID, pairing the RuleID with a copy of
        /// its live evidence list. A criteria with no attachments still yields an entry with an
        /// empty Evidences list, so the output count equals the criteria row count.
        /// </summary>
        public List<AssessmentCriteriaEvidence> GetAssessmentCriteriaEvidenceByAssessmentMobileID(int mobileId)
        {
            var assessmentCriteriaEvidence = new List<AssessmentCriteriaEvidence>();
            var criterias = _connection.DbMain.AssessmentCriteria.Where(c => c.AssessmentMobileID == mobileId).OrderBy(c => c.RuleID).ToList();
            if (criterias != null)
            {
                foreach (var criteria in criterias)
                {
                    var evidences = new List<Evidence>();
                    criteria.Attachments = GetCriteriaEvidenceByCriteriaMobileID(criteria.MobileID);
                    if (criteria.Attachments != null)
                    {
                        evidences.AddRange(criteria.Attachments);
                    }
                    assessmentCriteriaEvidence.Add(new AssessmentCriteriaEvidence
                    {
                        AssessmentMobileId = mobileId,
                        RuleId = criteria.RuleID,
                        Evidences = evidences
                    });
                }
            }
            return assessmentCriteriaEvidence;
        }

        /// <summary>
        /// Loads the full assessment graph for a non-trashed assessment, or returns null when the
        /// MobileID is missing or trashed. Steps: secondary and support methods (sorted by method
        /// ID), criteria with attachments, document versions, assessment evidence, employer from
        /// the learner, feedback with evidence, and written questions when a form is set.
        /// </summary>
        public Assessment GetAssessmentByMobileID(int mobileId)
        {
            var assessment = _connection.DbMain.Assessment.FirstOrDefault(e => (e.MobileID == mobileId && !e.IsTrashed));
            if (assessment != null)
            {
                var methods = _methodDataService.GetSecondaryMethodsByAssessmentMobileId(assessment.MobileID);
                // Methods are sorted by ID so SecondaryMethods and SecondaryMethodsString come out
                // in a stable order.
                assessment.SecondaryMethodObjects = methods.OrderBy(a => a.ID).ToList();
                if (assessment.SecondaryMethodObjects != null)
                {
                    assessment.SecondaryMethods = new List<int>();
                    assessment.SecondaryMethodsString = string.Empty;
                    foreach (var method in assessment.SecondaryMethodObjects)
                    {
                        assessment.SecondaryMethods.Add(method.ID);
                        // The name string keeps a trailing separator: methods named A then B give
                        // "A, B, ".
                        assessment.SecondaryMethodsString += method.Name + ", ";
                    }
                }
                var supportMethods = _methodDataService.GetSupportMethodsByAssessmentMobileId(assessment.MobileID);
                assessment.SupportMethodObjects = supportMethods.OrderBy(a => a.ID).ToList();

                if (assessment.SupportMethodObjects != null)
                {
                    assessment.SupportMethods = new List<int>();
                    assessment.SupportMethodsString = string.Empty;
                    foreach (var method in assessment.SupportMethodObjects)
                    {
                        assessment.SupportMethods.Add(method.ID);
                        assessment.SupportMethodsString += method.Name + ", ";
                    }
                }
                assessment.Criteria = GetAssessmentCriteriaByAssessmentMobileID(assessment.MobileID);
                assessment.DocumentVersions = GetAssessmentDocumentVersionByAssessmentMobileID(assessment.MobileID);
                // May be null when the assessment has no evidence links; see
                // GetAssessmentEvidence.
                assessment.Attachments = GetAssessmentEvidence(assessment.MobileID);
                // EmployerID is only refreshed for a positive LearnerID; otherwise it keeps the
                // value read from the assessment row.
                if (assessment.LearnerID > 0)
                {
                    var learner = _userDataService.GetUserById(assessment.LearnerID);
                    assessment.EmployerID = learner.DefaultEmployerID;
                }

                // Feedback is loaded by following AssessmentFeedback links; a link whose feedback
                // the feedback service does not return is skipped.
                var links = GetFeedbackLinksForAssessment(mobileId);
                assessment.Feedbacks = new List<Feedback>();
                assessment.Messages = new List<Feedback>();
                foreach (var link in links)
                {
                    var feedback = _feedbackDataService.GetFeedbackByMobileID(link.FeedbackMobileID);
                    if (feedback != null)
                    {
                        feedback.FeedbackEvidence = GetFeedbackLinkForAssessment(feedback.MobileID);
                        if (feedback.FeedbackEvidence != null)
                        {
                            feedback.Evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(feedback.FeedbackEvidence.EvidenceMobileID);
                            // When the linked evidence is trashed or missing, the evidence link is
                            // cleared so a feedback never carries a FeedbackEvidence without a
                            // loaded Evidence; the feedback itself is still kept.
                            if (feedback.Evidence == null)
                            {
                                feedback.FeedbackEvidence = null;
                            }
                        }
                        // Messages and Feedbacks receive the same feedback object references in
                        // the same order, so changing one list's item changes the other's.
                        assessment.Messages.Add(feedback);
                        assessment.Feedbacks.Add(feedback);
                    }
                }

                // Written questions come from the form, while answers are keyed by the
                // assessment's MobileID; both stay untouched when FormID is null.
                if (assessment.FormID.HasValue)
                {
                    assessment.WrittenQuestions = _writtenQuestionFormDataService.GetWrittenQuestionsByFormID(assessment.FormID.Value);
                    assessment.WrittenQuestionAnswers = _writtenQuestionFormDataService.GetWrittenQuestionAnswersByAssMobID(assessment.MobileID);
                }
            }
            return assessment;
        }

        /// <summary>
        /// Returns the assessment's feedback with the same evidence handling as
        /// GetAssessmentByMobileID: feedback with a trashed or missing evidence is still returned,
        /// but with FeedbackEvidence cleared. An assessment with no links gives an empty list.
        /// </summary>
        public List<Feedback> FetchFeedback(int mobileId)
        {
            var links = GetFeedbackLinksForAssessment(mobileId);
            var feedbacks = new List<Feedback>();
            foreach (var link in links)
            {
                var feedback = _feedbackDataService.GetFeedbackByMobileID(link.FeedbackMobileID);
                if (feedback != null)
                {
                    feedback.FeedbackEvidence = GetFeedbackLinkForAssessment(feedback.MobileID);
                    if (feedback.FeedbackEvidence != null)
                    {
                        feedback.Evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(feedback.FeedbackEvidence.EvidenceMobileID);
                        if (feedback.Evidence == null)
                        {
                            feedback.FeedbackEvidence = null;
                        }
                    }
                    feedbacks.Add(feedback);
                }
            }
            return feedbacks;
        }

        /// <summary>
        /// The argument is matched against FeedbackMobileID, so this expects a feedback's MobileID
        /// and returns its first evidence link, or null when it has none.
        /// </summary>
        public FeedbackEvidence GetFeedbackLinkForAssessment(int mobileId)
        {
            return _connection.DbMain.FeedbackEvidence.FirstOrDefault(af => af.FeedbackMobileID == mobileId);
        }

        public List<AssessmentFeedback> GetFeedbackLinksForAssessment(int mobileId)
        {
            return _connection.DbMain.AssessmentFeedback.Where(af => af.AssessmentMobileID == mobileId).ToList();
        }

        /// <summary>
        /// Returns the highest Version stored for a server ID, including trashed rows; rows with
        /// versions 1, 3 and 2 give 3. With no matching row, FirstOrDefault on an int projection
        /// gives 0.
        /// </summary>
        public int GetAssessmentVersionFor(int id)
        {
            return Assessment.Where(e => e.ID == id).OrderByDescending(o => o.Version).Select(o => o.Version).FirstOrDefault();
        }

        /// <summary>
        /// Resolves a server ID to a non-trashed row, then reloads through GetAssessmentByMobileID
        /// so the result carries the same enriched graph as a MobileID lookup.
        /// </summary>
        public Assessment GetAssessmentByID(int id)
        {
            Assessment assessment = _connection.DbMain.Assessment.FirstOrDefault(e => (e.ID == id && !e.IsTrashed));
            return GetAssessmentByMobileID(assessment.MobileID);
        }

        /// <summary>
        /// Walks every criteria-evidence link in the table regardless of assessment; evidence
        /// linked to several criteria appears once per link, and trashed evidence is dropped.
        /// </summary>
        public List<Evidence> GetAllAssessmentCriteriaEvidence()
        {
            var evidences = new List<Evidence>();
            var criteriaEvidences = AssessmentCriteriaEvidence.ToList();
            foreach (var e in criteriaEvidences)
            {
                var evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(e.EvidenceMobileID);
                if (evidence != null)
                {
                    evidences.Add(evidence);
                }
            }
            return evidences;
        }

        public List<Evidence> GetAssessmentEvidenceByAssessmentMobileID(int mobileID)
        {
            return new List<Evidence>();
        }

        /// <summary>
        /// Same lookup as GetCriteriaEvidenceByCriteriaMobileID, but a non-positive MobileID
        /// returns an empty list without querying.
        /// </summary>
        public List<Evidence> GetAssessmentCriteriaEvidenceByCriteriaMobileID(int assessmentCriteriaMobileID)
        {
            var evidences = new List<Evidence>();
            if (assessmentCriteriaMobileID > 0)
            {
                var criteriaEvidences = AssessmentCriteriaEvidence.Where(ae => ae.AssessmentCriteriaMobileID == assessmentCriteriaMobileID).ToList();
                foreach (var ce in criteriaEvidences)
                {
                    var evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(ce.EvidenceMobileID);
                    if (evidence != null)
                    {
                        evidences.Add(evidence);
                    }
                }
            }
            return evidences;
        }

        /// <summary>
        /// Decides between update and insert for InsertUpdateAssessment and TrashAssessment. A
        /// positive MobileID is matched directly; otherwise the server ID is matched and, on a hit,
        /// the stored MobileID is copied onto the passed object so the later Update targets the
        /// existing row and link rows use the right key. Trashed rows count as not existing in both
        /// branches.
        /// </summary>
        private bool CheckAssessmentExists(Assessment assessment)
        {
            if (assessment.MobileID > 0)
            {
                var exists = _connection.DbMain.Assessment.FirstOrDefault(e => (e.MobileID == assessment.MobileID && !e.IsTrashed));
                return exists != null && exists.MobileID > 0;
            }
            else
            {
                var exists = _connection.DbMain.Assessment.FirstOrDefault(e => (e.ID == assessment.ID && !e.IsTrashed));
                if (exists != null && exists.ID > 0)
                {
                    assessment.MobileID = exists.MobileID;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Saves the assessment row and rebuilds its links, in this order, because every link uses
        /// assessment.MobileID. The MobileID is set either by CheckAssessmentExists or after the
        /// Insert. Method links, document versions, evidence links and feedback links are deleted
        /// and rewritten from the in-memory lists. Criteria are upserted by RuleID, with dropped
        /// rules deleted, and answers are passed to the written-question service.
        /// </summary>
        public Assessment InsertUpdateAssessment(Assessment assessment)
        {
            if (CheckAssessmentExists(assessment))
            {
                _connection.DbMain.Update(assessment);
            }
            else
            {
                _connection.DbMain.Insert(assessment);
            }

            // Secondary Methods
            AssessmentSecondaryMethods.Delete(asm => asm.AssessmentMobileID == assessment.MobileID);
            if (assessment != null && assessment.SecondaryMethods != null)
            {
                foreach (var methodId in assessment.SecondaryMethods)
                {
                    InsertSecondaryMethods(assessment.MobileID, methodId);
                }
            }

            // Support Methods
            if (assessment != null && assessment.SupportMethods != null)
            {
                // Support method IDs are written through the same helper into the
                // AssessmentSecondaryMethods table, after the delete above, so resaving does not
                // duplicate them.
                foreach (var methodId in assessment.SupportMethods)
                {
                    InsertSecondaryMethods(assessment.MobileID, methodId);
                }
            }

            // Criteria
            if (assessment != null && assessment.Criteria != null)
            {
                // The stored criteria are read before any upsert so the rule IDs removed by this
                // save can be found afterwards.
                var previousCriteria = GetAssessmentCriteriaByAssessmentMobileID(assessment.MobileID);
                foreach (var criteria in assessment.Criteria)
                {
                    InsertUpdateCriteria(assessment.MobileID, criteria);
                }
                // Rules stored before but absent from the new list are deleted; previous rules {1,
                // 2, 3} and new rules {1, 3} give removedRuleIds {2}. A null Criteria list skips
                // this whole block, so existing criteria are kept.
                var removedRuleIds = previousCriteria.Select(x => x.RuleID).Except(assessment.Criteria.Select(y => y.RuleID)).ToList();
                foreach (var id in removedRuleIds)
                {
                    AssessmentCriteria.Delete(x => x.AssessmentMobileID == assessment.MobileID && x.RuleID == id);
                }
            }

            // Document Versions
            DeleteAssessmentDocumentVersions(assessment.MobileID);
            if (assessment.DocumentVersions != null)
            {
                InsertDocumentVersions(assessment.MobileID, assessment.DocumentVersions);
            }

            // Evidence
            AssessmentEvidence.Delete(a => a.AssessmentMobileID == assessment.MobileID);
            var evidences = assessment.Attachments;
            if (evidences != null && evidences.Count > 0)
            {
                foreach (var evidence in evidences)
                {
                    // Evidence with no owner and no FullPath is assigned to the learner before
                    // saving; evidence that already has a UserID or a path keeps its owner.
                    if (evidence.UserID == 0 && evidence.FullPath == null)
                    {
                        evidence.UserID = assessment.LearnerID;
                    }
                    _evidenceDataService.InsertUpdateEvidence(evidence);
                    // The evidence is saved first so its MobileID is available for the link row.
                    InsertAssessmentEvidence(evidence.MobileID, assessment.MobileID);
                }
            }

            // Feedback
            AssessmentFeedback.Delete(f => f.AssessmentMobileID == assessment.MobileID);
            if (assessment.Feedbacks != null && assessment.Feedbacks.Count > 0)
            {
                foreach (var feedback in assessment.Feedbacks)
                {
                    _feedbackDataService.InsertUpdateFeedback(feedback);
                    InsertUpdateAssessmentFeedbackLink(feedback, assessment);
                }
            }

            // Answers
            if (assessment.WrittenQuestionAnswers != null && assessment.WrittenQuestionAnswers.Count > 0)
            {
                // Answers are only sent when the list has items, so an empty list leaves stored
                // answers unchanged.
                _writtenQuestionFormDataService.InsertUpdateWrittenQuestionAnswers(assessment.MobileID, assessment.WrittenQuestionAnswers);
            }

            return assessment;
        }

        /// <summary>
        /// Saves assessments one at a time in list order; an exception from one save stops the
        /// loop, and the assessments before it stay saved.
        /// </summary>
        public void InsertUpdateAssessments(List<Assessment> assessments)
        {
            foreach (var assessment in assessments)
            {
                InsertUpdateAssessment(assessment);
            }
        }

        /// <summary>
        /// Writes one method link row; it does not check for an existing row, so callers clear the
        /// table for the assessment first.
        /// </summary>
        private void InsertSecondaryMethods(int assessmentMobileId, int methodId)
        {
            var assessmentSecondaryMethods = new AssessmentSecondaryMethods
            {
                AssessmentMobileID = assessmentMobileId,
                MethodID = methodId
            };
            _connection.DbMain.Insert(assessmentSecondaryMethods);
        }

        /// <summary>
        /// Each non-null version is stamped with the current UTC time, marked Dirty and inserted,
        /// then linked to the assessment using the MobileID read from the object after the insert.
        /// </summary>
        private void InsertDocumentVersions(int assessmentMobileId, List<DocumentVersion> documentVersions)
        {
            foreach (var documentVersion in documentVersions)
            {
                if (documentVersion == null)
                {
                    continue;
                }
                var date = DateTime.UtcNow;
                documentVersion.ModifiedOn = date;
                documentVersion.Dirty = true;
                _connection.DbMain.Insert(documentVersion);

                var assessmentDocumentVersion = new AssessmentDocumentVersion
                {
                    AssessmentMobileID = assessmentMobileId,
                    DocumentVersionMobileID = documentVersion.MobileID
                };
                _connection.DbMain.Insert(assessmentDocumentVersion);
            }
        }

        /// <summary>
        /// Criteria are identified by assessment MobileID plus RuleID rather than by their own
        /// MobileID; on a match the stored MobileID is copied onto the passed criteria so the
        /// Update and the attachment links use it.
        /// </summary>
        private bool CheckAssessmentCriteriaExists(int assessmentMobileId, AssessmentCriteria criteria)
        {
            if (criteria != null)
            {
                var exists = _connection.DbMain.AssessmentCriteria.FirstOrDefault(e => (e.AssessmentMobileID == assessmentMobileId && e.RuleID == criteria.RuleID));
                if (exists != null && exists.MobileID > 0)
                {
                    criteria.MobileID = exists.MobileID;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// AssessmentMobileID is set before the existence check so both the Update and the Insert
        /// write the owning assessment.
        /// </summary>
        private AssessmentCriteria InsertUpdateCriteria(int assessmentMobileId, AssessmentCriteria criteria)
        {
            criteria.AssessmentMobileID = assessmentMobileId;
            if (CheckAssessmentCriteriaExists(assessmentMobileId, criteria))
            {
                _connection.DbMain.Update(criteria);
            }
            else
            {
                _connection.DbMain.Insert(criteria);
            }

            if (criteria.Attachments != null && criteria.Attachments.Count > 0)
            {
                foreach (var attachment in criteria.Attachments)
                {
                    _evidenceDataService.InsertUpdateEvidence(attachment);
                    // Any existing link for this evidence is removed across all criteria before
                    // the new one is inserted, so after this save the evidence is linked only to
                    // this criteria.
                    AssessmentCriteriaEvidence.Delete(ace => ace.EvidenceMobileID == attachment.MobileID);

                    var assessmentCriteriaEvidence = new AssessmentCriteriaAttachment
                    {
                        AssessmentCriteriaMobileID = criteria.MobileID,
                        EvidenceMobileID = attachment.MobileID
                    };
                    _connection.DbMain.Insert(assessmentCriteriaEvidence);
                }
            }
            return criteria;
        }

        /// <summary>
        /// Adds a criteria-evidence link only when both MobileIDs are positive, without checking
        /// for an existing identical link.
        /// </summary>
        public void InsertAssessmentCriteriaEvidence(int evidenceMobileId, int assessmentCriteriaMobileId)
        {
            if (evidenceMobileId > 0 && assessmentCriteriaMobileId > 0)
            {
                var assessmentCriteriaEvidence = new AssessmentCriteriaAttachment
                {
                    AssessmentCriteriaMobileID = assessmentCriteriaMobileId,
                    EvidenceMobileID = evidenceMobileId
                };
                _connection.DbMain.Insert(assessmentCriteriaEvidence);
            }
        }

        /// <summary>
        /// Deleting the same pair before inserting keeps at most one link per evidence and
        /// assessment; non-positive IDs do nothing.
        /// </summary>
        public void InsertAssessmentEvidence(int evidenceMobileId, int assessmentMobileId)
        {
            if (evidenceMobileId > 0 && assessmentMobileId > 0)
            {
                // Remove all existing links with same mobileId
                AssessmentEvidence.Delete(e => e.EvidenceMobileID == evidenceMobileId && e.AssessmentMobileID == assessmentMobileId);

                var assessmentEvidence = new AssessmentEvidence
                {
                    AssessmentMobileID = assessmentMobileId,
                    EvidenceMobileID = evidenceMobileId
                };

                // Insert link
                _connection.DbMain.Insert(assessmentEvidence);
            }
        }

        /// <summary>
        /// The feedback is saved first so feedback.MobileID is set before it is used for the
        /// assessment link and for the FeedbackEvidence attached to the feedback and passed to the
        /// feedback service.
        /// </summary>
        public void InsertAssessmentFeedback(int assessmentMobileId, Feedback feedback, int evidenceMobileId)
        {
            _feedbackDataService.InsertUpdateFeedback(feedback);
            InsertAssessmentFeedbackLink(assessmentMobileId, feedback.MobileID);
            feedback.FeedbackEvidence = new FeedbackEvidence
            {
                FeedbackMobileID = feedback.MobileID,
                EvidenceMobileID = evidenceMobileId
            };
            _feedbackDataService.InsertFeedbackEvidenceLink(feedback);
        }

        /// <summary>
        /// Inserts a link row without checking for duplicates; calling it twice for the same pair
        /// gives two rows, and GetAssessmentByMobileID would then list that feedback twice.
        /// </summary>
        public void InsertAssessmentFeedbackLink(int assessmentMobileId, int feedbackMobileId)
        {
            var af = new AssessmentFeedback
            {
                AssessmentMobileID = assessmentMobileId,
                FeedbackMobileID = feedbackMobileId
            };
            _connection.DbMain.Insert(af);
        }

        /// <summary>
        /// Returns non-trashed assessments newest first by CreatedOn, or null when either user is
        /// null. An assessor or trainee assessor viewing themselves gets rows where they are the
        /// report assessor. A learner viewing themselves gets their own rows. Any other case
        /// returns rows with forUser as report assessor and currentUser as learner.
        /// </summary>
        public List<Assessment> GetAllAssessments(User forUser, User currentUser)
        {
            if (forUser != null && currentUser != null)
            {
                var sameUser = forUser.ID == currentUser.ID;
                // if requested user is an assessor or trainee assessor and is the same as the current user, show all assessments
                if ((forUser.Role == RoleType.Assessor || forUser.Role == RoleType.TraineeAssessor) && sameUser)
                {
                    return _connection.DbMain.Assessment.Where(k => (k.ReportAssessorID == forUser.ID && !k.IsTrashed))
                                .OrderByDescending(o => o.CreatedOn).ToList();
                }// if requested user is a learner and is the same as the current user, show all the learners assessments
                else if (forUser.Role == RoleType.Learner && sameUser)
                {
                    return _connection.DbMain.Assessment.Where(k => (k.LearnerID == forUser.ID && !k.IsTrashed))
                                .OrderByDescending(o => o.CreatedOn).ToList();
                }
                else // These are learners tasks for current user
                {
                    return _connection.DbMain.Assessment.Where(k => (k.ReportAssessorID == forUser.ID && k.LearnerID == currentUser.ID && !k.IsTrashed))
                                .OrderByDescending(o => o.CreatedOn).ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Same three branches as GetAllAssessments, narrowed to started assessments that are not
        /// sync-ready. The assessor branches require Status 4 or 5 and the learner branch Status 1.
        /// Null is returned when either user is null.
        /// </summary>
        public List<Assessment> GetAllPendingAssessments(User forUser, User currentUser)
        {
            if (forUser != null && currentUser != null)
            {
                var sameUser = forUser.ID == currentUser.ID;
                // if requested user is an assessor or trainee assessor and is the same as the current user, show all assessments
                if ((forUser.Role == RoleType.Assessor || forUser.Role == RoleType.TraineeAssessor) && sameUser)
                {
                    return _connection.DbMain.Assessment.Where(k => ((k.ReportAssessorID == forUser.ID && (k.Status == 4 || k.Status == 5) && k.Started && !k.SyncReady) && !k.IsTrashed))
                    .OrderByDescending(o => o.CreatedOn).ToList();
                } // if requested user is a learner and is the same as the current user, show all the learners assessments
                else if (forUser.Role == RoleType.Learner && sameUser)
                {
                    return _connection.DbMain.Assessment.Where(k => ((k.LearnerID == forUser.ID && k.Status == 1 && k.Started && !k.SyncReady) && !k.IsTrashed))
                                .OrderByDescending(o => o.CreatedOn).ToList();
                }
                else // These are pending learners tasks for current user
                {
                    return _connection.DbMain.Assessment.Where(k => ((k.ReportAssessorID == forUser.ID && k.LearnerID == currentUser.ID && (k.Status == 4 || k.Status == 5) && k.Started && !k.SyncReady) && !k.IsTrashed))
                     .OrderByDescending(o => o.CreatedOn).ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetAllPendingAssessments but requires Started to be false, so an assessment
        /// moves from this list to the pending list once started, while still not sync-ready.
        /// </summary>
        public List<Assessment> GetAllUpcomingAssessments(User forUser, User currentUser)
        {
            if (forUser != null && currentUser != null)
            {
                var sameUser = forUser.ID == currentUser.ID;
                if ((forUser.Role == RoleType.Assessor || forUser.Role == RoleType.TraineeAssessor) && sameUser)
                {
                    return _connection.DbMain.Assessment.Where(k => ((k.ReportAssessorID == forUser.ID && (k.Status == 4 || k.Status == 5) && !k.Started && !k.SyncReady) && !k.IsTrashed))
                            .OrderByDescending(o => o.CreatedOn).ToList();
                }
                else if (forUser.Role == RoleType.Learner && sameUser)
                {
                    return _connection.DbMain.Assessment.Where(k => ((k.LearnerID == forUser.ID && k.Status == 1 && !k.Started && !k.SyncReady) && !k.IsTrashed))
                    .OrderByDescending(o => o.CreatedOn).ToList();
                }
                else
                {
                    return _connection.DbMain.Assessment.Where(k => ((k.ReportAssessorID == forUser.ID && k.LearnerID == currentUser.ID && (k.Status == 4 || k.Status == 5) && !k.Started && !k.SyncReady) && !k.IsTrashed))
                    .OrderByDescending(o => o.CreatedOn).ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Selects sync-ready assessments with the same role and Status rules as the pending and
        /// upcoming lists, regardless of Started, so a row here never appears in either of those
        /// lists.
        /// </summary>
        public List<Assessment> GetAllSyncReadyAssessments(User forUser, User currentUser)
        {
            if (forUser != null && currentUser != null)
            {
                var sameUser = forUser.ID == currentUser.ID;
                if ((forUser.Role == RoleType.Assessor || forUser.Role == RoleType.TraineeAssessor) && sameUser)
                {
                    return _connection.DbMain.Assessment.Where(k => ((k.ReportAssessorID == forUser.ID && (k.Status == 4 || k.Status == 5) && k.SyncReady) && !k.IsTrashed))
                            .OrderByDescending(o => o.CreatedOn).ToList();
                }
                else if (forUser.Role == RoleType.Learner && sameUser)
                {
                    return _connection.DbMain.Assessment.Where(k => ((k.LearnerID == forUser.ID && k.Status == 1 && k.SyncReady) && !k.IsTrashed))
                    .OrderByDescending(o => o.CreatedOn).ToList();
                }
                else
                {
                    return _connection.DbMain.Assessment.Where(k => ((k.ReportAssessorID == forUser.ID && k.LearnerID == currentUser.ID && (k.Status == 4 || k.Status == 5) && k.SyncReady) && !k.IsTrashed))
                    .OrderByDescending(o => o.CreatedOn).ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts a fresh link row unconditionally; InsertUpdateAssessment relies on having
        /// deleted the assessment's feedback links beforehand so this does not duplicate them.
        /// </summary>
        public void InsertUpdateAssessmentFeedbackLink(Feedback feedback, Assessment assessment)
        {
            var af = new AssessmentFeedback
            {
                AssessmentMobileID = assessment.MobileID,
                FeedbackMobileID = feedback.MobileID
            };
            _connection.DbMain.Insert(af);
        }

        /// <summary>
        /// Soft-deletes: only when CheckAssessmentExists finds a non-trashed row, it logs through
        /// the error service, flags and updates the assessment, then trashes each evidence in the
        /// in-memory Attachments with a UTC DeletedOn. Evidence linked in the database but absent
        /// from Attachments is left untouched.
        /// </summary>
        public void TrashAssessment(Assessment assessment)
        {
            if (CheckAssessmentExists(assessment))
            {
                _errorUtilService.AddFeedbackErrorMessage("Trash Assessment", $"Assessment: {assessment.MobileID}");
                assessment.IsTrashed = true;
                _connection.DbMain.Update(assessment);

                var evidences = assessment.Attachments;
                if (evidences != null && evidences.Count > 0)
                {
                    foreach (var evidence in evidences)
                    {
                        evidence.IsTrashed = true;
                        evidence.DeletedOn = DateTime.UtcNow;
                        _evidenceDataService.InsertUpdateEvidence(evidence);
                    }
                }
            }
        }

        /// <summary>
        /// Hard-deletes the assessment row by MobileID together with its method, criteria,
        /// evidence-link, document-version and feedback-link rows. It runs unconditionally after
        /// logging, and the evidence and feedback rows themselves are not deleted here.
        /// </summary>
        public void DeleteAssessment(Assessment assessment)
        {
            _errorUtilService.AddFeedbackErrorMessage("Delete Assessment", $"Assessment: {assessment.MobileID}");
            Assessment.Delete(a => a.MobileID == assessment.MobileID);
            AssessmentSecondaryMethods.Delete(asm => asm.AssessmentMobileID == assessment.MobileID);
            AssessmentCriteria.Delete(asm => asm.AssessmentMobileID == assessment.MobileID);
            AssessmentEvidence.Delete(a => a.AssessmentMobileID == assessment.MobileID);
            DeleteAssessmentDocumentVersions(assessment.MobileID);
            AssessmentFeedback.Delete(f => f.AssessmentMobileID == assessment.MobileID);
        }

        public void DeleteAssessments(List<Assessment> assessments)
        {
            if (assessments != null && assessments.Count > 0)
            {
                foreach (var assessment in assessments)
                {
                    DeleteAssessment(assessment);
                }
            }
        }

        /// <summary>
        /// The link rows are read before anything is deleted because they are the only way to find
        /// the DocumentVersion rows; the versions go first, then the links. A non-positive MobileID
        /// skips both.
        /// </summary>
        private void DeleteAssessmentDocumentVersions(int assessmentMobileId)
        {
            if (assessmentMobileId > 0)
            {
                var assessmentDocumentVersions = AssessmentDocumentVersion.Where(a => a.AssessmentMobileID == assessmentMobileId).ToList();
                foreach (var assessmentDocumentVersion in assessmentDocumentVersions)
                {
                    DocumentVersion.Delete(adv => adv.MobileID == assessmentDocumentVersion.DocumentVersionMobileID);
                }
                AssessmentDocumentVersion.Delete(asm => asm.AssessmentMobileID == assessmentMobileId);
            }
        }

        /// <summary>
        /// Removes every feedback-evidence link pointing at the evidence before handing it to the
        /// evidence service to trash; null input does nothing.
        /// </summary>
        public void TrashAssessmentEvidence(Evidence evidence)
        {
            if (evidence != null)
            {
                FeedbackEvidence.Delete(f => f.EvidenceMobileID == evidence.MobileID);
                _evidenceDataService.Trash(evidence);
            }
        }

        /// <summary>
        /// Removes the evidence from every assessment it is linked to, not just one; non-positive
        /// IDs are ignored.
        /// </summary>
        public void RemoveAssessmentEvidenceLinks(int evidenceMobileId)
        {
            if (evidenceMobileId > 0)
            {
                AssessmentEvidence.Delete(a => a.EvidenceMobileID == evidenceMobileId);
            }
        }

        /// <summary>
        /// Removes every criteria link for the evidence across all assessments; non-positive IDs
        /// are ignored.
        /// </summary>
        public void RemoveAssessmentCriteriaEvidenceLinks(int evidenceMobileId)
        {
            if (evidenceMobileId > 0)
            {
                AssessmentCriteriaEvidence.Delete(a => a.EvidenceMobileID == evidenceMobileId);
            }
        }

        /// <summary>
        /// Removes every task-evidence link for the evidence; non-positive IDs are ignored.
        /// </summary>
        public void RemoveAssessmentTaskEvidenceLinks(int evidenceMobileId)
        {
            if (evidenceMobileId > 0)
            {
                AssessmentTaskEvidence.Delete(a => a.EvidenceMobileID == evidenceMobileId);
            }
        }

        /// <summary>
        /// Unlike RemoveAssessmentCriteriaEvidenceLinks, only links between this criteria and each
        /// listed evidence are removed; nothing happens for a null or empty list or a non-positive
        /// criteria ID.
        /// </summary>
        public void RemoveAssessmentCriteriaEvidenceLinksByCriteriaMobileID(int criteriaMobileId, List<Evidence> evidences)
        {
            if (evidences != null && evidences.Count > 0 && criteriaMobileId > 0)
            {
                foreach (var evidence in evidences)
                {
                    // Remove all existing links with same mobileId for that criteria
                    AssessmentCriteriaEvidence.Delete(a => a.AssessmentCriteriaMobileID == criteriaMobileId && a.EvidenceMobileID == evidence.MobileID);
                }
            }
        }

        /// <summary>
        /// Removes only the links between this assessment and each listed evidence; the evidence
        /// rows and links to other assessments stay.
        /// </summary>
        public void RemoveAssessmentEvidenceLinksByMobileID(int assessmentMobileId, List<Evidence> evidences)
        {
            if (evidences != null && evidences.Count > 0 && assessmentMobileId > 0)
            {
                foreach (var evidence in evidences)
                {
                    // Remove all existing links with same mobileId for that assessment
                    AssessmentEvidence.Delete(a => a.AssessmentMobileID == assessmentMobileId && a.EvidenceMobileID == evidence.MobileID);
                }
            }
        }

        /// <summary>
        /// Saves the feedback so its MobileID is set, then links it to the assessment; unlike the
        /// three-argument overload, no evidence link is written.
        /// </summary>
        public void InsertAssessmentFeedback(int assessmentMobileId, Feedback feedback)
        {
            _feedbackDataService.InsertUpdateFeedback(feedback);
            InsertAssessmentFeedbackLink(assessmentMobileId, feedback.MobileID);
            // Do not create a FeedbackEvidence Link because none exist at this point
        }
    }
}
