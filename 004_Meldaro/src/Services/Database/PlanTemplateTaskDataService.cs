/*
 * Stores and loads plan template tasks in the SQLite database together with their link rows to
 * evidence, rules (criteria), elements and units. Writes go through InsertUpdatePlanTemplateTask,
 * which replaces the task row, rebuilds its evidence links and adds any missing criteria, element
 * and unit links. Reads go through GetPlanTemplateTaskByID, which fetches the row and has
 * AddChildren fill its lists from the link tables. Evidence records themselves are saved and
 * fetched through the injected IEvidenceDataService, while task rows and all link rows are handled
 * here.
 */
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
    public class PlanTemplateTaskDataService : IPlanTemplateTaskDataService
    {
        /// <summary>
        /// Shared connection; the table properties below read DbMain from it on every access
        /// instead of keeping a table reference.
        /// </summary>
        private readonly IDatabaseConnectionService _connection;
        /// <summary>
        /// Used to save attachment records before linking them and to look evidence up by mobile ID
        /// when loading a task.
        /// </summary>
        private readonly IEvidenceDataService _evidenceDataService;

        /// <summary>
        /// sqlite-net table queries; Where, FirstOrDefault and Delete on these run against the
        /// matching database table.
        /// </summary>
        private SQLite.TableQuery<PlanTemplateTask> PlanTemplateTask { get { return _connection.DbMain.PlanTemplateTask; } }
        private SQLite.TableQuery<PlanTemplateTaskUnit> PlanTemplateTaskUnit { get { return _connection.DbMain.PlanTemplateTaskUnit; } }
        private SQLite.TableQuery<PlanTemplateTaskEvidence> PlanTemplateTaskEvidence { get { return _connection.DbMain.PlanTemplateTaskEvidence; } }
        private SQLite.TableQuery<PlanTemplateTaskCriteria> PlanTemplateTaskCriteria { get { return _connection.DbMain.PlanTemplateTaskCriteria; } }
        private SQLite.TableQuery<PlanTemplateTaskElement> PlanTemplateTaskElement { get { return _connection.DbMain.PlanTemplateTaskElement; } }
        private SQLite.TableQuery<Element> Element { get { return _connection.DbMain.Element; } }
        private SQLite.TableQuery<Unit> Unit { get { return _connection.DbMain.Unit; } }
        private SQLite.TableQuery<Rule> Rule { get { return _connection.DbMain.Rule; } }

        public PlanTemplateTaskDataService(IDatabaseConnectionService databaseConnectionService, IEvidenceDataService evidenceDataService)
        {
            _connection = databaseConnectionService;
            _evidenceDataService = evidenceDataService;
        }

        /// <summary>
        /// Returns true only when a stored row with the same, positive ID exists; a task with ID
        /// zero or less always yields false here and is treated as new.
        /// </summary>
        private bool CheckPlanTemplateTaskExists(PlanTemplateTask planTemplateTask)
        {
            if (planTemplateTask.ID > 0)
            {
                var exists = PlanTemplateTask.FirstOrDefault(e => e.ID == planTemplateTask.ID);
                return exists != null && exists.ID > 0;
            }
            else
            {
                var exists = PlanTemplateTask.FirstOrDefault(e => e.ID == planTemplateTask.ID);
                if (exists != null && exists.ID > 0)
                {
                    planTemplateTask.ID = exists.ID;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves each listed task under planTemplateId and saves it again while keeping all its
        /// evidence links. For example, task 7 linked to evidence 3 and 5, where the lookup in
        /// GetPlanTemplateTaskEvidenceByPlanTemplateTaskID returns only 3: TaskAttachments holds 3,
        /// the save deletes both links and re-adds 3, and the loop below restores 5.
        /// </summary>
        public void InsertUpdatePlanTemplateTasks(int planTemplateId, List<int> planTemplateTasks)
        {
            foreach (var planTemplateTaskId in planTemplateTasks)
            {
                // IDs with no stored row come back null and are skipped without error.
                var planTemplateTask = GetPlanTemplateTaskByID(planTemplateTaskId);
                if (planTemplateTask != null)
                {
                    // Read before the save, because InsertUpdatePlanTemplateTask deletes every
                    // evidence link of the task and re-adds only those in TaskAttachments.
                    var evidenceLinks = PlanTemplateTaskEvidence.Where(e => e.PlanTemplateTaskID == planTemplateTask.ID).ToList();
                    planTemplateTask.PlanTemplateID = planTemplateId;
                    InsertUpdatePlanTemplateTask(planTemplateTask);
                    foreach (var link in evidenceLinks)
                    {
                        // Only links whose evidence is missing from TaskAttachments are re-added,
                        // so attachments already linked by the save are not linked twice.
                        if (!planTemplateTask.TaskAttachments.Any(a => a.MobileID == link.EvidenceMobileID))
                            InsertPlanTemplateTaskEvidence(planTemplateTask.ID, link.EvidenceMobileID);
                    }
                }
            }
        }

        /// <summary>
        /// Upserts a task and its links in a fixed order: task row first, then evidence, criteria,
        /// element and unit links, all keyed on planTemplateTask.ID as it stands after the insert.
        /// A null argument does nothing and is returned as null.
        /// </summary>
        public PlanTemplateTask InsertUpdatePlanTemplateTask(PlanTemplateTask planTemplateTask)
        {
            if (planTemplateTask != null)
            {
                // An existing row with this ID is deleted and the object inserted in its place, so
                // every column takes the object's current values; a task not found is inserted
                // directly.
                if (CheckPlanTemplateTaskExists(planTemplateTask))
                {
                    PlanTemplateTask.Delete(p => p.ID == planTemplateTask.ID);
                    _connection.DbMain.Insert(planTemplateTask);
                }
                else
                 _connection.DbMain.Insert(planTemplateTask);

                // Evidence links are cleared whether or not attachments are given, so a task with
                // a null or empty TaskAttachments ends with no evidence links.
                PlanTemplateTaskEvidence.Delete(e => e.PlanTemplateTaskID == planTemplateTask.ID);
                if (planTemplateTask.TaskAttachments != null && planTemplateTask.TaskAttachments.Count > 0)
                {
                    foreach (var e in planTemplateTask.TaskAttachments)
                    {
                        // Each attachment record is saved before its link row is written.
                        _evidenceDataService.InsertUpdateEvidence(e);
                        InsertPlanTemplateTaskEvidence(planTemplateTask.ID, e.MobileID);
                    }
                }

                // Criteria, element and unit links are only added here; the insert methods skip
                // pairs already stored, and links absent from these lists stay until the matching
                // Delete method removes them.
                if (planTemplateTask.Criteria != null && planTemplateTask.Criteria.Count > 0)
                {
                    foreach (var r in planTemplateTask.Criteria)
                    {
                        InsertPlanTemplateTaskCriteria(planTemplateTask.ID, r.ID);
                    }
                }

                if (planTemplateTask.Elements != null && planTemplateTask.Elements.Count > 0)
                {
                    foreach (var e in planTemplateTask.Elements)
                    {
                        InsertPlanTemplateTaskElement(planTemplateTask.ID, e);
                    }
                }

                if (planTemplateTask.Units != null && planTemplateTask.Units.Count > 0)
                {
                    foreach (var e in planTemplateTask.Units)
                    {
                        InsertPlanTemplateTaskUnit(planTemplateTask.ID, e);
                    }
                }
            }

            return planTemplateTask;
        }

        /// <summary>
        /// Fills a loaded task from the link tables: each link query gives a list of IDs, and a
        /// second query fetches the rows whose ID is in that list. Null passes straight through.
        /// </summary>
        private PlanTemplateTask AddChildren(PlanTemplateTask planTemplateTask)
        {
            if (planTemplateTask != null)
            {
                var planTaskElements = GetElementsPlanTemplateTaskID(planTemplateTask.ID).Select(p => p.ElementID).ToList();
                var elements = Element.Where(e => planTaskElements.Contains(e.ID)).ToList();
                var planTaskCriterias = GetCriteriaPlanTemplateTaskID(planTemplateTask.ID).Select(p => p.RuleID).ToList();
                var criteria = Rule.Where(ac => planTaskCriterias.Contains(ac.ID)).ToList();
                var planTaskUnits = GetUnitsPlanTemplateTaskID(planTemplateTask.ID).Select(p => p.UnitID).ToList();
                var units = Unit.Where(ac => planTaskUnits.Contains(ac.ID)).ToList();

                // Elements and Units receive ID lists, Criteria receives the Rule rows, and the
                // element and unit rows go to ElementObjects and UnitObjects.
                planTemplateTask.Elements = planTaskElements;
                planTemplateTask.Criteria = criteria;
                planTemplateTask.Units = planTaskUnits;

                planTemplateTask.ElementObjects = elements;
                planTemplateTask.UnitObjects = units;

                // Attachments come from the evidence service, so a link whose lookup returns null
                // is left out of this list.
                planTemplateTask.TaskAttachments = GetPlanTemplateTaskEvidenceByPlanTemplateTaskID(planTemplateTask.ID);
            }
            return planTemplateTask;
        }

        /// <summary>
        /// Returns null when no row has this ID; otherwise the row with all child lists filled.
        /// </summary>
        private PlanTemplateTask GetPlanTemplateTaskByID(int id)
        {
            var planTemplateTask = PlanTemplateTask.FirstOrDefault(e => e.ID == id);
            planTemplateTask = AddChildren(planTemplateTask);
            return planTemplateTask;
        }

        /// <summary>
        /// Walks the task's evidence link rows in query order and asks the evidence service for
        /// each record; an empty list means no links or no record found for any of them.
        /// </summary>
        public List<Evidence> GetPlanTemplateTaskEvidenceByPlanTemplateTaskID(int planTemplateTaskId)
        {
            var evidences = new List<Evidence>();

            var taskEvidence = PlanTemplateTaskEvidence.Where(e => e.PlanTemplateTaskID == planTemplateTaskId).ToList();
            if (taskEvidence != null)
            {
                foreach (var te in taskEvidence)
                {
                    // A null result drops that link from the output, so the list can be shorter
                    // than the number of link rows.
                    var attachment = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(te.EvidenceMobileID);
                    if (attachment != null)
                        evidences.Add(attachment);
                }
            }

            return evidences;
        }

        /// <summary>
        /// Both IDs must be positive or nothing is written. Unlike the unit, criteria and element
        /// inserts, no existence check runs here, so the same pair given twice is stored twice.
        /// </summary>
        public void InsertPlanTemplateTaskEvidence(int planTemplateTaskMobileId, int evidenceMobileId)
        {
            if (evidenceMobileId > 0 && planTemplateTaskMobileId > 0)
            {
                var taskEvidence = new PlanTemplateTaskEvidence()
                {
                    PlanTemplateTaskID = planTemplateTaskMobileId,
                    EvidenceMobileID = evidenceMobileId
                };
                _connection.DbMain.Insert(taskEvidence);
            }
        }

        /// <summary>
        /// True when at least one link row already joins this task to this unit ID.
        /// </summary>
        private bool CheckPlanTemplateTaskUnit(int planTemplateTaskMobileId, string unitId)
        {
            var result = PlanTemplateTaskUnit.Where(t => t.PlanTemplateTaskID == planTemplateTaskMobileId && t.UnitID == unitId).ToList();
            return result.Count > 0;
        }

        /// <summary>
        /// A null unit ID or a task ID of zero or less does nothing, and an existing task and unit
        /// pair is not inserted again.
        /// </summary>
        public void InsertPlanTemplateTaskUnit(int planTemplateTaskMobileId, string unitId)
        {
            if (unitId != null && planTemplateTaskMobileId > 0)
            {
                if(!CheckPlanTemplateTaskUnit(planTemplateTaskMobileId, unitId))
                {
                    var taskUnit = new PlanTemplateTaskUnit()
                    {
                        PlanTemplateTaskID = planTemplateTaskMobileId,
                        UnitID = unitId
                    };
                    _connection.DbMain.Insert(taskUnit);
                }
            }
        }

        /// <summary>
        /// Removes every unit link of the task; a task ID of zero or less deletes nothing.
        /// </summary>
        public void DeletePlanTemplateTaskUnit(int planTemplateTaskMobileId)
        {
            if(planTemplateTaskMobileId > 0)
                _connection.DbMain.PlanTemplateTaskUnit.Delete(ptu => ptu.PlanTemplateTaskID == planTemplateTaskMobileId);
        }

        /// <summary>
        /// True when at least one link row already joins this task to this rule ID.
        /// </summary>
        private bool CheckPlanTemplateTaskCriteria(int planTemplateTaskMobileId, int criteriaId)
        {
            var result = PlanTemplateTaskCriteria.Where(t => t.PlanTemplateTaskID == planTemplateTaskMobileId && t.RuleID == criteriaId).ToList();
            return result.Count > 0;
        }

        /// <summary>
        /// Both IDs must be positive, and an existing pair is left as it is instead of being
        /// inserted again.
        /// </summary>
        public void InsertPlanTemplateTaskCriteria(int planTemplateTaskMobileId, int criteriaId)
        {
            if (criteriaId > 0 && planTemplateTaskMobileId > 0)
            {
                if(!CheckPlanTemplateTaskCriteria(planTemplateTaskMobileId, criteriaId))
                {
                    var taskCriteria = new PlanTemplateTaskCriteria()
                {
                    PlanTemplateTaskID = planTemplateTaskMobileId,
                    RuleID = criteriaId
                };
                _connection.DbMain.Insert(taskCriteria);
                }
            }
        }

        /// <summary>
        /// Removes every criteria link of the task; a task ID of zero or less deletes nothing.
        /// </summary>
        public void DeletePlanTemplateTaskCriteria(int planTemplateTaskMobileId)
        {
            if(planTemplateTaskMobileId > 0)
                _connection.DbMain.PlanTemplateTaskCriteria.Delete(t => t.PlanTemplateTaskID == planTemplateTaskMobileId);
        }

        /// <summary>
        /// True when at least one link row already joins this task to this element ID.
        /// </summary>
        private bool CheckPlanTemplateTaskElement(int planTemplateTaskMobileId, int elementId)
        {
            var result = PlanTemplateTaskElement.Where(t => t.PlanTemplateTaskID == planTemplateTaskMobileId && t.ElementID == elementId).ToList();
            return result.Count > 0;
        }

        /// <summary>
        /// Both IDs must be positive, and an existing pair is left as it is instead of being
        /// inserted again.
        /// </summary>
        public void InsertPlanTemplateTaskElement(int planTemplateTaskMobileId, int elementId)
        {
            if (elementId > 0 && planTemplateTaskMobileId > 0)
            {
                if(!CheckPlanTemplateTaskElement(planTemplateTaskMobileId, elementId))
                {
                    var taskElement = new PlanTemplateTaskElement()
                {
                    PlanTemplateTaskID = planTemplateTaskMobileId,
                    ElementID = elementId
                };
                _connection.DbMain.Insert(taskElement);
                }
            }
        }

        /// <summary>
        /// Removes every element link of the task; a task ID of zero or less deletes nothing.
        /// </summary>
        public void DeletePlanTemplateTaskElement(int planTemplateTaskMobileId)
        {
            if (planTemplateTaskMobileId > 0)
                _connection.DbMain.PlanTemplateTaskElement.Delete(t => t.PlanTemplateTaskID == planTemplateTaskMobileId);
        }

        public List<Evidence> GetCriteriaEvidenceByCriteriaMobileID(int criteriaMobileId)
        {
            var evidences = new List<Evidence>();
            return evidences;
        }

        /// <summary>
        /// Counts the unit link rows stored for the task.
        /// </summary>
        public int GetUnitsPlanTemplateTaskMobileID(int planTemplateTaskMobileId, Rule rule)
        {
            var result = PlanTemplateTaskUnit.Where(e => e.PlanTemplateTaskID == planTemplateTaskMobileId).ToList();
            return result.Count;
        }

        /// <summary>
        /// Returns the same rows as GetUnitsPlanTemplateTaskID for the same task ID.
        /// </summary>
        public List<PlanTemplateTaskUnit> GetUnitsPlanTemplateTaskMobileID(int planTaskMobileId)
        {
            return PlanTemplateTaskUnit.Where(e => e.PlanTemplateTaskID == planTaskMobileId).ToList();
        }

        public List<PlanTemplateTaskElement> GetElementsPlanTemplateTaskMobileID(int planTemplateTaskMobileId)
        {
            return PlanTemplateTaskElement.Where(e => e.PlanTemplateTaskID == planTemplateTaskMobileId).ToList();
        }

        public List<PlanTemplateTaskCriteria> GetCriteriaPlanTemplateTaskMobileID(int planTemplateTaskMobileId)
        {
            return PlanTemplateTaskCriteria.Where(e => e.PlanTemplateTaskID == planTemplateTaskMobileId).ToList();
        }

        /// <summary>
        /// Unlinks this evidence from every task at once; the evidence record itself is not
        /// deleted.
        /// </summary>
        public void RemovePlanTemplateTaskEvidenceLinks(int evidenceMobileId)
        {
            if (evidenceMobileId > 0)
                PlanTemplateTaskEvidence.Delete(a => a.EvidenceMobileID == evidenceMobileId);
        }

        /// <summary>
        /// Runs one delete per evidence, matched on its MobileID and this task only; links to other
        /// tasks and the evidence records remain.
        /// </summary>
        public void RemovePlanTemplateTaskEvidenceLinksByMobileID(int planTemplateTaskMobileId, List<Evidence> evidences)
        {
            if (evidences != null && evidences.Count > 0 && planTemplateTaskMobileId > 0)
            {
                foreach (var evidence in evidences)
                    PlanTemplateTaskEvidence.Delete(a => a.PlanTemplateTaskID == planTemplateTaskMobileId && a.EvidenceMobileID == evidence.MobileID);
            }
        }

        /// <summary>
        /// Deletes each task row and its unit, criteria, element and evidence link rows; the linked
        /// evidence, rule, element and unit records stay, and null entries are skipped.
        /// </summary>
        public void RemovePlanTemplateTasks(List<PlanTemplateTask> planTemplateTasks)
        {
            foreach (var planTemplatetask in planTemplateTasks)
            {
                if (planTemplatetask != null)
                {
                    PlanTemplateTask.Delete(pt => pt.ID == planTemplatetask.ID);
                    PlanTemplateTaskUnit.Delete(ptu => ptu.PlanTemplateTaskID == planTemplatetask.ID);
                    PlanTemplateTaskCriteria.Delete(ptc => ptc.PlanTemplateTaskID == planTemplatetask.ID);
                    PlanTemplateTaskElement.Delete(pte => pte.PlanTemplateTaskID == planTemplatetask.ID);
                    PlanTemplateTaskEvidence.Delete(e => e.PlanTemplateTaskID == planTemplatetask.ID);
                }
            }
        }

        /// <summary>
        /// IDs are read first and each task is then loaded in full through GetPlanTemplateTaskByID,
        /// so every task costs one row query plus its link and child queries. A template with no
        /// tasks gives an empty list.
        /// </summary>
        public List<PlanTemplateTask> GetAllPlanTemplateTasksByPlanTemplateID(int planTemplateId)
        {
            var planTemplateTaskIds = PlanTemplateTask.Where(e => e.PlanTemplateID == planTemplateId).Select(i => i.ID).ToList();

            var planTemplateTasks = new List<PlanTemplateTask>();

            foreach (var planTemplateTaskId in planTemplateTaskIds)
            {
                planTemplateTasks.Add(GetPlanTemplateTaskByID(planTemplateTaskId));
            }

            return planTemplateTasks;
        }

        /// <summary>
        /// Used by AddChildren to collect the task's unit IDs.
        /// </summary>
        public List<PlanTemplateTaskUnit> GetUnitsPlanTemplateTaskID(int planTemplateTaskID)
        {
            return PlanTemplateTaskUnit.Where(e => e.PlanTemplateTaskID == planTemplateTaskID).ToList();
        }

        public List<PlanTemplateTaskElement> GetElementsPlanTemplateTaskID(int planTemplateTaskID)
        {
            return PlanTemplateTaskElement.Where(e => e.PlanTemplateTaskID == planTemplateTaskID).ToList();
        }

        public List<PlanTemplateTaskCriteria> GetCriteriaPlanTemplateTaskID(int planTemplateTaskID)
        {
            return PlanTemplateTaskCriteria.Where(e => e.PlanTemplateTaskID == planTemplateTaskID).ToList();
        }
    }
}
