/*
 * Declares the learning aim store contract: saving aims with their rules and units, and reads by
 * user ID or learning aim ID, including a LearningAimStandard view per user.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;
    using Meldaro.Models.Models;

    public interface ILearningAimDataService
    {
        void InsertUpdateLearningAim(IList<LearningAim> learningAims);

        List<LearningAim> GetLearningAimByUserID(int userID);

        /// <summary>
        /// Rules here, and units in the next call, are saved under a learning aim ID passed apart
        /// from the list.
        /// </summary>
        void InsertUpdateLearningAimRules(int learningAimID, IList<LearningAimRule> learningAimRules);

        void InsertUpdateLearningAimUnits(int learningAimID, IList<LearningAimUnit> learningAimUnits);

        List<LearningAimStandard> GetLearningAimWithStandardByUserID(int userID);
        List<LearningAim> GetLearningAimsByLAID(int learningAimID);
        LearningAim GetLearningAimByLAID(int learningAimID);
        List<LearningAimRule> GetLearningAimRulesByLAID(int learningAimID);

        LearningAimRule GetLearningAimRuleByRuleID(int RuleID);
    }
}
