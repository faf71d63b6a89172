/*
 * Holds the app's session and UI state in one object and provides the steps that reset it. The
 * constructor forwards the database service's config events, then calls ClearOnReinstall, which
 * sets the kept values to a fresh install's and ends with LogOut. LogOut and LogOutKeychain both
 * go through ClearAppStateHolder, which resets the account's selections and replaces the session
 * and plan holders with new ones. SetAppStateUser fills in the account after sign-in and needs
 * those holders to exist. The selected server and developer mode decide which servers are offered,
 * which server is returned and which main database is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meldaro.Configuration.Enums;
using Meldaro.Configuration.Models.Interfaces;
using Meldaro.Configuration.Utils;
using Meldaro.Constants;
using Meldaro.Enums;
using Meldaro.Models.Configuration;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;

namespace Meldaro.Models.Models
{
    /// <summary>
    /// The app's shared state. Values kept across starts (server, developer mode, remember me,
    /// credentials, pin, MFA) are copied in and out by the device's secure storage service; this
    /// class only holds them.
    /// </summary>
    public class AppStateHolder : IAppStateHolder
    {
        /// <summary>
        /// Opens the databases and raises the config events that this class passes on.
        /// </summary>
        private readonly IDatabaseConnectionService _databaseConnectionService;

        #region Events

        /// <summary>
        /// Raised with this holder as sender, carrying the EventArgs the database service raised.
        /// </summary>
        public event EventHandler ConfigDatabasesCreatedReceived;
        public event EventHandler ConfigDatabasesExistsReceived;

        #endregion

        public AppStateHolder(IDatabaseConnectionService databaseConnectionService)
        {
            _databaseConnectionService = databaseConnectionService;
            // The config database takes these handlers when it is opened, so they are attached
            // before CreateDatabases can run.
            _databaseConnectionService.NewConfigDatabaseCreatedReceived += (sender, e) => ConfigDatabasesCreatedReceived?.Invoke(this, e);
            _databaseConnectionService.ExistsConfigDatabaseCreatedReceived += (sender, e) => ConfigDatabasesExistsReceived?.Invoke(this, e);

            // A new holder starts from fresh-install values. The LogOut at the end of this call
            // also creates UserSessionStateHolder, which SetAppStateUser writes to without a null
            // check.
            ClearOnReinstall();
        }

        #region AppState

        public bool ClearAppDataOnStart { get; set; }
        public Xamarin.Forms.Application Application { get; set; }
        public Xamarin.Forms.Page Page { get; set; }
        public bool AutoSaveToGallery { get; set; }
        public bool ShowArchiveLearners { get; set; }
        public bool HasNetworkConnection { get; set; }
        /// <summary>
        /// Read when it is used, not when it is set: by SetMainUserDatabase, GetSelectedServer,
        /// UtilService's profile image names and SupportApiService's upload URL.
        /// </summary>
        public ServerType SelectedServer { get; set; }
        /// <summary>
        /// Sent by SupportApiService in the X-SessionID header.
        /// </summary>
        public string SessionID { get; set; }
        /// <summary>
        /// Guid.Empty after LogOut; LogOutKeychain leaves it as it is.
        /// </summary>
        public Guid KeychainToken { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public Guid KeychainID { get; set; }
        /// <summary>
        /// Nonzero once a keychain account is chosen; UtilService.IsKeychainUser tests for a value
        /// above 0.
        /// </summary>
        public int KeychainUserID { get; set; }
        public int UserID { get; set; }
        public User LoggedInUser { get; set; }
        public User SelectedUser { get; set; }
        /// <summary>
        /// Decides whether GetSelectedLearnerID reads SelectedLearnerFromPicker or SelectedLearner.
        /// </summary>
        public bool FromAssessorDashboard { get; set; }
        public bool FromEvidencePicker { get; set; }
        public User SelectedLearner { get; set; }
        public User SelectedLearnerFromPicker { get; set; }
        public Evidence SelectedEvidence { get; set; }
        public int ReviewCircleValue { get; set; }
        public int OrganisationID { get; set; }
        /// <summary>
        /// IsAssessorLoggedIn and IsLearnerLoggedIn read this; ClearAppStateHolder resets it to the
        /// enum's default.
        /// </summary>
        public RoleType Role { get; set; }
        public bool ShowPrivacyMessage { get; set; }
        /// <summary>
        /// Filters Servers; SwitchDeveloperMode flips it.
        /// </summary>
        public bool InDeveloperMode { get; set; }
        /// <summary>
        /// LogOut keeps Username and Password only while this is true.
        /// </summary>
        public bool RememberMe { get; set; }
        public bool Busy { get; set; }
        public bool SyncToday { get; set; }
        public bool SyncLastWeek { get; set; }
        public bool SyncLastMonth { get; set; }
        public bool SyncNever { get; set; }
        public bool ShowTutorial { get; set; }
        public bool SpeechEnabled { get; set; }
        public bool ShowAll { get; set; }
        public int FilterByClassID { get; set; }
        public bool MFAEnabled { get; set; }
        public bool MFARegistrationKeyAvailable { get; set; }
        public bool MFASetup { get; set; }
        public string MFAGuid { get; set; }
        /// <summary>
        /// Cleared by LogOut but not by LogOutKeychain.
        /// </summary>
        public string MFACode { get; set; }
        /// <summary>
        /// The code is not asked for again until this date.
        /// </summary>
        public DateTime MFADate { get; set; }
        /// <summary>
        /// True when MFA is on and the "don't ask until" date has passed. MFADate may be local or
        /// UTC, so it is compared in UTC.
        /// </summary>
        public bool AskForMFA => MFAEnabled && MFADate.ToUniversalTime() <= DateTime.UtcNow;
        public string DatabasePin { get; set; }
        /// <summary>
        /// After ClearAppStateHolder this is an empty list, not null.
        /// </summary>
        public List<Object> SelectedUsers { get; set; }
        public UserSessionStateHolder UserSessionStateHolder { get; set; }
        public JalraTo.EvidenceViewActive EvidenceViewActive { get; set; }
        public bool PoppingViews { get; set; }
        public AssessmentDraft AssessmentDraft { get; set; }
        public ReviewDraft ReviewDraft { get; set; }
        public PlanDraft PlanDraft { get; set; }
        public int AssessmentTemplateID { get; set; }
        public int ReviewTemplateID { get; set; }
        public int PlanTemplateID { get; set; }
        public int AssessmentMobileID { get; set; }
        public int ReviewMobileID { get; set; }
        public int PlanMobileID { get; set; }
        public bool UseAssessmentTemplate { get; set; }
        public bool UsePlanTemplate { get; set; }
        public Method PrimaryMethod { get; set; }
        public int AssessmentRange { get; set; }
        public int PlanTaskRange { get; set; }
        public int ReviewFromRange { get; set; }
        public int ReviewToRange { get; set; }
        public int PlanFromRange { get; set; }
        public int PlanToRange { get; set; }
        public int ReviewVisitDefaultPeriod { get; set; }
        public Boolean PassedBackDisabled { get; set; }
        public Boolean AssessmentCanPassAround { get; set; }
        public Boolean ReviewCanPassAround { get; set; }
        public Boolean PlanCanPassAround { get; set; }
        public Boolean PassedBackToAssessor { get; set; }
        public Boolean PassedToLearner { get; set; }
        public Boolean PassedToEmployer { get; set; }
        public Boolean ShowingAssessorCDF { get; set; }
        public Boolean ShowingLearnerCDF { get; set; }
        public Boolean ShowingEmployerCDF { get; set; }
        public PublishOption SelectedPublishOption { get; set; }
        public LearningAimStandard ProgressLearningAimStandard { get; set; }
        public LearningAimStandard AssessmentLearningAimStandard { get; set; }
        public bool CDFPoppingViews { get; set; }
        public bool LoggedOnOffline { get; set; }
        public int CDF_FormSelectedID { get; set; }
        public int CDF_FormSelectedMobileID { get; set; }
        public int CDF_SectionSelectedControlMobileID { get; set; }
        public int CDF_ControlSelectedMobileID { get; set; }
        public int CDF_DataTableSelectedControlMobileID { get; set; }
        public int CDF_EditorSelectedControlMobileID { get; set; }
        public Object CDF_DataTableRowObjectSelected { get; set; }
        public int CDF_RowSelected { get; set; }
        public Object CDF_AttachmentSelectedControl { get; set; }
        public bool PlanTaskUnitOutcome { get; set; }
        public bool PlanTaskCriteria { get; set; }
        public LearningAimStandard PlanTaskLearningAimStandard { get; set; }
        public int PlanTaskSelectedElementID { get; set; }
        public int PlanTaskSelectedUnit { get; set; }
        public bool PlanTaskAddUnitOutcome { get; set; }
        public bool PlanTaskAddCriteria { get; set; }
        public int PlanTaskMobileID { get; set; }
        public int LearningAimId { get; set; }
        public string LearningAimUnitId { get; set; }
        public ClientConfiguration Configuration { get; set; }
        public Visit NewVisitForPlan { get; set; }
        public Visit ExistingPlanNextVisitSelected { get; set; }
        public PlanStateHolder PlanStateHolder { get; set; }
        /// <summary>
        /// Set by SupportApiService.SyncSupport and copied into the disaster log by
        /// SyncDisasterRecovery.
        /// </summary>
        public string TicketNumber { get; set; }

        #endregion

        #region AppState getters

        /// <summary>
        /// Puts the values kept across starts back to a fresh install's, then logs out.
        /// </summary>
        public void ClearOnReinstall()
        {
            SelectedServer = ServerType.Live;
            InDeveloperMode = false;
            // Set before LogOut runs below, so a reinstall reset always clears Username and
            // Password.
            RememberMe = false;
            DatabasePin = StringConstants.DATABASE_PIN_DEFAULT_STRING;
            ShowTutorial = true;
            ShowPrivacyMessage = true;
            ShowArchiveLearners = false;
            MFAEnabled = false;
            MFARegistrationKeyAvailable = false;
            MFASetup = false;
            MFAGuid = null;
            // DateTime's default is long past, so once MFAEnabled is set, AskForMFA is true
            // straight away.
            MFADate = default;
            LogOut();
        }

        /// <summary>
        /// Ends the signed-in account's session: its user, selections, drafts, form and filter
        /// state. The keychain sign-in and the kept values stay.
        /// </summary>
        public void ClearAppStateHolder()
        {
            // Username, Password, KeychainToken and KeychainID are left alone here; LogOut decides
            // what happens to them.
            SessionID = null;
            // Zero means no keychain account is chosen.
            KeychainUserID = 0;
            UserID = 0;
            LoggedInUser = null;
            OrganisationID = 0;
            Role = default;
            LoggedOnOffline = false;
            SelectedUser = null;
            SelectedLearner = null;
            SelectedLearnerFromPicker = null;
            SelectedEvidence = null;
            // A new empty list, so callers can add to it without checking for null.
            SelectedUsers = new List<Object>();
            FromAssessorDashboard = false;
            FromEvidencePicker = false;
            // New objects rather than cleared ones, so code still holding the old instances keeps
            // the old data.
            UserSessionStateHolder = new UserSessionStateHolder();
            PlanStateHolder = new PlanStateHolder();
            AssessmentDraft = null;
            ReviewDraft = null;
            PlanDraft = null;
            AssessmentTemplateID = 0;
            ReviewTemplateID = 0;
            PlanTemplateID = 0;
            AssessmentMobileID = 0;
            ReviewMobileID = 0;
            PlanMobileID = 0;
            PlanTaskMobileID = 0;
            PrimaryMethod = null;
            NewVisitForPlan = null;
            ExistingPlanNextVisitSelected = null;
            CDF_FormSelectedID = 0;
            CDF_FormSelectedMobileID = 0;
            CDF_DataTableRowObjectSelected = null;
            CDF_AttachmentSelectedControl = null;
            CDF_RowSelected = 0;
            SyncToday = false;
            SyncLastWeek = false;
            SyncLastMonth = false;
            SyncNever = false;
            // ShowAll on with no class ID chosen.
            ShowAll = true;
            FilterByClassID = 0;
            // Date ranges go back to their constant defaults for the next account.
            AssessmentRange = Constants.Constants.DefaultAssessmentRange;
            PlanTaskRange = Constants.Constants.DefaultPlanTaskRange;
            ReviewFromRange = Constants.Constants.DefaultReviewRangeFrom;
            ReviewToRange = Constants.Constants.DefaultReviewRangeTo;
            PlanFromRange = Constants.Constants.DefaultPlanRangeFrom;
            PlanToRange = Constants.Constants.DefaultPlanRangeTo;
            ReviewVisitDefaultPeriod = Constants.Constants.ReviewVisitDefaultPeriod;
        }

        public void SetUsername(string username)
        {
            Username = username;
        }

        public void SetPassword(string password)
        {
            Password = password;
        }

        public void SetServer(ServerType serverType)
        {
            SelectedServer = serverType;
        }

        /// <summary>
        /// Opens the main database of this user on the selected server.
        /// </summary>
        public void SetMainUserDatabase(int userID)
        {
            // Uses SelectedServer as it stands now, so SetServer must run first for the database
            // of the intended server to be opened.
            _databaseConnectionService.InitDbMain(SelectedServer, userID);
        }

        /// <summary>
        /// The servers the user may pick: developer servers only in developer mode.
        /// </summary>
        public IReadOnlyCollection<IServer> Servers => ServerUtil.SERVERS.Where(server => InDeveloperMode || !server.DeveloperMode).ToList().AsReadOnly();

        public IServer GetSelectedServer()
        {
            // Resolves the current SelectedServer to its server details on every call.
            return ServerUtil.GetServer(SelectedServer);
        }

        public void SetAppStateUser(User user)
        {
            LoggedInUser = user;
            // user must not be null. LoggedInUser has already been set when a null user throws
            // here.
            UserID = user.ID;
            OrganisationID = user.OrganisationID;
            Role = user.Role;
            // Needs UserSessionStateHolder to exist, which ClearAppStateHolder ensures.
            UserSessionStateHolder.User = user;
        }

        public void SetAppStateKeychainUser(int KeychainUserId)
        {
            // Only the ID is stored; the keychain token and ID are set elsewhere.
            KeychainUserID = KeychainUserId;
        }

        /// <summary>
        /// Leaving developer mode also leaves a developer server, as the picker no longer offers it.
        /// </summary>
        public void SwitchDeveloperMode()
        {
            // Servers is recomputed after the flip. Example: in developer mode with a developer
            // server selected, turning the mode off drops that server from the list, the check
            // below finds it missing and Live is selected. Turning the mode on keeps the current
            // server.
            InDeveloperMode = !InDeveloperMode;

            if (Servers.All(server => server.ServerId != SelectedServer))
            {
                SelectedServer = ServerType.Live;
            }
        }

        /// <summary>
        /// Ends the session and the keychain sign-in. The credentials stay only when remember me is
        /// on.
        /// </summary>
        public void LogOut()
        {
            // RememberMe is not touched by ClearAppStateHolder, so the check below reads the
            // user's setting.
            ClearAppStateHolder();
            KeychainToken = Guid.Empty;
            KeychainID = Guid.Empty;
            MFACode = null;

            if (!RememberMe)
            {
                Username = null;
                Password = null;
            }
        }

        /// <summary>
        /// Ends the chosen keychain account's session, keeping the keychain sign-in so another of
        /// its accounts can be chosen.
        /// </summary>
        public void LogOutKeychain()
        {
            // Unlike LogOut, this keeps KeychainToken, KeychainID, MFACode and the credentials,
            // whatever RememberMe is set to.
            ClearAppStateHolder();
        }

        public bool IsAssessorLoggedIn()
        {
            // A trainee assessor counts as an assessor.
            return Role == RoleType.Assessor || Role == RoleType.TraineeAssessor;
        }

        public bool IsLearnerLoggedIn()
        {
            return Role == RoleType.Learner;
        }

        /// <summary>
        /// Opens the config, login and error databases. A new or existing config database is
        /// reported through the Config* events.
        /// </summary>
        public void CreateDatabases()
        {
            // Any config event raised during this call reaches this holder's subscribers, because
            // the forwarding was attached in the constructor.
            _databaseConnectionService.InitDbConfig();
            _databaseConnectionService.InitDbLogin();
            _databaseConnectionService.InitDbError();
        }

        /// <summary>
        /// A learner is their own learner. An assessor's learner comes from the picker when they
        /// started from their dashboard, otherwise from the learner opened.
        /// </summary>
        public int GetSelectedLearnerID()
        {
            // Checked first, so FromAssessorDashboard is ignored for a learner.
            if (IsLearnerLoggedIn())
            {
                // 0 when no user is set.
                return LoggedInUser?.ID ?? 0;
            }

            // 0 when the chosen field is null.
            var learner = FromAssessorDashboard ? SelectedLearnerFromPicker : SelectedLearner;
            return learner?.ID ?? 0;
        }

        #endregion
    }
}
