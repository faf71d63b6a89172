/*
 * Downloads plan tasks for a user into the local store and builds display rows for a plan task's
 * units, outcomes and criteria. SyncPlanTasksDown takes the range from the app state, attaches
 * handlers to the plan task API service and starts the download. The callbacks store the result or
 * record the error, re-raise it and detach. CreatePlanTask writes the new task's MobileID into the
 * shared app state, and LoadPlanTask falls back to that value when no ID is passed. The three Get
 * methods look up each linked row by ID and turn it into a PlanTaskRuleUnitElement with a
 * ready-made Title.
 */
using System;
using System.Collections.Generic;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Api.Responses;

namespace Meldaro.Services.Util
{
    public class PlanTaskUtilService : IPlanTaskUtilService
    {
        private readonly IPlanTaskDataService _planTaskDataService;
        private readonly IPlanTaskApiService _planTaskApiService;
        private readonly IErrorUtilService _errorUtilService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUnitDataService _unitDataService;
        private readonly IElementDataService _elementDataService;
        private readonly IRuleDataService _ruleDataService;
        private readonly IUtilService _utilService;
        /// <summary>
        /// Range sent with the last download request, copied from the app state at call time.
        /// </summary>
        private int RangeEnd;

        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public PlanTaskUtilService(IPlanTaskDataService planTaskDataService, IPlanTaskApiService planTaskApiService, IErrorUtilService errorUtilService, IAppStateHolder appStateHolder,
            IUnitDataService unitDataService, IElementDataService elementDataService, IRuleDataService ruleDataService, IUtilService utilService)
        {
            _planTaskApiService = planTaskApiService;
            _planTaskDataService = planTaskDataService;
            _errorUtilService = errorUtilService;
            _appStateHolder = appStateHolder;
            _unitDataService = unitDataService;
            _elementDataService = elementDataService;
            _ruleDataService = ruleDataService;
            _utilService = utilService;
        }

        public void SyncPlanTasksDown(int userId)
        {
            // The range is read on each call, so a change to PlanTaskRange in the app state
            // applies to the next download.
            RangeEnd = _appStateHolder.PlanTaskRange;

            _planTaskApiService.OnSyncPlanTaskSuccess += SyncPlanTaskDownSuccessFuncCallback;
            _planTaskApiService.OnSyncPlanTaskError += SyncPlanTaskDownErrorFuncCallback;
            _planTaskApiService.SyncPlanTaskDown(userId, RangeEnd);
        }

        private void SyncPlanTaskDownSuccessFuncCallback(object sender, System.Collections.Generic.List<PlanTask> planTasks)
        {
            // A null list stores nothing but still reports success to listeners, with null event
            // arguments.
            if (planTasks != null)
            {
                foreach (var planTask in planTasks)
                {
                    // Tasks with no AssessmentType take it from EvidenceType by numeric cast. For
                    // example, EvidenceType 2 with AssessmentType 0 becomes the AssessmentType
                    // member with value 2. A non-zero AssessmentType is left unchanged.
                    if(planTask != null && planTask.AssessmentType == 0)
                    {
                        planTask.AssessmentType = (AssessmentType)planTask.EvidenceType;
                    }
                }

                _utilService.OutputObjectToConsole(planTasks, null);

                _planTaskDataService.InsertUpdatePlanTasks(planTasks);
            }

            OnUtilSyncSuccess?.Invoke(this, null);

            _planTaskApiService.OnSyncPlanTaskSuccess -= SyncPlanTaskDownSuccessFuncCallback;
            _planTaskApiService.OnSyncPlanTaskError -= SyncPlanTaskDownErrorFuncCallback;
        }

        private void SyncPlanTaskDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            // Listeners receive the same error arguments that were recorded.
            _errorUtilService.AddPlanErrorMessage(sender, e, "ErrorSyncPlanTaskDown");

            OnUtilSyncError?.Invoke(this, e);

            _planTaskApiService.OnSyncPlanTaskSuccess -= SyncPlanTaskDownSuccessFuncCallback;
            _planTaskApiService.OnSyncPlanTaskError -= SyncPlanTaskDownErrorFuncCallback;
        }

        /// <summary>
        /// Returns the stored task from the data service rather than the argument. It remembers
        /// that task's MobileID in the app state, so a later LoadPlanTask(0) opens it.
        /// </summary>
        public PlanTask CreatePlanTask(PlanTask planTask)
        {
            planTask = _planTaskDataService.InsertUpdatePlanTask(planTask);
            _appStateHolder.PlanTaskMobileID = planTask.MobileID;
            return planTask;
        }

        /// <summary>
        /// An explicit ID above 0 wins; otherwise the ID last stored in the app state is used. For
        /// example, LoadPlanTask(0) with a stored MobileID of 17 loads task 17. Returns null when
        /// neither is positive.
        /// </summary>
        public PlanTask LoadPlanTask(int planTaskMobileId)
        {
            if (planTaskMobileId > 0)
            {
                Console.WriteLine(string.Format("LoadPlanTask: MobileID: {0}", planTaskMobileId));
                return _planTaskDataService.GetPlanTaskByMobileID(planTaskMobileId);
            }
            else if (_appStateHolder.PlanTaskMobileID > 0)
            {
                Console.WriteLine(string.Format("LoadPlanTask: _app.PlanTaskMobileID: {0}", _appStateHolder.PlanTaskMobileID));
                return _planTaskDataService.GetPlanTaskByMobileID(_appStateHolder.PlanTaskMobileID);
            }

            return null;
        }

        /// <summary>
        /// planTask must not be null, because its MobileID is read before saving.
        /// </summary>
        public PlanTask SavePlanTask(PlanTask planTask)
        {
            Console.WriteLine(string.Format("SavePlanTask: MobileID: {0}", planTask.MobileID));

            return _planTaskDataService.InsertUpdatePlanTask(planTask);
        }

        /// <summary>
        /// Each result row carries the UnitID, with RuleID and ElementID at 0, and is titled "Unit:
        /// " plus the unit's Display and PlainTitle. Links whose unit is not found locally are
        /// dropped. With no links the list is empty, never null.
        /// </summary>
        public List<PlanTaskRuleUnitElement> GetUnitsPlanTaskMobileID(int planTaskMobileId)
        {
            var planTaskRuleUnitElements = new List<PlanTaskRuleUnitElement>();

            var planTaskUnits = _planTaskDataService.GetUnitsPlanTaskMobileID(planTaskMobileId);
            if (planTaskUnits != null)
            {
                foreach (var planTaskUnit in planTaskUnits)
                {
                    if (planTaskUnit != null)
                    {
                        var unit = _unitDataService.GetUnitById(planTaskUnit.UnitID);
                        if (unit != null)
                        {
                            planTaskRuleUnitElements.Add(new PlanTaskRuleUnitElement() { UnitID = planTaskUnit.UnitID, RuleID = 0, ElementID = 0, Title = "Unit: " + unit.Display + " " + unit.PlainTitle });
                        }
                    }
                }
            }

            return planTaskRuleUnitElements;
        }

        public List<PlanTaskRuleUnitElement> GetOutcomesPlanTaskMobileID(int planTaskMobileId)
        {
            var planTaskRuleUnitElements = new List<PlanTaskRuleUnitElement>();

            var planTaskElements = _planTaskDataService.GetElementsPlanTaskMobileID(planTaskMobileId);
            if (planTaskElements != null)
            {
                foreach (var planTaskElement in planTaskElements)
                {
                    if (planTaskElement != null)
                    {
                        var element = _elementDataService.GetElementByElementID(planTaskElement.ElementID);
                        if (element != null)
                        {
                            // ElementID is taken from the looked-up element, and UnitID is null
                            // for outcome rows.
                            planTaskRuleUnitElements.Add(new PlanTaskRuleUnitElement() { UnitID = null, RuleID = 0, ElementID = element.ID, Title = "Outcome: " + element.Ref + " " + element.PlainTitle });
                        }
                    }
                }
            }

            return planTaskRuleUnitElements;
        }

        /// <summary>
        /// Unlike units and outcomes, a criterion whose rule is not stored locally is kept. It gets
        /// a title giving the rule ID and asking for a sync, so every linked criterion appears.
        /// </summary>
        public List<PlanTaskRuleUnitElement> GetCriteriaPlanTaskMobileID(int planTaskMobileId)
        {
            var planTaskRuleUnitElements = new List<PlanTaskRuleUnitElement>();

            var planTaskCriteria = _planTaskDataService.GetCriteriaPlanTaskMobileID(planTaskMobileId);
            if (planTaskCriteria != null)
            {
                foreach (var planTaskCriterion in planTaskCriteria)
                {
                    if (planTaskCriterion != null)
                    {
                        var rule = _ruleDataService.GetLearningAimRuleByRuleID(planTaskCriterion.RuleID);
                        if (rule != null)
                        {
                            planTaskRuleUnitElements.Add(new PlanTaskRuleUnitElement() { UnitID = null, RuleID = planTaskCriterion.RuleID, ElementID = 0, Title = rule.Ref + " " + rule.PlainText });
                        }
                        else
                        {
                            planTaskRuleUnitElements.Add(new PlanTaskRuleUnitElement() { UnitID = null, RuleID = planTaskCriterion.RuleID, ElementID = 0, Title = string.Format("Rule ID: {0}, Ref/Title not available - try syncing 'Standard'", planTaskCriterion.RuleID) });
                        }
                    }
                }
            }

            return planTaskRuleUnitElements;
        }
    }
}
