/*
 * Synchronises learning aims and their rule and unit links into the local database and reads them
 * back with related data. InsertUpdateLearningAim upserts each aim, then upserts its Rules and
 * Units under the aim's ID. Each child upsert stamps LearningAimID and uses the same test: match
 * on MobileID when positive, otherwise on a natural key, copying the stored MobileID onto the
 * incoming object. On the read side, the user and learning-aim-ID queries fill Units through
 * GetLearningAimUnitsByLAID, which resolves each unit via the unit service. The learning-aim-ID
 * queries also attach the Standard, and GetLearningAimWithStandardByUserID pairs aims with
 * standards and drops any aim whose standard lookup returns null.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Rule = Meldaro.Models.Database.Rule;
using RuleCategory = Meldaro.Models.Database.RuleCategory;

namespace Meldaro.Services.Database
{
    public class LearningAimDataService : ILearningAimDataService
    {

        readonly IDatabaseConnectionService _connection;

        TableQuery<LearningAim> LearningAim => _connection.DbMain.LearningAim;

        TableQuery<LearningAimRule> LearningAimRule => _connection.DbMain.LearningAimRule;

        TableQuery<LearningAimUnit> LearningAimUnit => _connection.DbMain.LearningAimUnit;


        /// <summary>
        /// These injected services are used only when reading, to resolve units, standards and
        /// rules.
        /// </summary>
        readonly IUnitDataService _unitDataService;
        readonly IStandardDataService _standardDataService;
        readonly IRuleDataService _ruleDataService;

        public LearningAimDataService(IDatabaseConnectionService databaseConnectionService, IUnitDataService unitDataService, IStandardDataService standardDataService, IRuleDataService ruleDataService)
        {
            _connection = databaseConnectionService;
            _unitDataService = unitDataService;
            _standardDataService = standardDataService;
            _ruleDataService = ruleDataService;
        }

        /// <summary>
        /// A null list is ignored. Each aim is written before its children, and children are
        /// processed whether the aim was inserted or updated.
        /// </summary>
        public void InsertUpdateLearningAim(IList<LearningAim> learningAims)
        {
            if (learningAims != null)
            {
                foreach (var learningAim in learningAims)
                {
                    if (CheckLearningAimExists(learningAim))
                    {
                        UpdateLearningAim(learningAim);
                    }
                    else
                    {
                        InsertLearningAim(learningAim);
                    }


                    var learningAimRules = learningAim.Rules;
                    if (learningAimRules != null)
                    {
                        // Children are keyed by the aim's ID, not its MobileID. If that ID is not
                        // positive, the child existence checks return false and every child is
                        // inserted.
                        InsertUpdateLearningAimRules(learningAim.ID, learningAimRules);
                    }

                    var learningAimUnits = learningAim.Units;
                    if (learningAimUnits != null)
                    {
                        InsertUpdateLearningAimUnits(learningAim.ID, learningAimUnits);
                    }
                }
            }
        }

        /// <summary>
        /// Null input or a non-positive ID returns false, so the aim is inserted. A match on a
        /// positive MobileID returns true without changing the object. Otherwise a match on ID
        /// copies the stored MobileID onto it, e.g. ID 9 with MobileID 0 against a stored row with
        /// MobileID 14 becomes MobileID 14.
        /// </summary>
        bool CheckLearningAimExists(LearningAim learningAim)
        {
            if (learningAim != null && learningAim.ID > 0)
            {
                // MobileID is greater than 0, so check if the the LearningAim exists in the local mobile database
                if (learningAim.MobileID > 0)
                {
                    var checkLearningAim = LearningAim.FirstOrDefault(l => l.MobileID == learningAim.MobileID);
                    return checkLearningAim != null;
                }

                // MobileID is not greater than 0, so check if the the LearningAim exists in the local mobile database with the ID property instead
                var checkLearningAim2 = LearningAim.FirstOrDefault(l => l.ID == learningAim.ID);

                if (checkLearningAim2 != null)
                {
                    // Gets MobileID from local mobile database, as MobileID is not greater than 0 initially in this scenario
                    learningAim.MobileID = checkLearningAim2.MobileID;
                    return true;
                }
            }

            return false;
        }
        
        void InsertLearningAim(LearningAim learningAim)
        {
            _connection.DbMain.Insert(learningAim);
        }

        void UpdateLearningAim(LearningAim learningAim)
        {
            _connection.DbMain.Update(learningAim);
        }

        /// <summary>
        /// Results are sorted by ID, and each aim gets its Units loaded. Standard is not attached
        /// here.
        /// </summary>
        public List<LearningAim> GetLearningAimByUserID(int userID)
        {
            var learningAims = _connection.DbMain.LearningAim.Where(la => la.UserID == userID).OrderBy(o=>o.ID).ToList();

            foreach (var learningAim in learningAims)
            {
                learningAim.Units = GetLearningAimUnitsByLAID(learningAim.ID);
            }

            return learningAims;
        }

        #region LearningAimRule
        /// <summary>
        /// Overwrites each rule's LearningAimID with the given value before the existence check,
        /// which depends on it.
        /// </summary>
        public void InsertUpdateLearningAimRules(int learningAimID, IList<LearningAimRule> learningAimRules)
        {
            if (learningAimRules != null)
            {
                foreach (var learningAimRule in learningAimRules)
                {
                    learningAimRule.LearningAimID = learningAimID;

                    if (CheckLearningAimRuleExists(learningAimRule))
                    {
                        UpdateLearningAimRule(learningAimRule);
                    }
                    else
                    {
                        InsertLearningAimRule(learningAimRule);
                    }
                }
            }
        }

        /// <summary>
        /// When MobileID is not positive, the natural key is LearningAimID plus RuleID. For
        /// example, a rule with MobileID 0, LearningAimID 5 and RuleID 12 against a stored row (5,
        /// 12) with MobileID 30 takes MobileID 30 and is updated.
        /// </summary>
        bool CheckLearningAimRuleExists(LearningAimRule learningAimRule)
        {
            if (learningAimRule != null && learningAimRule.LearningAimID > 0)
            {
                // MobileID is greater than 0, so check if the the LearningAimRule exists in the local mobile database
                if (learningAimRule.MobileID > 0)
                {
                    var checkLearningAimRule = LearningAimRule.FirstOrDefault(r => r.MobileID == learningAimRule.MobileID);
                    return checkLearningAimRule != null;
                }

                // MobileID is not greater than 0, so check if the the LearningAimRule exists in the local mobile database with the ID property instead
                var checkLearningAimRule2 = LearningAimRule.FirstOrDefault(r => r.LearningAimID == learningAimRule.LearningAimID && r.RuleID == learningAimRule.RuleID);

                if (checkLearningAimRule2 != null)
                {
                    // Gets MobileID from local mobile database, as MobileID is not greater than 0 initially in this scenario
                    learningAimRule.MobileID = checkLearningAimRule2.MobileID;
                    return true;
                }
            }

            return false;
        }

        void InsertLearningAimRule(LearningAimRule learningAimRule)
        {
            _connection.DbMain.Insert(learningAimRule);
        }

        void UpdateLearningAimRule(LearningAimRule learningAimRule)
        {
            _connection.DbMain.Update(learningAimRule);
        }
        #endregion

        #region LearningAimUnit
        /// <summary>
        /// Same pattern as the rule upsert: LearningAimID is stamped first because the existence
        /// check reads it.
        /// </summary>
        public void InsertUpdateLearningAimUnits(int learningAimID, IList<LearningAimUnit> learningAimUnits)
        {
            if (learningAimUnits != null)
            {
                foreach (var learningAimUnit in learningAimUnits)
                {
                    learningAimUnit.LearningAimID = learningAimID;

                    if (CheckLearningAimUnitExists(learningAimUnit))
                    {
                        UpdateLearningAimUnit(learningAimUnit);
                    }
                    else
                    {
                        InsertLearningAimUnit(learningAimUnit);
                    }
                }
            }
        }

        /// <summary>
        /// The natural-key fallback is LearningAimID plus UnitID, and a match copies the stored
        /// MobileID onto the incoming unit.
        /// </summary>
        bool CheckLearningAimUnitExists(LearningAimUnit learningAimUnit)
        {
            if (learningAimUnit != null && learningAimUnit.LearningAimID > 0)
            {
                // MobileID is greater than 0, so check if the the LearningAimUnit exists in the local mobile database
                if (learningAimUnit.MobileID > 0)
                {
                    var checkLearningAimUnit = LearningAimUnit.FirstOrDefault(u => u.MobileID == learningAimUnit.MobileID);
                    return checkLearningAimUnit != null;
                }

                // MobileID is not greater than 0, so check if the the LearningAimUnit exists in the local mobile database with the ID property instead
                var checkLearningAimUnit2 = LearningAimUnit.FirstOrDefault(u => u.LearningAimID == learningAimUnit.LearningAimID && u.UnitID == learningAimUnit.UnitID);

                if (checkLearningAimUnit2 != null)
                {
                    // Gets MobileID from local mobile database, as MobileID is not greater than 0 initially in this scenario
                    learningAimUnit.MobileID = checkLearningAimUnit2.MobileID;
                    return true;
                }
            }

            return false;
        }

        void InsertLearningAimUnit(LearningAimUnit learningAimUnit)
        {
            _connection.DbMain.Insert(learningAimUnit);
        }

        void UpdateLearningAimUnit(LearningAimUnit learningAimUnit)
        {
            _connection.DbMain.Update(learningAimUnit);
        }

        /// <summary>
        /// Rows are sorted by UnitID. For each row passing the null check on UnitID, the unit
        /// service is called once to fill Unit.
        /// </summary>
        List<LearningAimUnit> GetLearningAimUnitsByLAID(int learningAimID)
        {
            var learningAimsUnits = _connection.DbMain.LearningAimUnit.Where(u => u.LearningAimID == learningAimID).OrderBy(u => u.UnitID).ToList();

            foreach (var learningAimsUnit in learningAimsUnits)
            {
                if (learningAimsUnit != null && learningAimsUnit.UnitID != null)
                {
                    learningAimsUnit.Unit = _unitDataService.GetUnitById(learningAimsUnit.UnitID);
                }
            }

            return learningAimsUnits;
        }

        /// <summary>
        /// Sorted by RuleID, with one rule-service call per row to fill Rule.
        /// </summary>
        public List<LearningAimRule> GetLearningAimRulesByLAID(int learningAimID)
        {
            var learningAimsRules = _connection.DbMain.LearningAimRule.Where(u => u.LearningAimID == learningAimID).OrderBy(u => u.RuleID).ToList();

            foreach (var learningAimRule in learningAimsRules)
            {
                learningAimRule.Rule = _ruleDataService.GetLearningAimRuleByRuleID(learningAimRule.RuleID);
            }

            return learningAimsRules;
        }

        /// <summary>
        /// Elements belonging to a unit's MobileID are sorted by ID. Each gets its Rules and
        /// RuleCategory lists, both keyed by the unit and element MobileIDs.
        /// </summary>
        List<Element> GetLearningAimElementsByUnitMobileID(int mobileUnitID)
        {
            var learningAimsElements = _connection.DbMain.Element.Where(e => e.UnitMobileID == mobileUnitID).OrderBy(e => e.ID).ToList();

            foreach (var learningAimsElement in learningAimsElements)
            {
                learningAimsElement.Rules = GetLearningAimRulesByUnitElementID(learningAimsElement.UnitMobileID, learningAimsElement.MobileID);
                learningAimsElement.RuleCategory = GetLearningAimRuleCategoryByUnitElementID(learningAimsElement.UnitMobileID, learningAimsElement.MobileID);
            }

            return learningAimsElements;
        }

        List<Rule> GetLearningAimRulesByUnitElementID(int unitMobileID, int elementMobileID)
        {
            return _connection.DbMain.Rule.Where(r => r.UnitMobileID == unitMobileID && r.ElementMobileID == elementMobileID).OrderBy(o => o.ID).ToList();
        }

        List<RuleCategory> GetLearningAimRuleCategoryByUnitElementID(int unitMobileID, int elementMobileID)
        {
            return _connection.DbMain.RuleCategory.Where(r => r.UnitMobileID == unitMobileID && r.ElementMobileID == elementMobileID).OrderBy(o => o.ID).ToList();
        }

        /// <summary>
        /// A non-positive userID returns null rather than an empty list. Otherwise aims keep the ID
        /// order from GetLearningAimByUserID, and any aim whose standard lookup returns null is
        /// left out.
        /// </summary>
        public List<LearningAimStandard> GetLearningAimWithStandardByUserID(int userID)
        {
            if (userID > 0)
            {
                var learningAimStandard = new List<LearningAimStandard>();
                var learningAim = GetLearningAimByUserID(userID);
                if (learningAim != null)
                {
                    foreach (var item in learningAim)
                    {
                        var standard = _standardDataService.GetStandardById(item.StandardID);
                        if (standard != null)
                        {
                            learningAimStandard.Add(new LearningAimStandard { LearningAim = item, Standard = standard });
                        }
                    }
                }

                return learningAimStandard;
            }

            return null;
        }

        /// <summary>
        /// Every aim matching the ID gets both its Standard and its Units attached.
        /// </summary>
        public List<LearningAim> GetLearningAimsByLAID(int learningAimID)
        {
            var learningAims = _connection.DbMain.LearningAim.Where(l => l.ID == learningAimID).OrderBy(l => l.ID).ToList();

            foreach (var learningAim in learningAims)
            {
                learningAim.Standard = _standardDataService.GetStandardById(learningAim.StandardID);
                learningAim.Units = GetLearningAimUnitsByLAID(learningAim.ID);
            }

            return learningAims;
        }

        /// <summary>
        /// Returns null when no learning aim has that ID.
        /// </summary>
        public LearningAim GetLearningAimByLAID(int learningAimID)
        {
            var learningAim = _connection.DbMain.LearningAim.FirstOrDefault(l => l.ID == learningAimID);
            if (learningAim == null)
            {
                return null;
            }
            // Standard is filled and Units are loaded with their resolved Unit objects before the
            // aim is returned.
            learningAim.Standard = _standardDataService.GetStandardById(learningAim.StandardID);
            learningAim.Units = GetLearningAimUnitsByLAID(learningAim.ID);

            return learningAim;
        }

        /// <summary>
        /// Matches on RuleID alone, whatever the LearningAimID. With no ordering applied, the
        /// result is unspecified when several aims link the same rule.
        /// </summary>
        public LearningAimRule GetLearningAimRuleByRuleID(int RuleID)
        {
            return _connection.DbMain.LearningAimRule.FirstOrDefault(u => u.RuleID == RuleID);
        }

        #endregion
    }
}
