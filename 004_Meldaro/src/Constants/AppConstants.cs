/*
 * Holds app-wide format strings, limits, secure-storage key names, upload scheduler timing, post
 * status messages, local directory names and an email pattern. The secure-storage values are the
 * names under which settings and credentials are saved and read back, so renaming one leaves
 * values already stored under the old name unreachable.
 */
namespace Meldaro.Constants
{
    public static class AppConstants
    {
        /// <summary>
        /// In .NET custom formats the T and Z are copied literally, so the value is not converted
        /// and Z marks UTC only if the caller passes a UTC time.
        /// </summary>
        public const string DATE_TIME_STRING_FORMAT = "yyyy-MM-ddTHH:mm:ssZ";
        public const string DATE_STRING_FORMAT = "dd MMMM yyyy";
        /// <summary>
        /// hh is the 12-hour clock and tt the AM/PM designator, so fourteen hours and five minutes
        /// renders as 02:05 followed by the PM designator.
        /// </summary>
        public const string ACTIVITY_TIMETAKEN_FORMAT = "hh:mm tt";
        public const string DEVELOPER_MODE_STRING = "#DEVELOPER";
        public const int MAX_PAGE_SIZE = 100;
        public const int DEFAULT_RANGE_START = 30;
        public const int DEFAULT_RANGE_END = 30;
        public const int LICENCE_COMMITTED_GRACE_PERIOD_IN_MONTHS = 6;

        public const string GB_CULTURE_REF = "en-GB";

        public const int MINIMUM_PASSWORD_LENGTH = 5;

        #region SecureStorage
        public const string SECURE_IN_DEVELOPER_MODE = "InDeveloperMode";
        public const string SECURE_REMEMBER_ME = "RememberMe";
        public const string SECURE_USERNAME = "UsernameName";
        public const string SECURE_PASSWORD = "Password";
        public const string SECURE_SERVER_SELECTED = "ServerSelected";
        public const string SECURE_DATABASE_PIN = "DatabasePin";
        public const string SECURE_SHOW_TUTORIAL = "ShowTutorial";
        public const string SECURE_SHOW_PRIVACY_MESSAGE = "ShowPrivacyMessage";
        public const string SECURE_ARCHIVE_LEARNER = "ArchiveLearner";
        public const int MFA_ADD_DAYS = 30;
        public const string SECURE_MFA_ENABLED = "MFAEnabled";
        public const string SECURE_MFA_SETUP = "MFASetup";
        public const string SECURE_MFA_GUID = "MFAGUID";
        public const string SECURE_MFA_CODE = "MFACode";
        public const string SECURE_MFA_DATE = "MFADate";
        public const string SECURE_MFA_REGISTRATION_AVAILABLE = "MFARegistrationKeyAvailable";
        #endregion

        #region UploadScheduler
        public const double UPLOAD_SCHEDULER_INTERVAL = 1000;
        /// <summary>
        /// The sleep interval is twice the regular interval, 2000 against 1000.
        /// </summary>
        public const double UPLOAD_SCHEDULER_SLEEP_INTERVAL = 2000;
        #endregion

        #region Standards
        public const string POST_STATUS_DRAFT = "Draft version";
        public const string POST_STATUS_OFFLINE = "You are currently offline";
        public const string POST_STATUS_UPLOAD_READY = "Your post is ready to be published";
        public const string POST_STATUS_UPLOADING = "Your post is being published";
        public const string POST_STATUS_EVIDENCE_UPLOADING = "Your evidence is being published";
        public const string POST_STATUS_FAILED = "Your post failed to upload";
        public const int MINIMUM_POST_SIZE = 1;
        public const int MAXIMUM_POST_SIZE = 3000;
        #endregion
        public const int MINIMUM_ID = 0;
        public const int MINIMUM_JOURNAL_BEFORE_LOAD = 3;
        public const string PROFILE_IMAGE_DIRECTORY = "ProfileImages";
        public const string ZIP_DIRECTORY = "ZipFiles";
        public const string UNZIP_DIRECTORY = "UnZipFiles";
        public const string DISASTER_LOG_FILE = "DisasterLogFile.json";

        /// <summary>
        /// Accepts either a quoted local part or an unquoted one with no two dots in a row, then @
        /// and either a bracketed IPv4 literal or dotted domain labels ending in a label of 2 to 24
        /// characters. The first and last unquoted local characters and the domain labels allow
        /// only lowercase a to z and digits, so uppercase there matches only under a
        /// case-insensitive option.
        /// </summary>
        public const string EMAIL_REGEX =@"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

        public const int THUMBNAIL_INACTIVE_DAYS = 30;

        public const string UPLOAD_DIRECTORY = "Evidence";
        public const string THUMBNAIL_DIRECTORY = "Thumbnails";

        #region MFA Keys
        public const string DebugKeyMFA = "YOUR_DEBUG_MFA_KEY";
        public const string ClearKeyMFA = "YOUR_CLEAR_MFA_KEY";
        #endregion
    }
}
