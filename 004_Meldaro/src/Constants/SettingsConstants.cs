/*
 * Names of configurable settings as string keys. The value, not the constant name, is the text
 * that is matched, so each value must be kept character for character.
 */
namespace Meldaro.Constants
{
    public class SettingsConstants
    {
        public const string SETTINGS_MAX_UPLOAD_MB = "MaxUploadMB";
        public const string SETTINGS_SUPPORT_METHOD = "SupportMethod";
        public const string SETTINGS_LEARNER_CAN_START = "LearnerCanStart";
        /// <summary>
        /// The constant and its value differ here: the value says Learners, plural.
        /// </summary>
        public const string SETTINGS_LEARNER_CAN_CREATE_ASSESSMENTS = "LearnersCanCreateAssessments";
        public const string SETTINGS_EMPLOYER_METHOD = "EmployerMethod";
        public const string SETTINGS_EMPLOYER_CAN_START_ASSESSMENTS = "EmployersCanStartAssessments";
        public const string SETTINGS_DEFAULT_EMPLOYER_ID = "DefaultEmployerID";
        public const string SETTINGS_LEARNER_ASSESSMENT_DEADLINE = "LearnerAssessmentDeadline";
        public const string SETTINGS_LEARNER_ASSESSMENT_TIME = "LearnerAssessmentTime";
        public const string SETTINGS_ASSESSMENT_EVIDENCE_PER_CRITERIA = "AssessmentEvidencePerCriteria";
        public const string SETTINGS_ASSESSMENT_CRITERIA_REQUIRED = "AssessmentCriteriaRequired";
        public const string SETTINGS_ASSESSMENT_TITLE_BLANK_ON_CREATE = "AssessmentTitleBlankOnCreate";
        public const string SETTINGS_USE_ASSESSMENT_TEMPLATES = "UseAssessmentTemplates";
        public const string SETTINGS_USE_HTML_EDITOR = "UseHtmlEditor";
        public const string SETTINGS_USE_ASSESSMENT_PLAN_TEMPLATES = "UseAssessmentPlanTemplates";
        public const string SETTINGS_USE_ASSESSMENT_PLANS = "UseAssessmentPlans";
        public const string SETTINGS_USE_ASSESSMENT_PLAN_TASKS = "UseAssessmentPlanTasks";
        /// <summary>
        /// The value drops the Use prefix that the constant name carries.
        /// </summary>
        public const string SETTINGS_USE_ASSESSMENT_PLAN_TASKS_MERGED = "AssessmentPlanTasksMerged";
        /// <summary>
        /// The value begins with Enable, not Enabled as in the constant name.
        /// </summary>
        public const string SETTINGS_ENABLED_OUTCOMES_FOR_ASSESSMENT_PLANS = "EnableOutcomesForAssessmentPlans";
        /// <summary>
        /// The value has the singular Plan, while the constant name has PLANS.
        /// </summary>
        public const string SETTINGS_LEARNER_ASSESSMENT_PLANS_REJECT_VISIBLE = "LearnerAssessmentPlanRejectVisible";
        public const string SETTINGS_USE_ASSESSMENT_PLAN_TASK_ATTACHMENTS = "UseAssessmentPlanTaskAttachments";
        /// <summary>
        /// The review keys share a SETTINGS_REVIEW_ prefix in code, but their values have no common
        /// prefix, e.g. EnableLearnerReviews, EmployerSignsReviews and UseReviews.
        /// </summary>
        public const string SETTINGS_REVIEW_ENABLE_LEARNER_REVIEWS = "EnableLearnerReviews";
        public const string SETTINGS_REVIEW_DISPLAY_AGREED_ACTION = "ReviewDisplayAgreedAction";
        public const string SETTINGS_REVIEW_DISPLAY_ATTACHMENTS = "ReviewDisplayAttachments";
        public const string SETTINGS_REVIEW_DISPLAY_FEEDBACK = "ReviewDisplayFeedback";
        public const string SETTINGS_REVIEW_DISPLAY_REVIEW_ALL_UNITS = "ReviewDisplayReviewAllUnits";
        public const string SETTINGS_REVIEW_DISPLAY_REVIEW_SINGLE_UNIT = "ReviewDisplayReviewSingleUnit";
        public const string SETTINGS_REVIEW_EMPLOYER_SIGN_REVIEWS = "EmployerSignsReviews";
        public const string SETTINGS_REVIEW_DEFAULT_REVIEW_FREQUENCY = "DefaultReviewFequency";
        public const string SETTINGS_REVIEW_USES_REVIEW = "UseReviews";
        public const string SETTINGS_RECORD_TIME_SPENT_OFF_THE_JOB = "RecordTimeSpentOffTheJob";
        public const string SETTINGS_DEFAULT_TASK_COMPLETION_DAYS = "DefaultTaskCompletionDays";
        public const string SETTINGS_USE_LEARNER_STATUS= "UseLearnerStatus";
    }
}
