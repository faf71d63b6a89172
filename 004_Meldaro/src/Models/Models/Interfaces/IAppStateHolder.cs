/*
 * Declares contracts for app-wide state and the data shapes passed around with it. IAppStateHolder
 * gathers nearly all session state behind settable properties (server, credentials, logged-in and
 * selected users, drafts, number ranges, custom form selections), together with methods for login,
 * logout, server choice and database setup and two events about the configuration databases. The
 * smaller interfaces describe records such as drafts, evidence links, id ranges and the nested
 * upload items of custom form data; they define shape only, not behaviour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Meldaro.Models.Database;
using Meldaro.Configuration.Models.Interfaces;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Configuration;
using Meldaro.Enums;

namespace Meldaro.Models.Models.Interfaces
{
    /// <summary>
    /// Almost every member has a public setter, so any caller holding the shared instance can
    /// change state that others read; when and in what order it is set depends on the
    /// implementation and its callers.
    /// </summary>
    public interface IAppStateHolder
    {
        #region Events

        /// <summary>
        /// Plain EventHandler events carry no data, so a subscriber learns only which of the two
        /// was raised.
        /// </summary>
        event EventHandler ConfigDatabasesCreatedReceived;
        event EventHandler ConfigDatabasesExistsReceived;

        #endregion

        #region AppState

        bool ClearAppDataOnStart { get; set; }
        Xamarin.Forms.Application Application { get; set; }
        Xamarin.Forms.Page Page { get; set; }
        bool AutoSaveToGallery { get; set; }
        bool ShowArchiveLearners { get; set; }
        bool HasNetworkConnection { get; set; }
        ServerType SelectedServer { get; set; }
        string SessionID { get; set; }
        Guid KeychainToken { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        Guid KeychainID { get; set; }
        int KeychainUserID { get; set; }
        int UserID { get; set; }
        User LoggedInUser { get; set; }
        User SelectedUser { get; set; }
        bool FromAssessorDashboard { get; set; }
        bool FromEvidencePicker { get; set; }
        User SelectedLearner { get; set; }
        User SelectedLearnerFromPicker { get; set; }
        Evidence SelectedEvidence { get; set; }
        int ReviewCircleValue { get; set; }
        int OrganisationID { get; set; }
        /// <summary>
        /// Compared against RoleType, where alias names share numbers: Role == RoleType.Teacher is
        /// true exactly when Role is Assessor.
        /// </summary>
        RoleType Role { get; set; }
        bool ShowPrivacyMessage { get; set; }
        bool InDeveloperMode { get; set; }
        bool RememberMe { get; set; }
        bool Busy { get; set; }
        #region Sync Settings
        bool SyncToday { get; set; }
        bool SyncLastWeek { get; set; }
        bool SyncLastMonth { get; set; }
        bool SyncNever { get; set; }
        #endregion
        #region Tutorial
        /// <summary>
        /// DefaultValueAttribute is metadata only; it does not set the property, which starts at
        /// whatever the implementation assigns.
        /// </summary>
        [DefaultValue(true)]
        bool ShowTutorial { get; set; }
        #endregion
        #region Speech Control
        [DefaultValue(false)]
        bool SpeechEnabled { get; set; }
        bool ShowAll { get; set; }
        int FilterByClassID { get; set; }
        #endregion
        #region MFA
        [DefaultValue(false)]
        bool MFAEnabled { get; set; }
        [DefaultValue(false)]
        bool MFARegistrationKeyAvailable { get; set; }
        [DefaultValue(false)]
        bool MFASetup { get; set; }
        [DefaultValue((string)null)]
        string MFAGuid { get; set; }
        [DefaultValue((string)null)]
        string MFACode { get; set; }
        [DefaultValue((string)null)]
        DateTime MFADate { get; set; }
        /// <summary>
        /// Read-only here, so its value is decided by the implementation, not set by callers.
        /// </summary>
        bool AskForMFA { get; }
        #endregion
        string DatabasePin { get; set; }
        /// <summary>
        /// Typed as object, so readers must cast each element to the type the writer stored.
        /// </summary>
        List<Object> SelectedUsers { get; set; }
        UserSessionStateHolder UserSessionStateHolder { get; set; }
        JalraTo.EvidenceViewActive EvidenceViewActive { get; set; }
        bool PoppingViews { get; set; }
        AssessmentDraft AssessmentDraft { get; set; }
        ReviewDraft ReviewDraft { get; set; }
        PlanDraft PlanDraft { get; set; }
        /// <summary>
        /// Template ids and mobile ids come in one pair per kind: assessment, review and plan.
        /// </summary>
        int AssessmentTemplateID { get; set; }
        int ReviewTemplateID { get; set; }
        int PlanTemplateID { get; set; }
        int AssessmentMobileID { get; set; }
        int ReviewMobileID { get; set; }
        int PlanMobileID { get; set; }
        bool UseAssessmentTemplate { get; set; }
        bool UsePlanTemplate { get; set; }
        Method PrimaryMethod { get; set; }
        /// <summary>
        /// Assessment and plan task ranges keep one number, review and plan ranges a start and an
        /// end, the same split as IAssessmentRange and IPlanTaskRange versus IPlanRange.
        /// </summary>
        int AssessmentRange { get; set; }
        int PlanTaskRange { get; set; }
        int ReviewFromRange { get; set; }
        int ReviewToRange { get; set; }
        int PlanFromRange { get; set; }
        int PlanToRange { get; set; }
        int ReviewVisitDefaultPeriod { get; set; }
        /// <summary>
        /// Boolean is the same type as bool.
        /// </summary>
        Boolean PassedBackDisabled { get; set; }
        Boolean AssessmentCanPassAround { get; set; }
        Boolean ReviewCanPassAround { get; set; }
        Boolean PlanCanPassAround { get; set; }
        Boolean PassedBackToAssessor { get; set; }
        Boolean PassedToLearner { get; set; }
        Boolean PassedToEmployer { get; set; }
        Boolean ShowingAssessorCDF { get; set; }
        Boolean ShowingLearnerCDF { get; set; }
        Boolean ShowingEmployerCDF { get; set; }
        /// <summary>
        /// Defaults to Unset, PublishOption's 0.
        /// </summary>
        PublishOption SelectedPublishOption { get; set; }
        LearningAimStandard ProgressLearningAimStandard { get; set; }
        LearningAimStandard AssessmentLearningAimStandard { get; set; }
        bool CDFPoppingViews { get; set; }
        bool LoggedOnOffline { get; set; }
		/// <summary>
		/// Custom form selections: ids for the form, section, control, table and editor, plus the
		/// selected row as an int and the selected row object and attachment control as object,
		/// which readers must cast.
		/// </summary>
		int CDF_FormSelectedID { get; set; }
		int CDF_FormSelectedMobileID { get; set; }
		int CDF_SectionSelectedControlMobileID { get; set; }
		int CDF_ControlSelectedMobileID { get; set; }
		int CDF_DataTableSelectedControlMobileID { get; set; }
		int CDF_EditorSelectedControlMobileID { get; set; }
		Object CDF_DataTableRowObjectSelected { get; set; }
		int CDF_RowSelected { get; set; }
		Object CDF_AttachmentSelectedControl { get; set; }
        bool PlanTaskUnitOutcome { get; set; }
        bool PlanTaskCriteria { get; set; }
        LearningAimStandard PlanTaskLearningAimStandard { get; set; }
        int PlanTaskSelectedElementID { get; set; }
        int PlanTaskSelectedUnit { get; set; }
        bool PlanTaskAddUnitOutcome { get; set; }
        bool PlanTaskAddCriteria { get; set; }
        int PlanTaskMobileID { get; set; }
        int LearningAimId { get; set; }
        string LearningAimUnitId { get; set; }
        #endregion

        #region AppState getters
        void ClearOnReinstall();
        void ClearAppStateHolder();
        void SetUsername(string username);
        void SetPassword(string password);
        void SetServer(ServerType serverType);
        void SetMainUserDatabase(int userID);
        ClientConfiguration Configuration { get; set; }
        /// <summary>
        /// IReadOnlyCollection exposes no add or remove, so the server list cannot be changed
        /// through this interface; GetSelectedServer returns an IServer while SelectedServer holds
        /// a ServerType.
        /// </summary>
        IReadOnlyCollection<IServer> Servers { get; }
        IServer GetSelectedServer();
        void SetAppStateUser(User user);
        void SetAppStateKeychainUser(int KeychainUserId);
        void SwitchDeveloperMode();
        void LogOut();
        void LogOutKeychain();
        bool IsAssessorLoggedIn();
        bool IsLearnerLoggedIn();
        void CreateDatabases();
        int GetSelectedLearnerID();
        Visit NewVisitForPlan { get; set; }
        Visit ExistingPlanNextVisitSelected { get; set; }
        PlanStateHolder PlanStateHolder { get; set; }
        string TicketNumber { get; set; }
        #endregion
    }

	public interface IAssessmentCriteriaEvidence
	{
		int AssessmentMobileId { get; set; }
		int RuleId { get; set; }
		List<Evidence> Evidences { get; set; }
    }

	/// <summary>
	/// Secondary and support methods appear twice, as Method lists and as strings; the interface
	/// does not tie the two forms together.
	/// </summary>
	public interface IAssessmentDraft
	{
		Assessment Assessment { get; set; }
		List<Method> SecondaryMethodObjects { get; set; }
        List<Method> SupportMethodObjects { get; set; }
        string SecondaryMethodsString { get; set; }
        string SupportMethodsString { get; set; }
        /// <summary>
        /// Dirty and ReadOnly also appear on IPlanDraft, giving both drafts the same pair of flags.
        /// </summary>
        bool Dirty { get; set; }
        bool ReadOnly { get; set; }
    }

	public interface IAssessmentFeedbackEvidence
	{
		int AssessmentMobileId { get; set; }
		Feedback Feedback { get; set; }
		List<Evidence> Evidence { get; set; }
	}

    public interface IAssessmentRange
    {
        int UserID { get; set; }
        int RangeEnd { get; set; }
    }

    /// <summary>
    /// ID and DataID are nullable while MobileDataID is not, so every item carries a mobile id even
    /// when the other two are absent.
    /// </summary>
    public interface IColumnDataItemUpload
    {
        int? ID { get; set; }
        int MobileDataID { get; set; }
        int? DataID { get; set; }
        List<DataItemUpload> DataItems { get; set; }
        string Data { get; set; }
        int RowPosition { get; set; }
    }

	/// <summary>
	/// PublicationTypeID is an int rather than PublicationType, so a caller casts, e.g.
	/// (int)PublicationType.ReviewTitleForm gives 3.
	/// </summary>
	public interface ICustomFormData
	{
		int FormID { get; set; }
		int ObjectID { get; set; }
		int PublicationTypeID { get; set; }
		List<ControlData> ControlData { get; set; }
	}

	public interface ICustomFormDataUpload
	{
		int ID { get; set; }
		List<SectionDataItemUpload> SectionDataItems { get; set; }
	}

    public interface IDataItemUpload
    {
        int? ID { get; set; }
        int MobileID { get; set; }
        int OptionID { get; set; }
    }

	public interface IExtendFileInfo
	{
		string FullPath { get; set; }
		string Path { get; set; }
		string Ext { get; set; }
		long Size { get; set; }
		string Name { get; set; }
		DateTime Created { get; set; }
		DateTime Modified { get; set; }
	}
    
    /// <summary>
    /// Upload items nest: a field item holds column items, and both field and column items hold
    /// DataItemUpload lists, each pointing at an option by OptionID.
    /// </summary>
    public interface IFieldDataItemUpload
    {
        int? ID { get; set; }
        int MobileDataID { get; set; }
        int? DataID { get; set; }
        List<DataItemUpload> DataItems { get; set; }
        string Data { get; set; }
        List<ColumnDataItemUpload> ColumnDataItems { get; set; }
    }

	public interface ILearnerStatusBody
	{
		int ID { get; set; }
	}
	
	public interface ILearningAimRule_Rule
	{
		string Progress { get; set; }
		string Ref { get; set; }
		string Text { get; set; }
    }

    public interface IPlanDraft
    {
        Plan Plan { get; set; }
        Boolean Dirty { get; set; }
        bool ReadOnly { get; set; }
    }

	public interface IPlanFeedbackEvidence
	{
		int PlanMobileId { get; set; }
		Feedback Feedback { get; set; }
		List<Evidence> Evidence { get; set; }
	}

    public interface IPlanRange
    {
        int UserID { get; set; }
        int RangeStart { get; set; }
        int RangeEnd { get; set; }
    }

    public interface IPlanStateHolder
    {
        bool NewPlan { get; set; }
        Visit Visit { get; set; }
    }

    public interface IPlanTaskOutcomeUnitCriteria
    {
        int PlanMobileID { get; set; }
        int ElementID { get; set; }
        int CriteriaID { get; set; }
        string UnitID { get; set; }
        int RuleID { get; set; }
        string Title { get; set; }
    }

    public interface IPlanTaskRange
    {
        int UserID { get; set; }
        int RangeEnd { get; set; }
    }

    public interface IPlanTaskRuleUnitElement
    {
        int PlanTaskMobileID { get; set; }
        int RuleID { get; set; }
        int ElementID { get; set; }
        string UnitID { get; set; }
        string Title { get; set; }
    }

    /// <summary>
    /// Has no members, so implementing it adds no obligations.
    /// </summary>
    public interface IUnitOutcomes
    {
    }

    /// <summary>
    /// Role is an int, not RoleType: (int)RoleType.Learner sends 1.
    /// </summary>
    public interface IUserRequestBody
    {
        int Role { get; set; }
        bool WithLearningAimLink { get; set; }
        bool WithUnitLink { get; set; }
        bool WithAdditionalLink { get; set; }
    }
}
