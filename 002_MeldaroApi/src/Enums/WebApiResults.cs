/*
 * Defines named integer result codes, each carrying a readable message through a
 * DescriptionAttribute, covering sessions, request headers, organisations, learners, files,
 * assessments, visits, registers and related checks. Zero is the one success value and every other
 * member is negative, so a sign test separates success from failure. Codes fall into bands: small
 * values for session and organisation checks, a long run from -45 to -344 with one gap at -209,
 * and separate bands from -401 upward. The enum holds no logic; the message text is metadata,
 * reachable only through reflection on the matching field.
 */
using System.ComponentModel;

namespace Meldaro.Api.Enums
{
    /// <summary>
    /// No underlying type is declared, so it is int. Any int casts to this type even when no member
    /// matches: (WebApiResults)(-9) is LearnerExistsWithMISID, but (WebApiResults)(-15) is an
    /// unnamed value whose ToString() gives "-15" and which has no Description to read.
    /// </summary>
    public enum WebApiResults
    {
        /// <summary>
        /// Success is 0, which is also default(WebApiResults), so an unassigned field or array slot
        /// of this type reads as Success rather than as any failure.
        /// </summary>
        [Description("Success")]
        Success = 0,
        /// <summary>
        /// Codes -1 to -12 cover session and organisation checks. No member uses -13 to -19, so
        /// values in that range have no name.
        /// </summary>
        [Description("Invalid SessionID")]
        InvalidSessionID = -1,
        [Description("Session Expired")]
        SessionExpired = -2,
        [Description("IP has been restricted")]
        IPRestrictedError = -3,
        /// <summary>
        /// NoSession means no id arrived at all. InvalidSessionID (-1) and SessionExpired (-2)
        /// cover an id that did arrive, so each of the three cases gets its own code.
        /// </summary>
        [Description("No Session id supplied")]
        NoSession = -4,   
        [Description("XML form structure not valid")]
        XMLFormNotValid = -5,
        [Description("Learner not assigned form")]
        LearnerNotAssignedForm = -6,
        [Description("Form does not exist")]
        FormDoesntExist = -7,   
        [Description("API not enabled for Organisation")]
        APINotEnabledForOrganisation = -8,
        [Description("Learner all ready exists with supplied MISID")]
        LearnerExistsWithMISID = -9,
        /// <summary>
        /// The three organisation codes split one check into format (-10, the id must be above
        /// zero), existence (-11) and ownership by the customer (-12). A caller can therefore tell
        /// which stage rejected the value.
        /// </summary>
        [Description("OrganisationID must be present and greater than zero")]
        InvalidOrganisationID = -10,
        [Description("Organisation not recognised/found")]
        InvalidOrganisation = -11,
        [Description("Invalid Organisation or not related to this Customer")]
        InvalidOrganisationOrNotThisCustomer = -12,
        /// <summary>
        /// Learner id codes jump from -12 to -20. InvalidLearner (-21) and LearnerNotFound (-313)
        /// carry close wording but are distinct values, so code that compares results by value
        /// treats them as different outcomes.
        /// </summary>
        [Description("Invalid Learner ID")]
        InvalidLearnerID = -20,
        [Description("Learner not recognised/found")]
        InvalidLearner = -21,
        /// <summary>
        /// LocationLengthExceeded sits alone at -28, apart from the other length-exceeded codes,
        /// which run from -282 to -288.
        /// </summary>
        [Description("Location length exceeded")]
        LocationLengthExceeded = -28,
        /// <summary>
        /// -30 to -33 follow the organisation pattern for standards: the id must be above zero
        /// (-30), must exist (-31), must be assigned to the organisation (-32), and must not be
        /// archived (-33).
        /// </summary>
        [Description("Standard ID must be present and greater than zero")]
        InvalidStandardID = -30,        
        [Description("Standard not recognised/found")]
        InvalidStandard = -31,      
        [Description("Standard not assigned to organisation")]
        InvalidOrganisationStandard = -32,
        [Description("Specified Learning Aim has been archived")]
        ArchivedStandard = -33,      
        /// <summary>
        /// -40 to -43 repeat that pattern for units, adding a link to a standard (-42) and a
        /// duplicate-assignment case (-43). IDLessThanZero (-44) is a general sign check that names
        /// no entity.
        /// </summary>
        [Description("UnitID must be present")]
        InvalidUnitID = -40,      
        [Description("Unit not recognised/found")]
        InvalidUnit = -41,
        [Description("Unit must be associated with specified standard")]
        InvalidUnitStandard = -42,
        [Description("Unit already assigned to learner")]
        InvalidLearnerUnit = -43,
        [Description("ID supplied is less than zero")]
        IDLessThanZero = -44,
        /// <summary>
        /// From InvalidToken (-45) the values run one step apart down to -208. A new code added
        /// here must take a value no other member uses, because C# accepts duplicate values in an
        /// enum without a warning.
        /// </summary>
        [Description("Invalid token supplied")]
        InvalidToken = -45,
        /// <summary>
        /// The message names the exact header to send. If the header name changes, this text must
        /// change with it, or clients will be pointed at a header the request no longer reads.
        /// </summary>
        [Description("No Customer Token supplied in X-CustomerToken header")]
        NoCustomerToken = -46,
        [Description("Invalid Customer token supplied")]
        InvalidCustomerToken = -47,
        [Description("No Search parameters were provided")]
        NoSearchParameters = -48,
        /// <summary>
        /// The two paging codes separate a bad page size (-49) from a bad page number (-50), so a
        /// caller can report which of the two query values failed.
        /// </summary>
        [Description("Invalid page size")]
        InvalidPageSize = -49,
        [Description("Invalid page number")]
        InvalidPageNumber = -50,
        [Description("No valid body object supplied")]
        NoBody = -51,
        [Description("Invalid assignment level")]
        InvalidAssignLevel = -52,
        [Description("Invalid role type")]
        InvalidRoleType = -53,
        /// <summary>
        /// NoFirstName (-54) and MissingFirstName (-76) carry nearly the same message under
        /// different values. The same holds for NoLastName (-55) and MissingLastName (-77). Callers
        /// that switch on the value must handle both members of each pair.
        /// </summary>
        [Description("No First Name")]
        NoFirstName = -54,
        [Description("No Last Name")]
        NoLastName = -55,
        [Description("Invalid Default Assessor")]
        InvalidDefaultAssessor = -56,
        [Description("Invalid Placement")]
        InvalidPlacement = -57,
        [Description("Invalid Classroom")]
        InvalidClassroom = -58,
        [Description("Invalid Provider")]
        InvalidProvider = -59,
        [Description("Invalid Employer")]
        InvalidEmployer = -60,
        [Description("Invalid Scheduled Date")]
        InvalidScheduledDate = -61,
        [Description("Invalid End Time")]
        InvalidEndTime = -62,
        [Description("Invalid User ID")]
        InvalidUserID = -63,
        /// <summary>
        /// -64 to -70 each name one required header in their message, one code per header. A
        /// request missing several headers can only be reported with one of them at a time.
        /// </summary>
        [Description("Missing Email header X-Email")]
        MissingEmail = -64,
        [Description("Missing Password header X-Password")]
        MissingPassword = -65,
        [Description("Invalid credentials")]
        InvalidCredentials = -66,
        [Description("Missing Token header X-TokenID")]
        MissingToken = -67,
        [Description("Missing username header X-Username")]
        MissingUsername = -68,
        [Description("Missing keychain token X-KeychainToken")]
        MissingKeychainToken = -69,
        [Description("Missing user id header X-UserID")]
        MissingUserID = -70,
        /// <summary>
        /// -71 to -73 describe the state of an account that was found or looked up: protected,
        /// locked or absent. UserArchived (-315) is a separate later code for another account
        /// state.
        /// </summary>
        [Description("User is keychain protected")]
        KeychainProtected = -71,
        [Description("User is locked")]
        UserLocked = -72,
        [Description("User not found")]
        UserNotFound = -73,
        [Description("No Learning Aim was supplied")]
        NoLearningAim = -74,
        [Description("No Unit was supplied")]
        NoUnit = -75,
        [Description("Missing First Name")]
        MissingFirstName = -76,
        [Description("Missing Last Name")]
        MissingLastName = -77,
        [Description("Missing default assessor id")]
        MissingDefaultAssessorID = -78,
        [Description("Missing classroom id")]
        MissingClassroomID = -79,
        [Description("Missing placement id")]
        MissingPlacementID = -80,
        [Description("Missing learner id")]
        MissingLearnerID = -81,
        [Description("Missing assessor id")]
        MissingAssessorID = -82,
        [Description("Missing End Time")]
        MissingEndTime = -83,
        [Description("Missing Scheduled For")]
        MissingScheduledFor = -84,
        [Description("Invalid status for learning aim")]
        InvalidLearningAimStatus = -85,
        [Description("Missing Organisation ID")]
        MissingOrganisationID = -86,
        [Description("Invalid Assessor ID")]
        InvalidAssessorID = -87,
        [Description("Missing Name")]
        MissingName = -88,
        [Description("Invalid Evidence ID")]
        InvalidEvidenceID = -89,
        /// <summary>
        /// -90 to -103 cover file and evidence handling: lookup, rename, removal, name collision,
        /// thumbnail creation, size limits and media types. FileTooLarge (-97) refers to a
        /// per-organisation limit, while RequestTooLarge (-98) refers to a maximum limit on the
        /// request.
        /// </summary>
        [Description("File not recognised/found")]
        MissingFile = -90,
        [Description("Failed to rename file")]
        FailedToUpdateFileName = -91,
        [Description("Failed to remove file")]
        CouldNotRemoveFile = -92,
        [Description("Evidence record not recognised/found")]
        EvidenceRecordNotFound = -93,
        [Description("Invalid Attachment ID")]
        InvalidAttachmentID = -94,
        [Description("A file with this name already exists")]
        FileNameCollision = -95,
        [Description("Failed to create an image thumbnail")]
        CreateThumbnailFailed = -96,
        [Description("File size exceeds the organisation file size limit")]
        FileTooLarge = -97,
        [Description("Request exceeds maximum limit")]
        RequestTooLarge = -98,
        /// <summary>
        /// LengthRequired is distinct from RequestTooLarge: the first means no content length was
        /// given, the second means the request exceeds the maximum limit.
        /// </summary>
        [Description("Content Length required")]
        LengthRequired = -99,
        [Description("Request contains files with an unsupported media type")]
        InvalidMimeTypeContent = -100,
        [Description("Invalid MIME Type")]
        InvalidMimeType = -101,
        [Description("Invalid evidence type")]
        InvalidEvidenceType = -102,
        [Description("Missing Attachment Object ID")]
        MissingAttachmentID = -103,
        [Description("Missing Facebook Token")]
        MissingFacebookToken = -104,
        [Description("Attachment object ID not associated with user")]
        NotAssociatedWithLearner = -105,
        [Description("Invalid object state: Cannot attach evidence")]
        CannotAttachEvidence = -106,
        [Description("Missing object part ID")]
        MissingObjectPartID = -107,
        [Description("Invalid object part ID")]
        InvalidObjectPartID = -108,
        /// <summary>
        /// InvalidHeaderCombo covers headers that are each present but not accepted together,
        /// unlike the Missing codes above, which each report one absent header.
        /// </summary>
        [Description("Invalid header combination")]
        InvalidHeaderCombo = -109,
        [Description("Missing evidence type header")]
        MissingEvidenceType = -110,
        [Description("Failed to determine the evidence path")]
        FailedToGetEvidencePath = -111,
        [Description("Missing authentication header")]
        MissingAuthenticationHeader = -112,
        [Description("No description for support ticket")]
        NoSupportTicketDescription = -113,
        [Description("No contact information for support ticket")]
        NoSupportTicketContactInfo = -114,
        [Description("No support ticket found for ticket number")]
        UnknownSupportTicket = -115,
        [Description("Missing visit location")]
        MissingLocation = -116,
        [Description("Invalid visit id")]
        InvalidVisitID = -117,
        [Description("Missing device header")]
        MissingDeviceID = -118,
        [Description("Invalid search parameter value")]
        InvalidSearchParameter = -119,
        [Description("Missing completion message")]
        MissingCompletionMessage = -120,
        [Description("Missing visit id")]
        MissingVisitID = -121,
        [Description("Missing date from")]
        MissingDateFrom = -122,
        [Description("Missing date to")]
        MissingDateTo = -123,
        [Description("Missing visit type")]
        MissingVisitType = -124,
        [Description("Dates are invalid")]
        InvalidDateRanges = -125,
        [Description("Not enough credits")]
        NotEnoughCredits = -126,
        [Description("Too many requests")]
        TooManyRequests = -127,
        /// <summary>
        /// -128 to -135 report absent values and -136 to -142 report present but invalid ones,
        /// paired in the same order: deadline -128/-136, report assessor -129/-137, author
        /// -130/-138, title -131/-139, start on -133/-140, created on -134/-141, method -135/-142.
        /// MissingStarted (-132) has no invalid partner.
        /// </summary>
        [Description("Missing deadline")]
        MissingDeadline = -128,
        [Description("Missing report assessor id")]
        MissingReportAssessorID = -129,
        [Description("Missing author id")]
        MissingAuthorID = -130,
        [Description("Missing title")]
        MissingTitle = -131,
        [Description("Missing started")]
        MissingStarted = -132,
        [Description("Missing start on")]
        MissingStartOn = -133,
        [Description("Missing created on")]
        MissingCreatedOn = -134,
        [Description("Missing method id")]
        MissingMethodID = -135,
        [Description("Invalid deadline")]
        InvalidDeadline = -136,
        [Description("Invalid report assessor id")]
        InvalidReportAssessorID = -137,
        [Description("Invalid author id")]
        InvalidAuthorID = -138,
        [Description("Invalid title")]
        InvalidTitle = -139,
        [Description("Invalid start on")]
        InvalidStartOn = -140,
        [Description("Invalid created on")]
        InvalidCreatedOn = -141,
        [Description("Invalid method id")]
        InvalidMethodID = -142,
        [Description("Missing status")]
        MissingStatus = -143,
        [Description("Invalid mobile id")]
        InvalidMobileID = -144,
        [Description("Cannot validate id")]
        CannotValidateMethod = -145,
        [Description("Invalid secondary method")]
        InvalidSecondaryMethod = -146,
        [Description("Missing assessment section")]
        MissingAssessmentSection = -147,
        [Description("Missing criteria")]
        MissingCriteria = -148,
        [Description("Cannot validate criteria")]
        CannotValidateCriteria = -149,
        [Description("Invalid status")]
        InvalidStatus = -150,
        [Description("Invalid criteria")]
        InvalidCriteria = -151,
        [Description("Missing mobile ID")]
        MissingMobileID = -152,
        [Description("Invalid assessment plan task ID")]
        InvalidPlanTaskID = -153,
        /// <summary>
        /// The insert-failure codes here (-154, -157 to -160, -162) report a failed write, not bad
        /// input, so a caller can keep them apart from the validation codes around them.
        /// </summary>
        [Description("Assessment failed to insert")]
        AssessmentInsertFailed = -154,
        [Description("Invalid assessment type")]
        InvalidAssessmentType = -155,
        [Description("Cannot attach section to this assessment")]
        SectionForbiddenForAssessmentType = -156,
        [Description("Assessment section failed to insert")]
        AssessmentSectionInsertFailed = -157,
        [Description("Document version failed to insert")]
        DocumentVersionInsertFailed = -158,
        [Description("Assessment section comment failed to insert")]
        SectionCommentInsertFailed = -159,
        [Description("Message failed to insert")]
        MessageInsertFailed = -160,
        [Description("Invalid written question")]
        InvalidWrittenQuestion = -161,
        [Description("Failed to insert written question answer")]
        QuestionAnswerInsertFailed = -162,
        [Description("Cannot attach signature")]
        CannotAttachSignature = -163,
        [Description("Missing form id")]
        MissingFormID = -164,
        [Description("Missing assessment type")]
        MissingAssessmentType = -165,
        /// <summary>
        /// Conflict codes come in pairs: one for placing an object into conflict and one for
        /// finding it already in conflict. Assessments use -166 and -191, assessment plans -204 and
        /// -203, reviews -260 and -259, and NotInConflict (-215) covers the opposite state.
        /// </summary>
        [Description("Assessment placed in conflict")]
        ConflictingAssessment = -166,
        [Description("Missing object id")]
        MissingObjectID = -167,
        [Description("Missing to user id")]
        MissingToUserID = -168,
        [Description("Missing from user id")]
        MissingFromUserID = -169,
        [Description("Missing from user name")]
        MissingFromUserName = -170,
        [Description("Missing subject")]
        MissingSubject = -171,
        [Description("Missing content")]
        MissingContent = -172,
        [Description("Missing category id")]
        MissingCategoryID = -173,
        [Description("Missing category")]
        MissingCategory = -174,
        [Description("Missing sent on")]
        MissingSentOn = -175,
        /// <summary>
        /// MissingUserIDDV (-176) and MissingUserIDC (-181) share the missing-user-id wording and
        /// differ only in the object named in their messages. ObjectMissingUserID (-255) is a
        /// broader later code.
        /// </summary>
        [Description("Missing user id in document version")]
        MissingUserIDDV = -176,
        [Description("Invalid from user id")]
        InvalidFromUserID = -177,
        [Description("Invalid to user id")]
        InvalidToUserID = -178,
        /// <summary>
        /// The two signature codes name the field in the message text (AssessorSignature,
        /// LearnerSignature), so the text shows which base64 image failed. InvalidEmployerSignature
        /// (-267) is the matching code for the third signer.
        /// </summary>
        [Description("Base 64 signature is not a valid image: AssessorSignature")]
        InvalidAssessorSignature = -179,
        [Description("Base 64 signature is not a valid image: LearnerSignature")]
        InvalidLearnerSignature = -180,
        [Description("Missing user id in comment")]
        MissingUserIDC = -181,
        [Description("Invalid form id")]
        InvalidFormID = -182,
        [Description("Invalid written question answer")]
        InvalidWrittenQuestionAnswer = -183,
        [Description("Failed to update written question answer")]
        UpdateWrittenQuestionAnswerFailed = -184,
        [Description("Invalid document version")]
        InvalidDocumentVersion = -185,
        [Description("Failed to update document version")]
        UpdateDocumentVersionFailed = -186,
        [Description("Invalid message")]
        InvalidMessage = -187,
        [Description("Failed to update message")]
        UpdateMessageFailed = -188,
        [Description("Invalid comment")]
        InvalidComment = -189,
        [Description("Failed to update comment")]
        UpdateCommentFailed = -190,
        [Description("Assessment already in conflict")]
        AssessmentInConflict = -191,
        [Description("Assessment snapshot is unavailable for given AssessmentID and DeviceID")]
        UnavailableAssessmentSnapshot = -192,
        [Description("Resource id in body does not match the resource being accessed")]
        MismatchedResourceIdentifiers = -193,
        [Description("Assessment plan not inserted")]
        AssessmentPlanInsertFailed = -194,
        [Description("Assessment plan task not inserted")]
        AssessmentPlanTaskInsertFailed = -195,
        [Description("Assessment plan not updated")]
        AssessmentPlanUpdateFailed = -196,
        [Description("Assessment plan task not updated")]
        AssessmentPlanTaskUpdateFailed = -197,
        /// <summary>
        /// DuplicateDeviceMobileID reports a resource already uploaded from a device, which lets a
        /// repeated upload be told apart from a failed insert.
        /// </summary>
        [Description("Resource already uploaded from device")]
        DuplicateDeviceMobileID = -198,
        [Description("Failed to insert visit")]
        InsertVisitFailed = -199,
        [Description("Invalid mode id")]
        InvalidModeID = -200,
        [Description("Invalid task type id")]
        InvalidTaskTypeID = -201,
        [Description("Assessment plan snapshot unavailable for given PlanID and DeviceID")]
        UnavailableAssessmentPlanSnapshot = -202,
        [Description("Assessment plan already in conflict")]
        AssessmentPlanInConflict = -203,
        [Description("Assessment plan placed in conflict")]
        ConflictingAssessmentPlan = -204,
        [Description("Invalid method category for assessment plan task")]
        InvalidMethodCategoryTask = -205,
        [Description("Invalid method setting for assessment plan task")]
        InvalidMethodSettingTask = -206,
        [Description("Missing task description")]
        MissingTaskDescription = -207,
        [Description("Invalid assessment data")]
        InvalidAssessmentData = -208,
        /// <summary>
        /// No member holds -209: the value above is -208 and this one is -210. So
        /// (WebApiResults)(-209) is unnamed, Enum.IsDefined returns false for it, and no
        /// description can be found.
        /// </summary>
        [Description("Failed to update visit")]
        UpdateVisitFailed = -210,
        [Description("Invalid visit type")]
        InvalidVisitType = -211,
        [Description("Invalid next planned visit")]
        InvalidNextPlannedVisit = -212,
        [Description("Failed to update assessment")]
        UpdateAssessmentFailed = -213,
        [Description("Invalid signatures")]
        InvalidSignatures = -214,
        [Description("Object not in conflict")]
        NotInConflict = -215,
        [Description("Invalid assessment id")]
        InvalidAssessmentID = -216,
        [Description("Failed to insert evidence record")]
        FailedToInsertEvidenceRecord = -217,
        [Description("Failed to upload evidence")]
        FailedToUpload = -218,
        [Description("Missing mode id")]
        MissingModeID = -219,
        [Description("Missing assessment plan on")]
        MissingAssessmentPlanOn = -220,
        [Description("Missing next assessment plan on")]
        MissingNextAssessmentPlanOn = -221,
        [Description("Missing type")]
        MissingType = -222,
        /// <summary>
        /// -223 to -232 report data-record write failures in a fixed order: field data
        /// insert/update (-223/-224), column data insert/update (-225/-226), field data item
        /// insert/update/delete (-227 to -229), column data item insert/update/delete (-230 to
        /// -232).
        /// </summary>
        [Description("Failed to insert field data record")]
        FieldDataInsertFailed = -223,
        [Description("Failed to update field data record")]
        FieldDataUpdateFailed = -224,
        [Description("Failed to insert column data record")]
        ColumnDataInsertFailed = -225,
        [Description("Failed to update column data record")]
        ColumnDataUpdateFailed = -226,
        [Description("Failed to insert field data item record")]
        FieldDataItemInsertFailed = -227,
        [Description("Failed to update field data item record")]
        FieldDataItemUpdateFailed = -228,
        [Description("Failed to delete field data item record")]
        FieldDataItemDeleteFailed = -229,
        [Description("Failed to insert column data item record")]
        ColumnDataItemInsertFailed = -230,
        [Description("Failed to update column data item record")]
        ColumnDataItemUpdateFailed = -231,
        [Description("Failed to delete column data item record")]
        ColumnDataItemDeleteFailed = -232,
        [Description("Missing use html editor")]
        MissingUseHtmlEditor = -233,
        [Description("Missing started by")]
        MissingStartedBy = -234,
        [Description("Missing description")]
        MissingDescription = -235,
        /// <summary>
        /// InvalidAssessmentTemplateID (-236) and InvalidAssessmentTemplateId (-801) differ only in
        /// the case of the final letter. C# is case-sensitive, so both compile as separate members
        /// with different values, and case-insensitive name parsing could match either one.
        /// </summary>
        [Description("Invalid assessment template id")]
        InvalidAssessmentTemplateID = -236,
        [Description("Missing mobile data id")]
        MissingMobileDataID = -237,
        [Description("Invalid assessment section")]
        InvalidAssessmentSection = -238,
        [Description("Missing due on")]
        MissingDueOn = -239,
        [Description("Failed to create user task")]
        CreateTaskFailed = -240,
        [Description("Missing row position")]
        MissingRowPosition = -241,
        [Description("Invalid Assessment Plan ID")]
        InvalidAssessmentPlanID = -242,
        [Description("Missing data item id")]
        MissingDataItemID = -243,
        [Description("Failed to delete assessment plan task")]
        AssessmentPlanTaskDeleteFailed = -244,
        [Description("Cannot upload multiple files")]
        CannotUploadMultipleFiles = -245,
        [Description("Failed to delete evidence")]
        EvidenceDeleteFailed = -246,
        [Description("Invalid CDM Field ID (Field does not exist or not attached to form on object)")]
        InvalidCDMFieldID = -247,
        [Description("Invalid CDM Column ID (Column does not exist or not attached to form on object)")]
        InvalidCDMColumnID = -248,
        [Description("Failed to remove draft visit")]
        DeleteVisitFailed = -249,
        /// <summary>
        /// InternalServerError sits inside the numbered run at -250 rather than in a band of its
        /// own, so a sign or range test cannot tell it apart from validation codes.
        /// </summary>
        [Description("Internal Server Error")]
        InternalServerError = -250,
        [Description("'StartedBy' value of Plan Task is not valid")]
        InvalidPlanTaskStartedByValue = -251,
        [Description("Missing question id")]
        MissingQuestionID = -252,
        [Description("Invalid review id")]
        InvalidReviewID = -253,
        [Description("Failed to get form data")]
        GetFormDataFailed = -254,
        [Description("Missing user id in object or child object")]
        ObjectMissingUserID = -255,
        [Description("Invalid employer id")]
        InvalidEmployerID = -256,
        [Description("Visit is mandatory")]
        MissingVisit = -257,
        [Description("Invalid visit users")]
        InvalidVisitUsers = -258,
        [Description("Review already in conflict")]
        ReviewAlreadyInConflict = -259,
        [Description("Review placed in conflict")]
        ReviewPlacedInConflict = -260,
        [Description("Missing review units")]
        MissingReviewUnits = -261,
        [Description("Invalid review unit")]
        InvalidReviewUnit = -262,
        [Description("Cannot insert duplicate review unit")]
        DuplicateReviewUnit = -263,
        [Description("Missing learner signed on")]
        MissingLearnerSignedOn = -264,
        [Description("Missing assessor signed on")]
        MissingAssessorSignedOn = -265,
        [Description("Missing employer signed on")]
        MissingEmployerSignedOn = -266,
        [Description("Invalid employer signature")]
        InvalidEmployerSignature = -267,
        /// <summary>
        /// -268 to -275 mirror the -223 to -232 write-failure band as Missing/Invalid pairs for
        /// field data, column data, field data item and column data item ids, in that order.
        /// </summary>
        [Description("Missing field data id")]
        MissingFieldDataID = -268,
        [Description("Invalid field data id")]
        InvalidFieldDataID = -269,
        [Description("Missing column data id")]
        MissingColumnDataID = -270,
        [Description("Invalid column data id")]
        InvalidColumnDataID = -271,
        [Description("Missing field data item id")]
        MissingFieldDataItemID = -272,
        [Description("Invalid field data item id")]
        InvalidFieldDataItemID = -273,
        [Description("Missing column data item id")]
        MissingColumnDataItemID = -274,
        [Description("Invalid column data item id")]
        InvalidColumnDataItemID = -275,
        [Description("Invalid custom form id")]
        InvalidCustomFormID = -276,
        [Description("Invalid custom form control id")]
        InvalidControlID = -277,
        [Description("Missing custom form control data")]
        MissingControlData = -278,
        [Description("Invalid custom form control data")]
        InvalidControlData = -279,
        [Description("Invalid custom form control data items")]
        InvalidControlDataItems = -280,
        [Description("Missing message id")]
        MissingMessageID = -281,
        /// <summary>
        /// -282 to -288 are length limits for individual text values. The limits themselves do not
        /// appear in any message, unlike the numeric bounds in the -701 band.
        /// </summary>
        [Description("Learner name length exceeded")]
        LearnerNameLengthExceeded = -282,
        [Description("Assessor name length exceeded")]
        AssessorNameLengthExceeded = -283,
        [Description("Trainee name length exceeded")]
        TraineeNameLengthExceeded = -284,
        [Description("Ref length exceeded")]
        RefLengthExceeded = -285,
        [Description("Title length exceeded")]
        TitleLengthExceeded = -286,
        [Description("UnitID length exceeded")]
        UnitIDLengthExceeded = -287,
        [Description("Grade length exceeded")]
        GradeLengthExceeded = -288,
        [Description("Invalid learner status")]
        InvalidLearnerStatus = -289,
        [Description("Invalid outcome ID")]
        InvalidOutcomeID = -290,
        [Description("Invalid assessment plan template ID")]
        InvalidAssessmentPlanTemplateID = -291,        
        [Description("Invalid learning aim")]
        InvalidLearningAim = -292,
        [Description("Invalid unit summary")]
        InvalidUnitSummary = -293,
        [Description("Invalid framework template")]
        InvalidFrameworkTemplate = -294,
        [Description("User's licence commited")]
        UserCommitted = -295,
        [Description("Failed to get navigation data")]
        GetNavigationDataFailed = -296,        
        [Description("Failed to update user status data")]
        UpdateUserStatusFailed = -297,
        [Description("Failed to retrieve timesheet data")]
        GetTrainingActivitiesFailed = -298,
        [Description("Failed to retrieve timesheet data by id")]
        GetTrainingActivitiesByIdFailed = -299,
        [Description("Failed to retrieve training categories by organisation id")]
        GetTrainingCategoriesFailed = -300,
        [Description("Failed to create new Activity")]
        CreateActivityFailed = -301,
        [Description("Create event failed")]
        CreateEventFailed = -302,
        [Description("Failed to retrieve standard ids")]
        GetStandardIdsFailed = -303,
        [Description("Failed to retrieve rating template id")]
        RatingTemplateIdNotFound = -304,
        [Description("Failed to retrieve remote ip address")]
        MissingRemoteIPAddress = -305,
        [Description("Cannot use learning hub")]
        CannotUseLearningHub = -306,
        [Description("Invalid task action id")]
        InvalidTaskActionId = -307,
        [Description("Standard json conversion failed")]
        StandardConversionFailed = -308,
        [Description("Missing Azure Token")]
        MissingAzureToken = -309,
        [Description("Unable to recache user")]
        UnableRecacheUser = -310,
        [Description("Unable to find associated standards")]
        StandardsNotFound = -311,
        [Description("Classroom not found")]
        ClassroomNotFound = -312,
        [Description("Learner not found")]
        LearnerNotFound = -313,
        [Description("Feature not enabled")]
        FeatureNotEnabled = -314,
        [Description("User is archived")]
        UserArchived = -315,
        /// <summary>
        /// -316 to -329 cover registers and register sessions, again in opposed pairs: already
        /// registered/not registered (-317/-318, -325/-326) and already archived/not archived
        /// (-319/-320).
        /// </summary>
        [Description("Invalid register attendee")]
        InvalidRegisterAttendee = -316,
        [Description("Register attendee already registered")]
        RegisterAttendeeAlreadyRegistered = -317,
        [Description("Register attendee not registered")]
        RegisterAttendeeNotRegistered = -318,
        [Description("Register already archived")]
        RegisterAlreadyArchived = -319,
        [Description("Register not archived")]
        RegisterNotArchived = -320,
        [Description("Register cannot be deleted")]
        RegisterCannotBeDeleted = -321,
        [Description("Invalid assigned to")]
        InvalidAssignedTo = -322,
        [Description("Invalid Register Session")]
        InvalidRegisterSession = -323,
        [Description("Invalid register session attendee")]
        InvalidRegisterSessionAttendee = -324,
        [Description("Register session attendee already registered")]
        RegisterSessionAttendeeAlreadyRegistered = -325,
        [Description("Register session attendee not registered")]
        RegisterSessionAttendeeNotRegistered = -326,
        [Description("Register session cannot be deleted")]
        RegisterSessionCannotBeDeleted = -327,
        [Description("Invalid created by")]
        InvalidCreatedBy = -328,
        [Description("Invalid register")]
        InvalidRegister = -329,
        [Description("Timesheets not in use")]
        TimesheetsNotInUse = -330,
        [Description("Not recording time spent off-the-job")]
        NotRecordingOTJ = -331,
        /// <summary>
        /// -332 to -342 each reject one contact or identity field, such as name, email, MISID or an
        /// address, so each field has its own code.
        /// </summary>
        [Description("Invalid name")]
        InvalidName = -332,
        [Description("Invalid email")]
        InvalidEmail = -333,
        [Description("Invalid MISID")]
        InvalidMISID = -334,
        [Description("Invalid first name")]
        InvalidFirstName = -335,
        [Description("Invalid last name")]
        InvalidLastName = -336,
        [Description("Invalid company name")]
        InvalidCompanyName = -337,
        [Description("Invalid mobile number")]
        InvalidMobileNumber = -338,
        [Description("Invalid telephone number")]
        InvalidTelephoneNumber = -339,
        [Description("Invalid web site")]
        InvalidWebSite = -340,
        [Description("Invalid work address")]
        InvalidWorkAddress = -341,
        [Description("Invalid home address")]
        InvalidHomeAddress = -342,
        /// <summary>
        /// The two centre-deletion codes close the contiguous run at -344. The next member jumps to
        /// -401, so nothing in -345 to -400 has a name.
        /// </summary>
        [Description("Centre deletion - Invalid permission")]
        CentreDeletionInvalidPermission = -343,
        [Description("Centre deletion - Cannot remove from queue")]
        CentreDeletionCannotRemoveFromQueue = -344,

        /// <summary>
        /// The four codes -401, -403, -503 and -603 stand alone, each separated by large unused
        /// ranges, so a test of the form value between -1 and -344 does not include them.
        /// </summary>
        [Description("Unauthorised - token is not valid")]
        TokenIsNotValid = -401,
        [Description("RPL is not enabled for this client")]
        RPLIsNotEnabledForThisClient = -403,
        [Description("Integration feature is not available")]
        IntegrationFeatureIsNotAvailable = -503,
        [Description("SAML is not enabled for this client")]
        SMALIsNotEnabledForThisClient = -603,
        /// <summary>
        /// -701 and -703 to -711 form a band with no member at -702. The bounds in these messages
        /// are inclusive and appear only in the message strings, so nothing in the enum enforces
        /// them. For example, a contracted-hours value of 0 or 32001 falls outside the stated 1 to
        /// 32000.
        /// </summary>
        [Description("Total Contracted Hours: must be a whole number between 1 and 32000 (inclusive)")]
        InvalidContractedHours = -701,
        [Description("Target Off-The-Job (%:) must be a whole number between 20 and 100 (inclusive)")]
        InvalidOffTheJob = -703,
        /// <summary>
        /// Duration, ContractedHoursPerWeek, MinimumHoursPerWeek and LeaveEntitlement carry no
        /// Invalid or Missing prefix, unlike the members around them, so the member name alone does
        /// not show that each reports an out-of-range value.
        /// </summary>
        [Description("Duration must be a whole number between 1 and 999 (inclusive)")]
        Duration = -704,
        [Description("Contracted hours per week must be a whole number between 1 and 168 (inclusive)")]
        ContractedHoursPerWeek = -705,
        [Description("Minimum hours per week must be a number between 6 and 168 (inclusive)")]
        MinimumHoursPerWeek = -706,
        /// <summary>
        /// This rule combines a fixed range with a cross-field test. For example, a leave
        /// entitlement of 6 with a duration of 5 lies within 5.6 to 52 but is not less than the
        /// duration, so the rule fails.
        /// </summary>
        [Description("Leave entitlement must be a number between 5.6 and 52 (inclusive) and less than duration")]
        LeaveEntitlement = -707,
        [Description("No off-the-job data available as yet")]
        NoOffTheJobData = -708,
        /// <summary>
        /// SomeValueAreNull names the same four values as -704 to -707, so a null in any of them
        /// produces this one code rather than that value's range code.
        /// </summary>
        [Description("MinimumHoursPerWeek, ContractedHoursPerWeek, LeaveEntitlement or Duration can't be null")]
        SomeValueAreNull = -709,
        /// <summary>
        /// LegacyOTJ (-710) and PlannedOTJ (-711) mark the two kinds of record that separate
        /// endpoints accept, each rejecting the kind it does not handle.
        /// </summary>
        [Description("This endpoint can only be used to update Legacy OTJ")]
        LegacyOTJ = -710,
        [Description("This endpoint can only be used to update Planned OTJ")]
        PlannedOTJ = -711,
        /// <summary>
        /// -801 to -814 run without gaps. The three eligibility rules (-803 to -805) are numbered
        /// in their messages, so the message shows which rule failed.
        /// </summary>
        [Description("Assessment Template - invalid assessment template id")]
        InvalidAssessmentTemplateId = -801,
        [Description("Assessment Template - template already assigned")]
        AssessmentTemplateAreadyAssigned = -802,
        [Description("Assessment Template - failed Eligibility rule 1: user main learning aim must not be subjected to BTEC wrokflow restrictions")]
        AssessmentTemplateFailedEligibilityRule1 = -803,
        [Description("Assessment Template - failed Eligibility rule 2: user classroom method must match the template assessment method")]
        AssessmentTemplateFailedEligibilityRule2 = -804,
        [Description("Assessment Template - failed Eligibility rule 3: one or more user learning aims must match the template aims")]
        AssessmentTemplateFailedEligibilityRule3 = -805,
        /// <summary>
        /// -806 to -810 cover grading: a grading-not-allowed setting, a grade below zero, a grade
        /// unknown to the organisation, a grade unknown to the assessment, and a mandatory grade
        /// left empty.
        /// </summary>
        [Description("Organisation does not allow grading")]
        GradingNotAllowed = -806,
        [Description("Invalid grade - less than zero")]
        GradeIDLessThanZero = -807,
        [Description("Invalid grade - not found in organisation")]
        InvalidGradeOrganisation = -808,
        [Description("Invalid grade - not found in assessment grades")]
        InvalidGradeAssessmentGrade = -809,
        [Description("Mandatory grade is missing")]
        MandatoryGradeMissing = -810,
        [Description("Assessor has no access to the user")]
        AssessorHasNoAccessToUser = -811,
        [Description("Assessment cannot be started by user due to assessment method restrictions")]
        UserCannotStartAssessment = -812,
        [Description("Assessor is not allowed to sign on behalf of the user")]
        AssessorNotAllowedToSignOnBehalfOfUser = -813,
        /// <summary>
        /// This is the last member. A member added after it without an explicit value would get
        /// -814 + 1 = -813, the same as AssessorNotAllowedToSignOnBehalfOfUser. C# accepts such
        /// duplicates, and Enum.GetName may then return either name for -813.
        /// </summary>
        [Description("User tracking type is not compatible with the operation")]
        IncompatibleTrackingType = -814,
    }
}
