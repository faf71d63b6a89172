/*
 * Declares the app's enumerations: codes exchanged with the server, states of posts, evidence and
 * attachments, and the kinds of forms, roles, plans and reviews. Values are set explicitly and
 * often leave gaps, so a member's number, not its position, is what a cast or a stored value
 * yields; moving members is harmless, renumbering one is not. RoleType also gives some numbers a
 * second name, and several enums share numbers with each other.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Meldaro.Enums
{
    /// <summary>
    /// XmlEnum makes XML serialization write and read each member as the given text, and here each
    /// text equals the member's number; no member takes 4. The Description codes are shared:
    /// Evidence, Assessment and AssessmentCriteria all give evi and both custom form members give
    /// cdm, so a code cannot be turned back into a single member.
    /// </summary>
    public enum ApiEvidenceType
    {
        [XmlEnum("1")]
        [Description("evi")]
        Evidence = 1,
        [XmlEnum("2")]
        [Description("evi")]
        Assessment = 2,
        [XmlEnum("3")]
        [Description("evi")]
        AssessmentCriteria = 3,
        [XmlEnum("5")]
        [Description("cdm")]
        CustomFormField = 5,
        [XmlEnum("6")]
        [Description("cdm")]
        CustomFormColumn = 6,
        [XmlEnum("7")]
        [Description("msg")]
        Message = 7,
        [XmlEnum("8")]
        [Description("pln")]
        AssessmentPlan = 8,
        [XmlEnum("9")]
        [Description("rev")]
        Review = 9,
        [XmlEnum("10")]
        [Description("tsk")]
        AssessmentPlanTask = 10
    }

    public enum AssessmentTemplateType
    {
        Centre = 1,
        User = 2
    }

    /// <summary>
    /// NONE is 0 and so the default; WrittenQuestion sits at -1, below NONE, so a test such as
    /// value &gt; NONE excludes it.
    /// </summary>
    public enum AssessmentType
    {
        NONE = 0,
        Holistic = 1,
        PerCriteria = 2,
        WrittenQuestion = -1,
        /// <summary>
        /// Marks a plan activity task, which has no assessment of its own.
        /// </summary>
        IsReasonableAdjustment = 3
    }

    /// <summary>
    /// Failures are negative, Cancelled is 0 and Success is 1, so a result above zero is success
    /// and one below zero a failure; default(AttachmentSelectionResult) is Cancelled, not Unknown.
    /// </summary>
    public enum AttachmentSelectionResult
    {
        Unknown = -100,
        CantCreateDirectory = -6,
        FilenameNotFound = -5,
        CantMoveToLocalDirectory = -4,
        MimeNotSupported = -3,
        PermissionsDenied = -2,
        HardwareNotCompatible = -1,
        Cancelled = 0,
        Success = 1
    }

    public enum ControlCustomValidation
    {
        NoValidation = 0,
        NINumberValidation = 1,
        TelephoneNumberValidation = 2,
        EmailValidation = 3
    }

    public enum ControlType
    {
        SingleLine = 1,
        MultiLine = 2,
        Date = 3,
        MultiChoice = 4,
        Checkbox = 5,
        DataTable = 6,
        Attachment = 7,
        Label = 8,
        /// <summary>
        /// Rich text (HTML) shown with the form; 9 is the number the server's codes leave free.
        /// </summary>
        RichText = 9,
        Section = 10
    }

    /// <summary>
    /// ReadyToUpload and Uploading carry the same numbers as in EvidenceStatus, so a cast between
    /// the two enums keeps those names.
    /// </summary>
    public enum DeviceFileStatus
    {
        ReadyToUpload = 1,
        Uploading = 2
    }

    public enum DialogCategory
    {
        LOGIN_FAIL = 1
    }

    public enum DialogVariant
    {
        NORMAL = 1,
        WITH_RESET_PASSWORD = 2
    }

    public enum EvidenceFilterSelected
    {
        None = 0,
        AllSelected = 1,
        PhotoSelected = 2,
        VideoSelected = 3,
        AudioSelected = 4
    }

    /// <summary>
    /// InTrash is 0 and so the value of an EvidenceStatus that was never assigned.
    /// </summary>
    public enum EvidenceStatus
    {
        InTrash = 0,
        ReadyToUpload = 1,
        Uploading = 2,
        Attached = 3
    }

    /// <summary>
    /// GlobalEvidence at 255 stands apart from the 1 to 10 run, as File does in MimeCategory.
    /// </summary>
    public enum EvidenceType
    {
        AssessorEvidence = 1,
        LearnerEvidence = 2,
        AssessmentEvidence = 3,
        AssessmentFeedbackEvidence = 4,
        AssessmentCriteriaEvidence = 5,
        ReviewEvidence = 6,
        ReviewCriteriaEvidence = 7,
        PlanEvidence = 8,
        PlanCriteriaEvidence = 9,
        UserEvidence = 10,
        GlobalEvidence = 255
    }

    /// <summary>
    /// Only Reviews and Plans tie custom form answers and their attachments to a parent; the others
    /// save answers unlinked.
    /// </summary>
    public enum FeatureType
    {
        Reviews = 1,
        Plans = 2,
        ePortfolio = 3,
        CDF = 4,
        CustomForm = 5,
        Other = 6
    }

    /// <summary>
    /// Declared out of numeric order: Qualitive is 11 though listed second, so sorting by value
    /// puts it last.
    /// </summary>
    public enum MethodCategory
    {
        None = 0,
        Qualitive = 11,
        WrittenQuestions = 2,
        OralQuestions = 3,
        CrossMapping = 6
    }

    /// <summary>
    /// MethodSetting, OrganisationSetting and Settings take numbers from one shared code space
    /// (1-50 and 78-80 organisation, 51-55 method, 71-77 control), so a new member must not reuse a
    /// number from another of these enums.
    /// </summary>
    public enum MethodSetting
    {
        LearnerCanStart = 51,
        OverrideCriteria = 52,
        SupportMethod = 53,
        EmployerMethod = 54,
        SamplingColour = 55
    }

    public enum MimeCategory
    {
        Unknown = 0,
        PDF = 1,
        Movie = 2,
        Audio = 3,
        Picture = 4,
        Database = 5,
        Spreadsheet = 6,
        PowerPoint = 7,
        Word = 8,
        CompressedFolder = 9,
        Hyperlink = 10,
        Text = 11,
        Publisher = 12,
        Webpage = 13,
        Corel = 14,
        File = 255
    }

    public enum MultiChoiceListType
    {
        DropDown = 1,
        CheckBox = 2,
        RadioButton = 3,
        ListBox = 4
    }

    /// <summary>
    /// Unset is 0, so a NextPlanVisitType that was never assigned reads as Unset.
    /// </summary>
    public enum NextPlanVisitType
    {
        Unset = 0,
        New = 1,
        Existing = 2
    }

    public enum OrganisationSetting
    {
        AllowAssessorToSign = 1,
        UseAssessmentPlanTemplates = 2,
        UseAssessmentTemplates = 3,
        UseAssessmentPlans = 4,
        UseAssessmentPlanTasks = 5,
        AssessmentPlanTasksMerged = 6,
        EnableOutcomesForAssessmentPlans = 7,
        LearnerAssessmentPlanRejectVisible = 8,
        RecordAssessmentSecondaryMethods = 9,
        AssessmentEvidencePerCriteria = 10,
        AssessmentPreAcceptPC = 11,
        AssessmentCriteriaRequired = 12,
        UseSectionedAssessments = 13,
        UseSectionedAssessmentComments = 14,
        LearnersCanCreateAssessments = 15,
        LearnerAssessmentTime = 16,
        LearnerAssessmentRejectVisible = 17,
        LearnerAssessmentSaveVisible = 18,
        LearnerAssessmentDeadline = 19,
        AssessorsAlwaysAttachToAssessments = 20,
        AssessmentTitleBlankOnCreate = 21,
        AllowLearnerSelectAssessmentAssessor = 22,
        EnableLearnerReviews = 23,
        ReviewDisplayAgreedAction = 24,
        ReviewDisplayAttachments = 25,
        ReviewDisplayFeedback = 26,
        ReviewDisplayReviewAllUnits = 27,
        ReviewDisplayReviewSingleUnit = 28,
        EnableEmpoyerGroup = 29,
        EmployersCanStartAssessments = 30,
        EmployerSignsReviews = 31,
        UseCustomForms = 32,
        LearnerTaskMarkVisible = 33,
        UseColourUnitSummaryTitles = 34,
        UseTrafficLight = 35,
        UseSupportMethods = 36,
        UseHtmlEditor = 37,
        EnableSMS = 38,
        IVAssessorUnitLevel = 39,
        /// <summary>
        /// From 40 to 50 the members name counts, frequencies, boundaries, a size and colours
        /// rather than on/off switches.
        /// </summary>
        DefaultTaskCompletionDays = 40,
        DefaultReviewFequency = 41,
        RedAmberBoundary = 42,
        AmberGreenBoundary = 43,
        MaxUploadMB = 44,
        DefaultColour = 45,
        SLAColour = 46,
        SLIVColour = 47,
        IVColour = 48,
        EVColour = 49,
        LIVColour = 50,
        UseLearnerStatus = 78,
        UseTimesheets = 79,
        RecordTimeSpentOffTheJob = 80
    }

    public enum PlanMode
    {
        Old = 1,
        New = 2
    }

    /// <summary>
    /// Assessor 5 and Learner 1 are the same numbers as RoleType.Assessor and RoleType.Learner.
    /// </summary>
    public enum PlanStatus
    {
        Assessor = 5,
        Learner = 1
    }

    public enum PlanTaskStartBy
    {
        Learner = 1,
        Assessor = 2,
        Employer = 3
    }

    public enum PlanTaskType
    {
        OldActivity = 1,
        OldAssessment = 2,
        NewActivity = 3,
        NewAssessment = 4
    }

    public enum PlanTemplateType
    {
        Centre = 1,
        User = 2
    }

    /// <summary>
    /// Runs from ERROR at -2 to RETRYING at 5 with EDITABLE at 0, so default(PostStatus) is
    /// EDITABLE; StringConstants has a text under each of these names.
    /// </summary>
    public enum PostStatus
    {
        POST_STATUS_ERROR = -2,
        POST_STATUS_DRAFT = -1,
        POST_STATUS_EDITABLE = 0,
        POST_STATUS_READONLY = 1,
        POST_STATUS_UPLOAD_READY = 2,
        POST_STATUS_UPLOADING = 3,
        POST_STATUS_UPLOADED = 4,
        POST_STATUS_RETRYING = 5
    }

    /// <summary>
    /// Every non-zero value is a distinct power of two, so values can be combined with | and tested
    /// with &amp;, e.g. Assessor | Employer is 129; without a Flags attribute such a combination
    /// prints as its number.
    /// </summary>
    public enum Privacy
    {
        Private = 0,
        Assessor = 1,
        TraineeAssessor = 2,
        InternalVerifier = 4,
        LeadInternalVerifier = 8,
        CentreMonitor = 16,
        CentreManager = 32,
        ExternalVerifier = 64,
        Employer = 128,
        Observer = 256,
        Administrator = 512
    }

    public enum Product
    {
        NOMAD_EPORTFOLIO = 1,
        LEARNING_JOURNAL_HUB = 2
    }

    public enum PublicationType
    {
        OrganisationTestForm = 1,
        LearnerTitleForm = 2,
        ReviewTitleForm = 3,
        SignUpForm = 4,
        IVShortUpperShadowing = 5,
        AssessmentPlanTitleForm = 6,
        LearnerTitleInterview = 7,
        LearnerTitleTemplateForm = 8,
        LearnerTitleInformationForm = 9
    }

    /// <summary>
    /// Numbers are sparse (0, 6, 7, 9, 12); only Unset is 0, the default.
    /// </summary>
    public enum PublishOption
    {
        Unset = 0,
        ReviewAssessor = 6,
        ReviewLearner = 7,
        ReviewEmployer = 9,
        PlanAssessor = 12
    }

    public enum ReviewStatus
    {
        Created = 0,
        Scheduled = 1,
        Started = 2,
        AssessorSigned = 3,
        LearnerSigned = 4,
        EmployerSigned = 5
    }

    public enum RoleType
    {
        /// <summary>
        /// Enum.GetName and ToString on a number several names share, such as 5 for Assessor,
        /// Teacher and ADMIN_STAFF, may return any one of them, and all those names compare equal.
        /// </summary>
        Learner = 1,
        LearnerArchived = 2,
        TraineeAssessor = 4,
        Assessor = 5,
        Reviewer = 7,
        InternalVerifier = 10,
        LeadInternalVerifier = 11,
        ArchivedTraineeAssessor = 34,
        ArchivedAssessor = 35,
        Employer = 40,
        Observer = 45,
        ExternalVerifier = 50,
        CentreMonitor = 60,
        UserManager = 62,
        CentreManager = 65,
        BusinessSupportAdministrator = 93,
        API_USER = 99,
        Administrator = 100,
        ArchivedInternalVerifier = 310,
        /// <summary>
        /// Roles the screens name that have no server code here; they take numbers from 1001 so
        /// that none can match a server role.
        /// </summary>
        TrainingProvider = 1001,
        SystemOwner = 1002,
        External = 1003,
        Internal = 1004,
        Peer = 1005,
        /// <summary>
        /// The audio evidence page's names for the assessor and the learner, as the other evidence
        /// pages name them.
        /// </summary>
        Teacher = Assessor,
        Student = Learner,
        /// <summary>
        /// Numbering skips 1006 and 1007 here and 1011 and 1012 below.
        /// </summary>
        Manager = 1008,
        Annotator = 1009,
        Mentor = 1010,
        /// <summary>
        /// The review units and actions pages' names for the trainee assessor and the assessor who
        /// hold a review.
        /// </summary>
        TUTOR = TraineeAssessor,
        ADMIN_STAFF = Assessor,
        Regional_Assessor = 1013,
        SecondaryAssessor = 1014,
        TeacherAssessor = 1015,
        LearnerAssessor = 1016
    }

    /// <summary>
    /// No member takes 7, 8 or 9.
    /// </summary>
    public enum ServerValues
    {
        LIVE_SERVER_VALUE = 1,
        DEMO_SERVER_VALUE = 2,
        QA_SERVER_VALUE = 3,
        BETA_SERVER_VALUE = 4,
        UAT1_SERVER_VALUE = 5,
        UAT2_SERVER_VALUE = 6,
        OFFICE_SERVER_VALUE = 10,
        DEV_SERVER_VALUE = 11,
        DEV_ON_DEVICE_SERVER_VALUE = 12
    }

    public enum SettingTypeEnum
    {
        ORGANISATION = 1,
        METHOD = 2,
        USER = 3
    }

    public enum Settings
    {
        Columns = 71,
        MaxLength = 72,
        Mandatory = 73,
        MinLength = 74,
        Rows = 75,
        ListLayout = 76,
        ControlCDFTextValidation = 77
    }

    /// <summary>
    /// Holistic 1 and PerCriteria 2 match the same-named AssessmentType members.
    /// </summary>
    public enum TemplateEvidenceType
    {
        Holistic = 1,
        PerCriteria = 2
    }

    public enum TimelineCardType
    {
        NEW_JOURNAL_ENTRY = 1,
        JOURNAL_ENTRY = 2
    }

    /// <summary>
    /// UNSET is 0 and so the default; NOT_SPECIFIED is a separate, explicit choice.
    /// </summary>
    public enum VisitType
    {
        UNSET = 0,
        NOT_SPECIFIED = 1,
        REMOTE = 2,
        FACE_TO_FACE = 3
    }
}
