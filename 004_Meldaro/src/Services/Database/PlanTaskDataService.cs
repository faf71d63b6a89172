/*
 * Stores plan tasks in the local SQLite database and reads them back with their linked units,
 * elements, criteria and evidence. A task row is matched by MobileID or, when that is not
 * positive, by server ID. InsertUpdatePlanTask then rewrites the task's evidence links and adds
 * any missing unit, element and criteria link rows, all keyed on the task's MobileID. Reads go
 * through AddChildren, which resolves those link rows to Element, Rule, Unit and Evidence objects,
 * and the plan-level readers and the upload mapper build on it. Evidence rows are written and read
 * through the injected evidence service, while this class handles the link tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using Task = System.Threading.Tasks.Task;
using Rule = Meldaro.Models.Database.Rule;

namespace Meldaro.Services.Database
{
    public class PlanTaskDataService : IPlanTaskDataService
    {
        /// <summary>
        /// Shared connection whose DbMain supplies every table used here; each table accessor below
        /// re-reads its table from it on every use instead of holding a query of its own.
        /// </summary>
        private readonly IDatabaseConnectionService _connection;
        private readonly IEvidenceDataService _evidenceDataService;
        private readonly IVisitDataService _visitDataService;

        private SQLite.TableQuery<PlanTask> PlanTask => _connection.DbMain.PlanTask;
        private SQLite.TableQuery<PlanTaskUnits> PlanTaskUnits => _connection.DbMain.PlanTaskUnits;
        private SQLite.TableQuery<PlanTaskEvidence> PlanTaskEvidence => _connection.DbMain.PlanTaskEvidence;
        private SQLite.TableQuery<PlanTaskCriteria> PlanTaskCriteria => _connection.DbMain.PlanTaskCriteria;
        private SQLite.TableQuery<PlanTaskElements> PlanTaskElements => _connection.DbMain.PlanTaskElements;
        private SQLite.TableQuery<Element> Element => _connection.DbMain.Element;
        private SQLite.TableQuery<Unit> Unit => _connection.DbMain.Unit;
        private SQLite.TableQuery<Rule> Rule => _connection.DbMain.Rule;
        private SQLite.TableQuery<PlanPlanTask> PlanPlanTask => _connection.DbMain.PlanPlanTask;

        public PlanTaskDataService(IDatabaseConnectionService databaseConnectionService,
            IEvidenceDataService evidenceDataService)
        {
            _connection = databaseConnectionService;
            _evidenceDataService = evidenceDataService;
        }

        /// <summary>
        /// Decides whether InsertUpdatePlanTask should update or insert. A positive MobileID is
        /// looked up directly. Otherwise the server ID is used, and on a match the stored MobileID
        /// is copied onto planTask so the later Update and the link rows target the existing row.
        /// Example: a task arriving with MobileID 0 and ID 57 that is stored as MobileID 8 leaves
        /// here with MobileID 8, and the method returns true.
        /// </summary>
        private bool CheckPlanTaskExists(PlanTask planTask)
        {
            if (planTask.MobileID > 0)
            {
                var pTask = PlanTask.FirstOrDefault(e => e.MobileID == planTask.MobileID);
                return pTask is not null && pTask.MobileID > 0;
            }
            else
            {
                var pTask = PlanTask.FirstOrDefault(e => e.ID == planTask.ID);
                // A match whose ID is 0 or less does not count, so a task with ID 0 is not paired
                // with some other row that also has ID 0.
                if (pTask != null && pTask.ID > 0)
                {
                    planTask.MobileID = pTask.MobileID;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Saves a task and its links and returns the same object. Evidence links are replaced as a
        /// set, while unit, element and criteria links are only added, so links already stored but
        /// absent from the lists remain.
        /// </summary>
        public PlanTask InsertUpdatePlanTask(PlanTask planTask)
        {
            Console.WriteLine($"InsertUpdatePlanTask: {planTask?.MobileID} - {planTask?.PlanMobileID}");

            if (CheckPlanTaskExists(planTask))
            {
                _connection.DbMain.Update(planTask);
            }
            else
            {
                _connection.DbMain.Insert(planTask);
            }

            // Clearing every evidence link for the task first makes TaskAttachments the full set;
            // a null or empty list leaves the task with no evidence links.
            PlanTaskEvidence.Delete(a => a.PlanTaskMobileID == planTask.MobileID);
            var taskAttachments = planTask.TaskAttachments;
            if (taskAttachments is not null && taskAttachments.Count > 0)
            {
                foreach (var evidence in taskAttachments)
                {
                    // Each evidence is saved before it is linked, and the link uses
                    // evidence.MobileID as it stands after that call; a MobileID of 0 or less adds
                    // no link.
                    _evidenceDataService.InsertUpdateEvidence(evidence);
                    InsertPlanTaskEvidence(planTask.MobileID, evidence.MobileID);
                }
            }

            if (planTask.Criteria is not null && planTask.Criteria.Count > 0)
            {
                Console.WriteLine($"planTask.Criteria: {planTask.Criteria.Count}");
                foreach (var criteria in planTask.Criteria)
                {
                    // Criteria holds Rule objects and the link stores the rule's ID; pairs already
                    // stored are skipped by InsertPlanTaskCriteria.
                    InsertPlanTaskCriteria(planTask.MobileID, criteria.ID);
                }
            }

            if (planTask.Elements is not null && planTask.Elements.Count > 0)
            {
                Console.WriteLine($"planTask.Elements: {planTask.Elements.Count}");
                foreach (var element in planTask.Elements)
                {
                    // Elements and Units carry plain element IDs and unit ID strings, the same
                    // shape AddChildren puts back on read.
                    InsertPlanTaskElement(planTask.MobileID, element);
                }
            }

            if (planTask.Units is not null && planTask.Units.Count > 0)
            {
                Console.WriteLine($"planTask.Units: {planTask.Units.Count}");
                foreach (var unit in planTask.Units)
                {
                    InsertPlanTaskUnit(planTask.MobileID, unit);
                }
            }


            return planTask;
        }

        public void InsertUpdatePlanTasks(List<PlanTask> planTasks)
        {
            if (planTasks != null)
            {
                foreach (var planTask in planTasks)
                {
                    if (planTask != null)
                    {
                        InsertUpdatePlanTask(planTask);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a loaded task with its links by reading link rows by MobileID and resolving their
        /// IDs against the Element, Rule and Unit tables. Example: element link rows for IDs 5 and
        /// 9 give Elements [5, 9] and ElementObjects holding the Element rows with ID 5 or 9; an ID
        /// with no Element row stays in Elements but has no object. A null task is returned
        /// unchanged.
        /// </summary>
        private PlanTask AddChildren(PlanTask planTask)
        {
            if (planTask != null)
            {
                var planTaskElements = GetElementsPlanTaskMobileID(planTask.MobileID).Select(p => p.ElementID).ToList();
                var planElements = Element.Where(e => planTaskElements.Contains(e.ID)).ToList();
                var planTaskCriterias = GetCriteriaPlanTaskMobileID(planTask.MobileID).Select(p => p.RuleID).ToList();
                var planCriterias = Rule.Where(ac => planTaskCriterias.Contains(ac.ID)).ToList();
                var planTaskUnits = GetUnitsPlanTaskMobileID(planTask.MobileID).Select(p => p.UnitID).ToList();
                var planUnits = Unit.Where(ac => planTaskUnits.Contains(ac.ID)).ToList();


                planTask.Elements = planTaskElements;
                planTask.ElementObjects = planElements;
                // Criteria gets Rule objects rather than IDs, which is the shape
                // InsertUpdatePlanTask reads back through criteria.ID.
                planTask.Criteria = planCriterias;
                planTask.Units = planTaskUnits;
                planTask.UnitObjects = planUnits;
                planTask.TaskAttachments = GetPlanTaskEvidenceByPlanTaskMobileID(planTask.MobileID);
            }

            return planTask;
        }

        /// <summary>
        /// Returns null when no row has this MobileID, because AddChildren passes null through.
        /// </summary>
        public PlanTask GetPlanTaskByMobileID(int mobileId)
        {
            var planTask = PlanTask.FirstOrDefault(e => e.MobileID == mobileId);
            planTask = AddChildren(planTask);
            return planTask;
        }

        public PlanTask GetPlanTaskByID(int id)
        {
            var planTask = PlanTask.FirstOrDefault(e => e.ID == id);
            planTask = AddChildren(planTask);
            return planTask;
        }

        public List<PlanTask> GetAllPlanTasksByPlanMobileID(int planMobileId)
        {
            // Only MobileIDs are collected here; each task is then reloaded with its children,
            // costing one task lookup plus the link queries per task.
            var planTasks = PlanTask.Where(e => e.PlanMobileID == planMobileId).Select(m => m.MobileID).ToList();
            List<PlanTask> refactoredPlanTasks = new List<PlanTask>();
            foreach (var planTaskId in planTasks)
            {
                refactoredPlanTasks.Add(GetPlanTaskByMobileID(planTaskId));
            }

            return refactoredPlanTasks;
        }

        public List<PlanTaskUpload> GetAllPlanTaskUploadsByPlanMobileID(int planMobileId)
        {
            // Builds the upload shape from fully loaded tasks, so units, elements, criteria and
            // attachments come from AddChildren.
            var planTasks = PlanTask.Where(e => e.PlanMobileID == planMobileId).Select(m => m.MobileID).ToList();

            List<PlanTaskUpload> refactoredPlanTasks = new List<PlanTaskUpload>();
            foreach (var planTaskId in planTasks)
            {
                var newPlanTask = GetPlanTaskByMobileID(planTaskId);
                // An unset StartOn or DueOn is sent as null. Only the date part is sent; for example
                // 14:30 on a day becomes midnight of that day.
                var startOn = newPlanTask.StartOn?.Date;
                var dueOn = newPlanTask.DueOn?.Date;
                // A zero WrittenQuestionFormID, AssessmentTemplateID or TemplateLearningAimID is
                // sent as null; for example AssessmentTemplateID 0 becomes null while 12 stays 12.
                // The other fields are copied as loaded.
                var newPlanTaskUpload = new PlanTaskUpload()
                {
                    ID = newPlanTask.ID,
                    MobileID = newPlanTask.MobileID,
                    MethodID = newPlanTask.MethodID,
                    EvidenceType = newPlanTask.EvidenceType,
                    WrittenQuestionFormID = newPlanTask.WrittenQuestionFormID == 0
                        ? null
                        : newPlanTask.WrittenQuestionFormID,
                    AssessmentType = newPlanTask.AssessmentType,
                    Type = newPlanTask.Type,
                    AssessmentTemplateID = newPlanTask.AssessmentTemplateID == 0
                        ? null
                        : newPlanTask.AssessmentTemplateID,
                    TemplateLearningAimID = newPlanTask.TemplateLearningAimID == 0
                        ? null
                        : newPlanTask.TemplateLearningAimID,
                    Description = newPlanTask.Description,
                    StartedBy = newPlanTask.StartedBy,
                    StartOn = startOn,
                    DueOn = dueOn,
                    Units = newPlanTask.Units,
                    Elements = newPlanTask.Elements,
                    TaskAttachments = newPlanTask.TaskAttachments,
                    Criteria = newPlanTask.Criteria
                };

                refactoredPlanTasks.Add(newPlanTaskUpload);
            }

            return refactoredPlanTasks;
        }


        /// <summary>
        /// Resolves the task's evidence links to Evidence rows through the evidence service. A link
        /// for which GetEvidenceByMobileIDExcludeTrashed returns null is left out, and a task with
        /// no links gives an empty list.
        /// </summary>
        public List<Evidence> GetPlanTaskEvidenceByPlanTaskMobileID(int planTaskMobileId)
        {
            var evidences = new List<Evidence>();
            var planEvidences = PlanTaskEvidence.Where(e => e.PlanTaskMobileID == planTaskMobileId).ToList();
            if (planEvidences is not null)
            {
                foreach (var planEvidence in planEvidences)
                {
                    var evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(planEvidence
                        .EvidenceMobileID);
                    if (evidence is not null)
                    {
                        evidences.Add(evidence);
                    }
                }
            }

            return evidences;
        }

        /// <summary>
        /// Adds one link between a task and an evidence row; either ID at 0 or less makes this a
        /// no-op.
        /// </summary>
        public void InsertPlanTaskEvidence(int planTaskMobileId, int evidenceMobileId)
        {
            if (evidenceMobileId > 0 && planTaskMobileId > 0)
            {
                // Deleting the same pair first keeps at most one link row per pair when this is
                // called repeatedly.
                PlanTaskEvidence.Delete(d =>
                    d.EvidenceMobileID == evidenceMobileId && d.PlanTaskMobileID == planTaskMobileId);

                var _newPlanTaskEvidence = new PlanTaskEvidence
                {
                    PlanTaskMobileID = planTaskMobileId,
                    EvidenceMobileID = evidenceMobileId,
                };

                _connection.DbMain.Insert(_newPlanTaskEvidence);
            }
        }

        private bool CheckPlanTaskUnit(int planTaskMobileId, string unitId)
        {
            var pUnits = PlanTaskUnits
                .Where(t => t.PlanTaskMobileID == planTaskMobileId && t.UnitID == unitId).ToList();
            return pUnits.Count > 0;
        }

        /// <summary>
        /// Adds a unit link unless the pair is already stored; a null unit ID or a task MobileID of
        /// 0 or less is ignored.
        /// </summary>
        public void InsertPlanTaskUnit(int planTaskMobileId, string unitId)
        {
            if (unitId is not null && planTaskMobileId > 0)
            {
                if (!CheckPlanTaskUnit(planTaskMobileId, unitId))
                {
                    var _newPlanTaskUnit = new PlanTaskUnits
                    {
                        PlanTaskMobileID = planTaskMobileId,
                        UnitID = unitId
                    };

                    _connection.DbMain.Insert(_newPlanTaskUnit);
                }
            }
        }

        /// <summary>
        /// Removes every link row for this task and unit, with the same guards as
        /// InsertPlanTaskUnit.
        /// </summary>
        public void DeletePlanTaskUnit(int planTaskMobileId, string unitId)
        {
            if (unitId is not null && planTaskMobileId > 0)
            {
                _connection.DbMain.PlanTaskUnits.Delete(ptu =>
                    ptu.PlanTaskMobileID == planTaskMobileId && ptu.UnitID == unitId);
            }
        }

        private bool CheckPlanTaskCriteria(int planTaskMobileId, int criteriaId)
        {
            var pCriteria = PlanTaskCriteria
                .Where(t => t.PlanTaskMobileID == planTaskMobileId && t.RuleID == criteriaId).ToList();
            return pCriteria.Count > 0;
        }

        /// <summary>
        /// Adds a criteria link keyed by rule ID, skipping pairs already stored and any ID of 0 or
        /// less.
        /// </summary>
        public void InsertPlanTaskCriteria(int planTaskMobileId, int criteriaId)
        {
            if (criteriaId > 0 && planTaskMobileId > 0)
            {
                if (!CheckPlanTaskCriteria(planTaskMobileId, criteriaId))
                {
                    var _newPlanTaskCriteria = new PlanTaskCriteria
                    {
                        PlanTaskMobileID = planTaskMobileId,
                        RuleID = criteriaId
                    };

                    _connection.DbMain.Insert(_newPlanTaskCriteria);
                }
            }
        }

        public void DeletePlanTaskCriteria(int planTaskMobileId, int ruleId)
        {
            if (ruleId > 0 && planTaskMobileId > 0)
            {
                _connection.DbMain.PlanTaskCriteria.Delete(t =>
                    t.PlanTaskMobileID == planTaskMobileId && t.RuleID == ruleId);
            }
        }

        public void DeleteAllPlanTaskCriterias(int planTaskMobileId)
        {
            if (planTaskMobileId > 0)
            {
                _connection.DbMain.PlanTaskCriteria.Delete(t => t.PlanTaskMobileID == planTaskMobileId);
            }
        }

        private bool CheckPlanTaskElement(int planTaskMobileId, int elementId)
        {
            var pElements = PlanTaskElements
                .Where(t => t.PlanTaskMobileID == planTaskMobileId && t.ElementID == elementId).ToList();
            return pElements.Count > 0;
        }

        /// <summary>
        /// Adds an element link keyed by element ID, skipping pairs already stored and any ID of 0
        /// or less.
        /// </summary>
        public void InsertPlanTaskElement(int planTaskMobileId, int elementId)
        {
            if (elementId > 0 && planTaskMobileId > 0)
            {
                if (!CheckPlanTaskElement(planTaskMobileId, elementId))
                {
                    var _newPlanTaskElement = new PlanTaskElements
                    {
                        PlanTaskMobileID = planTaskMobileId,
                        ElementID = elementId
                    };

                    _connection.DbMain.Insert(_newPlanTaskElement);
                }
            }
        }

        /// <summary>
        /// Takes the element's MobileID, but link rows hold its ID, so the Element row is looked up
        /// first. Example: an element stored with MobileID 3 and ID 40 removes the task's links
        /// whose ElementID is 40.
        /// </summary>
        public void DeletePlanTaskElement(int planTaskMobileId, int elementMobileId)
        {
            if (elementMobileId > 0 && planTaskMobileId > 0)
            {
                var elementId = Element.FirstOrDefault(e => e.MobileID == elementMobileId).ID;
                _connection.DbMain.PlanTaskElements.Delete(t =>
                    t.PlanTaskMobileID == planTaskMobileId && t.ElementID == elementId);
            }
        }

        public int GetUnitsPlanTaskMobileID(int planTaskMobileId, Rule rule)
        {
            var planTaskUnit = PlanTaskUnits.Where(e => e.PlanTaskMobileID == planTaskMobileId).ToList().Count;
            return planTaskUnit;
        }

        public List<PlanTaskUnits> GetUnitsPlanTaskMobileID(int planTaskMobileId)
        {
            var planTaskUnit = PlanTaskUnits.Where(e => e.PlanTaskMobileID == planTaskMobileId).ToList();
            return planTaskUnit;
        }

        public List<PlanTaskElements> GetElementsPlanTaskMobileID(int planTaskMobileId)
        {
            var planTaskElement = PlanTaskElements.Where(e => e.PlanTaskMobileID == planTaskMobileId).ToList();
            return planTaskElement;
        }

        public List<PlanTaskCriteria> GetCriteriaPlanTaskMobileID(int planTaskMobileId)
        {
            var planTaskCriteria = PlanTaskCriteria.Where(e => e.PlanTaskMobileID == planTaskMobileId).ToList();
            return planTaskCriteria;
        }

        /// <summary>
        /// Removes links to this evidence from every task; the evidence row itself is not touched
        /// here.
        /// </summary>
        public void RemovePlanTaskEvidenceLinks(int evidenceMobileId)
        {
            if (evidenceMobileId > 0)
            {
                PlanTaskEvidence.Delete(a => a.EvidenceMobileID == evidenceMobileId);
            }
        }

        /// <summary>
        /// Removes links only between the given task and each listed evidence, matched by evidence
        /// MobileID. A null or empty list, or a task MobileID of 0 or less, does nothing.
        /// </summary>
        public void RemovePlanTaskEvidenceLinksByMobileID(int planTaskMobileId, List<Evidence> evidences)
        {
            if (evidences is not null && evidences.Count > 0 && planTaskMobileId > 0)
            {
                foreach (var evidence in evidences)
                {
                    PlanTaskEvidence.Delete(a => a.PlanTaskMobileID == planTaskMobileId
                                                 && a.EvidenceMobileID == evidence.MobileID);
                }
            }
        }

        /// <summary>
        /// Deletes each task row along with its unit, criteria, element and evidence links by
        /// MobileID; the Element, Rule, Unit and Evidence rows they point to are kept.
        /// </summary>
        public void RemovePlanTasks(List<PlanTask> planTasks)
        {
            foreach (var plantask in planTasks)
            {
                PlanTask.Delete(pt => pt.MobileID == plantask.MobileID);
                PlanTaskUnits.Delete(ptu => ptu.PlanTaskMobileID == plantask.MobileID);
                PlanTaskCriteria.Delete(ptc => ptc.PlanTaskMobileID == plantask.MobileID);
                PlanTaskElements.Delete(pte => pte.PlanTaskMobileID == plantask.MobileID);
                PlanTaskEvidence.Delete(e => e.PlanTaskMobileID == plantask.MobileID);
            }
        }

        /// <summary>
        /// Records the server ID for a task after upload and saves it again. Because the task now
        /// has its MobileID, the save becomes an Update. The reload goes through AddChildren, so
        /// the resave saves each attachment again, rebuilds the evidence links from the attachments
        /// that GetPlanTaskEvidenceByPlanTaskMobileID returned, and leaves the other links as they
        /// were.
        /// </summary>
        public void UpdatePlanTask(PlanTaskResponse planTaskResponse)
        {
            PlanTask planTask = GetPlanTaskByMobileID(planTaskResponse.MobileID);
            planTask.ID = planTaskResponse.ServerID;
            InsertUpdatePlanTask(planTask);
        }
    }
}
