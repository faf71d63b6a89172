/*
 * Gathers the relative REST paths, per-environment Facebook app IDs, login web addresses and
 * upload tuning numbers. The paths carry no scheme or host, so each must be joined to a server
 * base address before a request is made; the absolute web addresses near the end are the
 * exception. The paths are grouped by resource: user and keychain sign-in first, then lookups,
 * assessments, standards, reviews, plans, journals, files and evidence. These are const fields, so
 * an assembly compiled against them keeps the old value until it is rebuilt.
 */
namespace Meldaro.Constants
{
    /// <summary>
    /// Class of constants relating to the actual network connection
    /// </summary>
    public static class ApiConstants
	{
		/// <summary>
		/// Ends in a slash, as do the user, keychain and keychain auth paths, so a further segment
		/// can be appended straight after it without adding a separator.
		/// </summary>
		public const string API_ENDPOINT_USER_AUTH = "User/Auth/";
        public const string API_ENDPOINT_USER = "User/";
        public const string API_ENDPOINT_ORGANISATION = "Organisation";
		public const string API_ENDPOINT_KEYCHAIN_AUTH = "keychain/auth/";
		public const string API_ENDPOINT_FACEBOOK_AUTH = "keychain/facebookauth";
		public const string API_ENDPOINT_KEYCHAIN = "keychain/";
		public const string API_ENDPOINT_USER_KEYCHAIN_AUTH = "user/keychainauth";
		public const string API_ENDPOINT_AZURE_AUTH = "keychain/azureAuth";
        public const string API_ENDPOINT_IS_MFA_ENABLED = "keychain/IsMFAEnabled";
        public const string API_ENDPOINT_VALIDATE_USER_PIN = "keychain/ValidateUserPin";
        public const string API_ENDPOINT_SEND_CODE_VIA_EMAIL = "keychain/EmailUserPin";

		/// <summary>
		/// Holds the same string as API_ENDPOINT_USER, so changing one without the other makes the
		/// two names point at different paths.
		/// </summary>
		public const string API_ENDPOINT_GET_USER_DETAILS = "User/";
		public const string API_ENDPOINT_POST_USER_SEARCH = "User/Search";
		public const string API_ENDPOINT_GET_ORGANISATION = "Organisation/Search";
		public const string API_ENDPOINT_GET_CLASSROOM = "Classroom";
		public const string API_ENDPOINT_GET_PLACEMENT = "Placement/Search";
		public const string API_ENDPOINT_GET_LEARNING_AIM = "LearningAim/Search";
		public const string API_ENDPOINT_GET_OUTCOME_DEFAULT = "Outcome/Default";
		public const string API_ENDPOINT_GET_OUTCOME = "Outcome";
		public const string API_ENDPOINT_GET_METHOD = "Method";
        public const string API_ENDPOINT_GET_LEARNER_STATUS = "LearnerStatuses";
        public const string API_ENDPOINT_UPDATE_LEARNER_STATUS = "LearnerStatus";
        public const string API_ENDPOINT_CLEAR_LEARNER_STATUS = "LearnerStatus/Clear";
        public const string API_ENDPOINT_GET_SETTING = "Setting";
		public const string API_ENDPOINT_GET_TERM = "Term";
		/// <summary>
		/// Assessments, reviews and plans share one pattern: the bare resource name for uploads, a
		/// Search suffix for queries and a further Feedback suffix for feedback queries.
		/// </summary>
		public const string API_ENDPOINT_POST_UPLOAD_ASSESSMENT = "assessment";
		public const string API_ENDPOINT_POST_ASSESSMENT = "assessment/search";
		public const string API_ENDPOINT_GET_ASSESSMENT_TEMPLATE = "assessmentTemplate";
		public const string API_ENDPOINT_POST_ASSESSMENT_FEEDBACK = "assessment/search/Feedback";

		public const string API_ENDPOINT_GET_STANDARD = "Standard";
		/// <summary>
		/// The braced segment is a template slot that must be replaced with a real user value
		/// before the path is requested, or the braces are sent literally.
		/// </summary>
		public const string API_ENDPOINT_GET_USER_STANDARD = "user/{user}/Standard";
		public const string API_ENDPOINT_GET_STANDARD_SEARCH = "Standard/search";
		public const string API_ENDPOINT_GET_STANDARDS = "Standard/getStandard";

		public const string API_ENDPOINT_POST_UPLOAD_REVIEW = "review";
		public const string API_ENDPOINT_POST_REVIEW = "review/search";
		public const string API_ENDPOINT_POST_REVIEW_FEEDBACK = "review/search/Feedback";
		public const string API_ENDPOINT_POST_REVIEW_TYPES = "review/types";

		public const string API_ENDPOINT_POST_UPLOAD_PLAN = "AssessmentPlan";
		public const string API_ENDPOINT_POST_PLAN = "AssessmentPlan/Search";
		public const string API_ENDPOINT_POST_PLAN_TASK = "AssessmentPlanTask/Search";
		public const string API_ENDPOINT_POST_PLAN_FEEDBACK = "AssessmentPlan/Search/Feedback";
		public const string API_ENDPOINT_POST_PLAN_TEMPLATE = "AssessmentPlanTemplate/Search";
		public const string API_ENDPOINT_GET_PLAN_TEMPLATE_TASK = "AssessmentPlanTemplateTask";
		
		public const string API_ENDPOINT_GET_CUSTOM_FORM = "customform";
		public const string API_ENDPOINT_GET_JOURNAL_ENTRY = "JournalEntry";

		/// <summary>
		/// Shares its path with the GET journal entry constant, as the training activity and file
		/// constants below also pair up, so the call that uses each name, not the path, tells them
		/// apart.
		/// </summary>
		public const string API_ENDPOINT_POST_JOURNAL_ENTRY = "JournalEntry";
		public const string API_ENDPOINT_DELETE_JOURNAL_ENTRY = "JournalEntry/delete";
		public const string API_ENDPOINT_UPDATE_JOURNAL_ENTRY = "JournalEntry/update";
		public const string API_ENDPOINT_GET_JOURNAL_PRIVACY = "JournalEntry/privacy";
		public const string API_ENDPOINT_GET_TRAINING_ACTIVITY = "TrainingActivity";

		public const string API_ENDPOINT_POST_TRAINING_ACTIVITY = "TrainingActivity";
		public const string API_ENDPOINT_GET_TRAINING_ACTIVITY_CATEGORY = "TrainingActivity/category";
		public const string API_ENDPOINT_GET_ACCOUNT = "Account";
		public const string API_ENDPOINT_GET_ACCOUNT_CONFIGURATION = "Account/Configuration";
		public const string API_ENDPOINT_GET_MUGSHOT = "Mugshot";
		public const string API_ENDPOINT_GET_MIMES = "File/Mimes";
		public const string API_ENDPOINT_POST_FILES = "file";
		public const string API_ENDPOINT_GET_THUMBNAIL = "file/thumbnail";
		public const string API_ENDPOINT_GET_FILE = "file";
		public const string API_ENDPOINT_GET_WRITTEN_QUESTION_FORM = "/writtenQuestionForm";
		public const string API_ENDPOINT_POST_SUPPORT = "support";
		public const string API_ENDPOINT_POST_DISASTER = "DisasterRecovery";

		public const string API_ENDPOINT_POST_EVIDENCE = "Evidence";
		/// <summary>
		/// Both evidence paths carry a braced ID slot that must be filled in before sending: a user
		/// ID in this one and an assessment ID in the next.
		/// </summary>
		public const string API_ENDPOINT_POST_USER_EVIDENCE = "User/{UserID}/Evidence";
		public const string API_ENDPOINT_POST_ASSESSMENT_EVIDENCE = "Assessment/{AssessmentID}/Evidence";
		public const string API_ENDPOINT_GET_TASK = "Task";

		/// <summary>
		/// There is one Facebook app ID per server environment, and the entry used must match the
		/// selected server.
		/// </summary>
		public const string FACEBOOK_APP_ID_LIVE = "YOUR_FACEBOOK_APP_ID_LIVE";
        public const string FACEBOOK_APP_ID_BETA = "YOUR_FACEBOOK_APP_ID_BETA";
        public const string FACEBOOK_APP_ID_DEMO = "YOUR_FACEBOOK_APP_ID_BETA";
		public const string FACEBOOK_APP_ID_UAT1 = "YOUR_FACEBOOK_APP_ID_UAT1";
		public const string FACEBOOK_APP_ID_UAT2 = "YOUR_FACEBOOK_APP_ID_UAT2";
		public const string FACEBOOK_APP_ID_QA = "YOUR_FACEBOOK_APP_ID_QA";
		public const string FACEBOOK_APP_ID_OFFICE = "YOUR_FACEBOOK_APP_ID_OFFICE";
		public const string FACEBOOK_APP_ID_DEV = "YOUR_FACEBOOK_APP_ID_DEV";
		public const string FACEBOOK_APP_ID_DEV_ON_DEVICE = "YOUR_FACEBOOK_APP_ID_DEV";
		/// <summary>
		/// Unlike the relative paths above, these are absolute web addresses; the forgot-password
		/// one adds a Product parameter in its query string.
		/// </summary>
		public const string FORGOT_PASSWORD_DEFAULT = "https://login.portal.example/Reset?Product=Nomad";
		public const string LOGIN_MELDARO_WEBSITE = "https://login.portal.example";
		public const string LOGIN_MELDARO_OFFICE_WEBSITE = "https://login-officenomad.portal.example";
		public const string FACEBOOK_AUTH_URL = "https://m.facebook.com/dialog/oauth/";

		/// <summary>
		/// Both timeouts are 120 seconds, which is two minutes per upload request.
		/// </summary>
		public const int EVIDENCE_UPLOAD_TIMEOUT_IN_SECONDS = 120;
		public const int SUPPORT_UPLOAD_TIMEOUT_IN_SECONDS = 120;

		/// <summary>
		/// Each buffer is 8192 bytes (8 KiB), so streaming a file at the 30 MB DefaultMaxUpload
		/// limit (31,457,280 bytes) takes 3,840 full buffers.
		/// </summary>
		public const int EVIDENCE_UPLOAD_BUFFER_SIZE = 8192;
		public const int SUPPORT_UPLOAD_BUFFER_SIZE = 8192;
		public const int DISASTER_UPLOAD_BUFFER_SIZE = 8192;
	}
}
