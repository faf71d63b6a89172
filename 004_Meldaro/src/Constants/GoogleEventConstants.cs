/*
 * Defines public string constants that give fixed names to app lifecycle changes, login and
 * navigation steps, sync and upload failures, and button presses on the evidence, assessor,
 * assessment, review, plan and learner screens. The class holds no state and has no methods, so
 * its whole contract is the exact text of each value. Most values are the identifier with its
 * underscores removed and its casing kept, but several depart from that pattern, and two pairs of
 * identifiers share one value. Because the members are const, each value is compiled into every
 * assembly that uses it, so changing a value only reaches those callers once they are rebuilt.
 */
namespace Meldaro.Constants
{
    /// <summary>
    /// Declared static, so it cannot be instantiated, and each member is reached through the class
    /// name. For example, GoogleEventConstants.App_Start yields "AppStart". Const members are
    /// implicitly static, so no instance would be needed even if the class were not static.
    /// </summary>
    public static class GoogleEventConstants
    {
        /// <summary>
        /// The lifecycle names show the usual mapping: drop the underscores and keep the casing.
        /// App_To_Background becomes "AppToBackground". A new constant that follows this mapping
        /// can be found in logged data by the same words as in code.
        /// </summary>
        public const string App_Start = "AppStart";
        public const string App_To_Background = "AppToBackground";
        public const string App_To_Foreground = "AppToForeground";

        //Login
        public const string Login_Offline = "LoginOffline";
        /// <summary>
        /// Each login route has its own value: "LoginOffline", "LoginUsingUsername" and
        /// "LoginUsingKeychain". These differ from the later Login_*_Button_Pressed constants,
        /// which end in "ButtonPressed", so a press and the login it leads to are separate strings.
        /// </summary>
        public const string Login_Using_Username = "LoginUsingUsername";
        public const string Login_Using_Keychain = "LoginUsingKeychain";

        /// <summary>
        /// Acronyms stay upper case inside the value. Navigate_To_MFA_Code maps to
        /// "NavigateToMFACode", not "NavigateToMfaCode", and string comparison in .NET is case
        /// sensitive by default.
        /// </summary>
        public const string Navigate_To_Assessor_Dashboard = "NavigateToAssessorDashboard";
        public const string Navigate_To_Learner_Dashboard = "NavigateToLearnerDashboard";
        public const string Navigate_To_Keychain = "NavigateToKeychain";
        public const string Navigate_To_MFA_Code = "NavigateToMFACode";
        public const string Navigate_To_MFA_Error = "NavigateToMFAError";
        /// <summary>
        /// The email code outcomes have values separate from the MFA code outcomes above:
        /// "EmailCodeSuccessful" against "MFACodeSuccessful". Code that groups code-entry results
        /// has to list both families.
        /// </summary>
        public const string Email_Code_Via_Email = "EmailCodeViaEmail";
        public const string MFA_Code_Successful = "MFACodeSuccessful";
        public const string MFA_Code_Failed = "MFACodeFailed";
        public const string Email_Code_Successful = "EmailCodeSuccessful";
        public const string Email_Code_Failed = "EmailCodeFailed";
        /// <summary>
        /// These three login failure values share the prefix "Error" but not the prefix
        /// "ErrorSync". A filter on "ErrorSync" therefore leaves them out, while a filter on
        /// "Error" catches them together with every sync failure below.
        /// </summary>
        public const string Error_Login_Failed = "ErrorLoginFailed";
        public const string Error_Keychain_Login_Failed = "ErrorKeychainLoginFailed";
        public const string Error_Social_Login_Failed = "ErrorSocialLoginFailed";

        /// <summary>
        /// This group has no "Failed" suffix, so its values differ from the similar names further
        /// down. Error_Sync_Learners is "ErrorSyncLearners", while Error_Sync_Learners_Down_Failed
        /// is "ErrorSyncLearnersDownFailed". These are two distinct strings, and neither matches
        /// the other on equality.
        /// </summary>
        public const string Error_Sync_Learners = "ErrorSyncLearners";
        public const string Error_Sync_Centre_Settings = "ErrorSyncCentreSettings";
        public const string Error_Sync_Settings = "ErrorSyncSettings";
        public const string Error_Sync_Classroom = "ErrorSyncClassroom";
        public const string Error_Sync_Method = "ErrorSyncMethod";
        public const string Error_Sync_Assessment_Templates = "ErrorSyncAssessmentTemplates";
        public const string Error_Sync_Standard = "ErrorSyncStandard";
        public const string Error_Sync_Visits = "ErrorSyncVisits";
        /// <summary>
        /// The "Down" entries here still lack the "Failed" suffix. "ErrorSyncVisitsDown" and the
        /// later "ErrorSyncVisitsDownFailed" are separate values, so swapping one identifier for
        /// the other changes the emitted text.
        /// </summary>
        public const string Error_Sync_Assessments_Down = "ErrorSyncAssessmentsDown";
        public const string Error_Sync_Reviews_Down = "ErrorSyncReviewsDown";
        public const string Error_Sync_Plans_Down = "ErrorSyncPlansDown";

        /// <summary>
        /// Session refresh, support sync and the four upload kinds each have their own value. The
        /// upload set covers photo, video, audio and file, which matches the media kinds in the
        /// evidence filter and capture constants further down, apart from file.
        /// </summary>
        public const string Error_Refresh_Session_Failed = "ErrorRefreshSessionFailed";
         public const string Error_Sync_Support_Failed = "ErrorSyncSupportFailed";
        public const string Error_Upload_Photo_Failed = "ErrorUploadPhotoFailed";
        public const string Error_Upload_Video_Failed = "ErrorUploadVideoFailed";
        public const string Error_Upload_Audio_Failed = "ErrorUploadAudioFailed";
        public const string Error_Upload_File_Failed = "ErrorUploadFileFailed";

        /// <summary>
        /// These are the two broadest sync failure values, with no entity named:
        /// "ErrorSyncDownFailed" and "ErrorSyncUpFailed". Both begin with "ErrorSync", so a prefix
        /// filter on that text captures them together with every entity-specific sync failure
        /// except the plan feedback one.
        /// </summary>
        public const string Error_Sync_Down_Failed = "ErrorSyncDownFailed";
        public const string Error_Sync_Up_Failed = "ErrorSyncUpFailed";
        /// <summary>
        /// In this run the direction word "Up" comes straight after the entity, for example
        /// "ErrorSyncAssessmentUpEvidenceFailed". A later run puts "Up" after the evidence word
        /// instead, as in "ErrorSyncAssessmentEvidenceUpFailed". These are different strings, so
        /// the two runs cannot replace each other.
        /// </summary>
        public const string Error_Sync_Assessment_Up_Failed = "ErrorSyncAssessmentUpFailed";
        public const string Error_Sync_Assessment_Up_Feedback_Evidence_Failed = "ErrorSyncAssessmentUpFeedbackEvidenceFailed";
        public const string Error_Sync_Assessment_Up_Criteria_Evidence_Failed = "ErrorSyncAssessmentUpCriteriaEvidenceFailed";
        public const string Error_Sync_Assessment_Up_Evidence_Failed = "ErrorSyncAssessmentUpEvidenceFailed";
        /// <summary>
        /// "Up" comes before "User" here, giving "ErrorSyncUpUserEvidenceFailed".
        /// Error_Sync_User_Evidence_Up_Failed further down is "ErrorSyncUserEvidenceUpFailed", so
        /// the two constants are distinct events even though the words are the same.
        /// </summary>
        public const string Error_Sync_Up_User_Evidence_Failed = "ErrorSyncUpUserEvidenceFailed";
        public const string Error_Sync_Review_Up_Failed = "ErrorSyncReviewUpFailed";
        /// <summary>
        /// The value puts the words in a different order from the identifier. The identifier reads
        /// Review_Up_CDF, but the string is "ErrorSyncReviewCDFUpFailed". Search logged data by the
        /// string, not by the identifier with its underscores removed.
        /// </summary>
        public const string Error_Sync_Review_Up_CDF_Failed = "ErrorSyncReviewCDFUpFailed";
        public const string Error_Sync_Review_Up_Evidence_Failed = "ErrorSyncReviewUpEvidenceFailed";
        /// <summary>
        /// Learner status failures come in several forms: this generic up failure, a down failure,
        /// separate update and clear up failures, and an update failure with no direction. Each has
        /// its own string, so a handler that should react to every learner status failure has to
        /// compare against all five.
        /// </summary>
        public const string Error_Sync_Learner_Status_Up_Failed = "ErrorSyncLearnerStatusUpFailed";
        public const string Error_Sync_Plan_Up_Failed = "ErrorSyncPlanUpFailed";
        public const string Error_Sync_Plan_Up_Evidence_Failed = "ErrorSyncPlanUpEvidenceFailed";
        
        /// <summary>
        /// From here the sync failure names mostly put the direction just before "Failed", as in
        /// "ErrorSyncAssessmentFeedbackDownFailed", rather than straight after the entity as in the
        /// run above.
        /// </summary>
        public const string Error_Sync_Assessment_Feedback_Down_Failed = "ErrorSyncAssessmentFeedbackDownFailed";
        /// <summary>
        /// This is the only sync failure value here that begins "ErrorPlanSync" instead of
        /// "ErrorSync". A prefix match on "ErrorSync" misses it, even though it sits among the sync
        /// failures.
        /// </summary>
        public const string Error_Plan_Sync_Feedback_Down_Failed = "ErrorPlanSyncFeeedbackDownFailed";
        public const string Error_Sync_Plan_Task_Up_Evidence_Failed = "ErrorSyncPlanTaskUpEvidenceFailed";
        public const string Error_Sync_Plan_CDF_Up_Evidence_Failed = "ErrorSyncPlanCDFUpEvidenceFailed";
        public const string Error_Sync_Review_Feedback_Down_Failed = "ErrorSyncReviewFeedbackDownFailed";
        /// <summary>
        /// Pairs with Error_Sync_Review_CDF_Evidence_Up_Failed further down. The values are
        /// "ErrorSyncReviewUpCDFEvidenceFailed" and "ErrorSyncReviewCDFEvidenceUpFailed", which are
        /// distinct strings with the same words in a different order.
        /// </summary>
        public const string Error_Sync_Review_Up_CDF_Evidence_Failed = "ErrorSyncReviewUpCDFEvidenceFailed";
        public const string Error_Sync_Visits_Down_Failed = "ErrorSyncVisitsDownFailed";
        public const string Error_Sync_Written_Questions_Down_Failed = "ErrorSyncWrittenQuestionsDownFailed";
        /// <summary>
        /// Like the early "Down" group, this value has no "Failed" suffix ("ErrorSyncTasksDown"),
        /// as does Error_Sync_Plan_Task_Down. Matching on a "DownFailed" ending skips both.
        /// </summary>
        public const string Error_Sync_Tasks_Down = "ErrorSyncTasksDown";
        public const string Error_Sync_User_Evidence_Up_Failed = "ErrorSyncUserEvidenceUpFailed";
        /// <summary>
        /// This run restates evidence failures with "Up" moved to the end. Assessment, assessment
        /// criteria, review, review CDF, plan, plan CDF and plan task evidence each now have two
        /// values, one from each ordering, and a consumer has to know which ordering the emitting
        /// code used.
        /// </summary>
        public const string Error_Sync_Assessment_Evidence_Up_Failed = "ErrorSyncAssessmentEvidenceUpFailed";
        public const string Error_Sync_Assessment_Criteria_Evidence_Up_Failed = "ErrorSyncAssessmentCriteriaEvidenceUpFailed";
        public const string Error_Sync_Assessment_Feedback_Up_Failed = "ErrorSyncAssessmentFeedbackUpFailed";
        public const string Error_Sync_Review_Evidence_Up_Failed = "ErrorSyncReviewEvidenceUpFailed";
        public const string Error_Sync_Review_CDF_Evidence_Up_Failed = "ErrorSyncReviewCDFEvidenceUpFailed";
        public const string Error_Sync_Plan_Evidence_Up_Failed = "ErrorSyncPlanEvidenceUpFailed";
        public const string Error_Sync_Plan_CDF_Evidence_Up_Failed = "ErrorSyncPlanCDFEvidenceUpFailed";
        public const string Error_Sync_Plan_Task_Evidence_Up_Failed = "ErrorSyncPlanTaskEvidenceUpFailed";
        /// <summary>
        /// Of the five learner status values, this is the only one with the "Down" direction.
        /// </summary>
        public const string Error_Sync_Learner_Status_Down_Failed = "ErrorSyncLearnerStatusDownFailed";
        public const string Error_Sync_Update_Learner_Status_Up_Failed = "ErrorSyncUpdateLearnerStatusUpFailed";
        public const string Error_Sync_Clear_Learner_Status_Up_Failed = "ErrorSyncClearLearnerStatusUpFailed";
        /// <summary>
        /// Unlike its neighbours, this value has no direction word:
        /// "ErrorSyncUpdateLearnerStatusFailed". It is therefore distinct from
        /// "ErrorSyncUpdateLearnerStatusUpFailed" just above.
        /// </summary>
        public const string Error_Sync_Update_Learner_Status_Failed= "ErrorSyncUpdateLearnerStatusFailed";
        public const string Error_Sync_Method_Down_Failed = "ErrorSyncMethodDownFailed";
        public const string Error_Sync_Organisation_Down_Failed = "ErrorSyncOrganisationDownFailed";
        public const string Error_Sync_Outcome_Down_Failed = "ErrorSyncOutcomeDownFailed";
        /// <summary>
        /// The plan template task and plan template values differ only by the word "Task". A
        /// substring test for "PlanTemplate" matches both, while an equality test matches just one.
        /// </summary>
        public const string Error_Sync_Plan_Template_Task_Down_Failed= "ErrorSyncPlanTemplateTaskDownFailed";
        public const string Error_Sync_Plan_Template_Down_Failed = "ErrorSyncPlanTemplateDownFailed";
        public const string Error_Sync_Settings_Down_Failed = "ErrorSyncSettingsDownFailed";
        public const string Error_Sync_Standards_Down_Failed = "ErrorSyncStandardsDownFailed";
        public const string Error_Sync_Term_Down_Failed = "ErrorSyncTermDownFailed";
        public const string Error_Sync_Learners_Down_Failed = "ErrorSyncLearnersDownFailed";
        public const string Error_Sync_Employers_Down_Failed = "ErrorSyncEmployersDownFailed";
        public const string Error_Sync_User_Details_Down_Failed = "ErrorSyncUserDetailsDownFailed";
        /// <summary>
        /// "ErrorSyncPlanTaskDown" has no "Failed" suffix, like Error_Sync_Tasks_Down. It is the
        /// only plan task down value here, so there is no separate "Failed" form to confuse it
        /// with.
        /// </summary>
        public const string Error_Sync_Plan_Task_Down = "ErrorSyncPlanTaskDown";
        public const string Error_Sync_Learning_Aim_Down_Failed = "ErrorSyncLearningAimDownFailed";
        public const string Error_Sync_Custom_Form_Down_Failed = "ErrorSyncCustomFormDownFailed";
        public const string Error_Sync_Classroom_Down_Failed = "ErrorSyncClassroomDownFailed";
        public const string Error_Sync_Assessment_Template_Down_Failed = "ErrorSyncAssessmentTemplateDownFailed";


        //Login Page
        public const string Login_Facebook_Button_Pressed = "LoginFacebookButtonPressed";
        /// <summary>
        /// The identifier ends in a lower-case "pressed", but the value ends "ButtonPressed" like
        /// every other press. C# identifiers are case sensitive, so code must spell the name
        /// exactly as declared, while the emitted text keeps the usual casing.
        /// </summary>
        public const string Login_Microsoft_Button_pressed = "LoginMicrosoftButtonPressed";
        public const string Login_Button_Pressed = "LoginButtonPressed";
        /// <summary>
        /// The username and keychain presses are distinct from the Login_Using_* outcome values
        /// above. A press and a completed login of the same kind produce two different strings.
        /// </summary>
        public const string Login_Username_Button_Pressed = "LoginUsernameButtonPressed";
        public const string Login_Keychain_Button_Pressed = "LoginKeychainButtonPressed";
        public const string Login_Forgot_Password_Button_Pressed = "LoginForgotPasswordButtonPressed";
        public const string Login_Cancel_Button_Pressed = "LoginCancelButtonPressed";
        public const string Login_Show_Password_Button_Pressed = "LoginShowPasswordButtonPressed";

        //User Config Page
        public const string Logout_Button_Pressed = "LogoutButtonPressed";

        //Assessor Page Buttons

        //File Manager
        public const string Evidence_All_Filter_Button_Pressed = "EvidenceAllFilterButtonPressed";
        /// <summary>
        /// The filter constants cover all, photo, video and audio, and the capture constants cover
        /// photo, video and audio. Unlike the upload failures, neither set has a file-specific
        /// value.
        /// </summary>
        public const string Evidence_Photo_Filter_Button_Pressed = "EvidencePhotoFilterButtonPressed";
        public const string Evidence_Video_Filter_Button_Pressed = "EvidenceVideoFilterButtonPressed";
        public const string Evidence_Audio_Filter_Button_Pressed = "EvidenceAudioFilterButtonPressed";
        public const string Evidence_Capture_Photo_Button_Pressed = "EvidenceCapturePhotoButtonPressed";
        public const string Evidence_Capture_Video_Button_Pressed = "EvidenceCaptureVideoButtonPressed";
        public const string Evidence_Capture_Audio_Button_Pressed = "EvidenceCaptureAudioButtonPressed";
        /// <summary>
        /// The value leaves out "Capture": the identifier is
        /// Evidence_Capture_Import_Button_Pressed, but the string is "EvidenceImportButtonPressed".
        /// </summary>
        public const string Evidence_Capture_Import_Button_Pressed = "EvidenceImportButtonPressed";
        /// <summary>
        /// Delete and remove presses have separate values here and again in the assessment and
        /// review groups. Each screen's press is a different string, so
        /// "EvidenceDeleteButtonPressed" never equals "AssessmentDeleteEvidenceButtonPressed".
        /// </summary>
        public const string Evidence_Delete_Button_Pressed = "EvidenceDeleteButtonPressed";
        public const string Evidence_Remove_Button_Pressed = "EvidenceRemoveButtonPressed";

        //Assessor Tools
        public const string Assessor_Back_Button_Pressed = "AssessorBackButtonPressed";
        public const string Assessor_Cancel_Button_Pressed = "AssessorCancelButtonPressed";
        public const string Assessor_Save_Button_Pressed = "AssessorSaveButtonPressed";

        //Select Assessor Page Buttons
        public const string Assessor_Setting_Button_Pressed = "AssessorSettingButtonPressed";
        public const string Assessor_Sync_Button_Pressed = "AssessorSyncButtonPressed";
        public const string Assessor_Support_Button_Pressed = "AssessorSupportButtonPressed";

        public const string Assessor_Send_Support_Button_Pressed = "AssessorSendSupportButtonPressed";
        /// <summary>
        /// The identifier says "Databases", but the value uses the singular
        /// "AssessorAttachDatabaseButtonPressed". The learner counterpart does the same.
        /// </summary>
        public const string Assessor_Attach_Databases_Button_Pressed = "AssessorAttachDatabaseButtonPressed";
        public const string Assessor_Attach_Evidence_Button_Pressed = "AssessorAttachEvidenceButtonPressed";

        //Select Assessor Page Buttons
        public const string Assessor_Sync_Learner_Button_Pressed = "AssessorSyncLearnerButtonPressed";
        public const string Assessor_Select_All_Button_Pressed = "AssessorSelectAllButtonPressed";
        public const string Assessor_Start_Sync_Button_Pressed = "AssessorStartSyncButtonPressed";
        public const string Assessor_Cancel_Sync_Button_Pressed = "AssessorCancelSyncButtonPressed";

        //Assessor List of Learners
        public const string Assessor_List_Learners_Filter_Button_Pressed = "AssessorListLearnersFilterButtonPressed";
        /// <summary>
        /// Additional, unit and learning aim assessor presses each have their own value, all ending
        /// "AssessorButtonPressed". A suffix test on that ending also matches them, but not the
        /// simpler presses such as "AssessorSyncButtonPressed".
        /// </summary>
        public const string Assessor_Additional_Assessor_Button_Pressed = "AssessorAdditionalAssessorButtonPressed";
        public const string Assessor_Unit_Assessor_Button_Pressed = "AssessorUnitAssessorButtonPressed";
        public const string Assessor_Learning_Aim_Assessor_Button_Pressed = "AssessorLearningAimAssessorButtonPressed";
        public const string Assessor_Dashboard_Plan_Button_Pressed = "AssessorDashboardPlanButtonPressed";

        //Assessments actions
        public const string Assessment_Add_Button_Pressed = "AssessmentAddButtonPressed";
        public const string Assessment_Delete_Button_Pressed = "AssessmentDeleteButtonPressed";
        public const string Assessment_Picker_Learner_Button_Pressed = "AssessmentPickerLearnerButtonPressed";
        public const string Assessment_Create_Blank_Button_Pressed = "AssessmentCreateBlankButtonPressed";
        public const string Assessment_Create_Template_Button_Pressed = "AssessmentCreateTemplateButtonPressed";
        /// <summary>
        /// The value leaves out "Create" and equals Assessment_Cancel_Button_Pressed
        /// ("AssessmentCancelButtonPressed"). Whichever of the two identifiers is used, the emitted
        /// string is the same, so the two presses cannot be told apart by value.
        /// </summary>
        public const string Assessment_Create_Cancel_Button_Pressed = "AssessmentCancelButtonPressed";
        public const string Assessment_Centre_Template_Button_Pressed = "AssessmentCentreTemplateButtonPressed";
        public const string Assessment_Assessor_Template_Button_Pressed = "AssessmentAssessorTemplateButtonPressed";
        public const string Assessment_Holistic_Button_Pressed = "AssessmentHolisticButtonPressed";
        public const string Assessment_Per_Criteria_Button_Pressed = "AssessmentPerCriteriaButtonPressed";
        public const string Assessment_Create_Assessment_Button_Pressed = "AssessmentCreateAssessmentButtonPressed";

        //Assessment landing menu
        public const string Assessment_Start_Assessment_Button_Pressed = "AssessmentStartAssessmentButtonPressed";
        /// <summary>
        /// Shares its value with Assessment_Create_Cancel_Button_Pressed. Both compile to
        /// "AssessmentCancelButtonPressed".
        /// </summary>
        public const string Assessment_Cancel_Button_Pressed = "AssessmentCancelButtonPressed";
        public const string Assessment_Continue_Later_Button_Pressed = "AssessmentContinueLaterButtonPressed";
        public const string Assessment_Secondary_Button_Pressed = "AssessmentSecondaryButtonPressed";
        public const string Assessment_Support_Button_Pressed = "AssessmentSupportButtonPressed";
        
        // Assessment add or edit dialog buttons
        public const string Assessment_Criteria_Select_Button_Pressed = "AssessmentCriteriaSelectButtonPressed";
        public const string Assessment_Add_Criteria_Button_Pressed = "AssessmentAddCriteriaButtonPressed";
        public const string Assessment_Add_Files_Button_Pressed = "AssessmentAddFilesButtonPressed";
        /// <summary>
        /// Audio feedback constants come as a three by three grid: record, play and trash, each for
        /// assessor, learner and employer. The role word sits after "Assessment", as in
        /// "AssessmentLearnerTrashAudioFeedbackButtonPressed". The review group repeats the same
        /// grid with a "Review" prefix.
        /// </summary>
        public const string Assessment_Assessor_Record_Audio_Feedback_Button_Pressed = "AssessmentAssessorRecordAudioFeedbackButtonPressed";
        public const string Assessment_Learner_Record_Audio_Feedback_Button_Pressed = "AssessmentLearnerRecordAudioFeedbackButtonPressed";
        public const string Assessment_Employer_Record_Audio_Feedback_Button_Pressed = "AssessmentEmployerRecordAudioFeedbackButtonPressed";
        public const string Assessment_Assessor_Play_Audio_Feedback_Button_Pressed = "AssessmentAssessorPlayAudioFeedbackButtonPressed";
        public const string Assessment_Learner_Play_Audio_Feedback_Button_Pressed = "AssessmentLearnerPlayAudioFeedbackButtonPressed";
        public const string Assessment_Employer_Play_Audio_Feedback_Button_Pressed = "AssessmentEmployerPlayAudioFeedbackButtonPressed";
        public const string Assessment_Assessor_Trash_Audio_Feedback_Button_Pressed = "AssessmentAssessorTrashAudioFeedbackButtonPressed";
        public const string Assessment_Learner_Trash_Audio_Feedback_Button_Pressed = "AssessmentLearnerTrashAudioFeedbackButtonPressed";
        public const string Assessment_Employer_Trash_Audio_Feedback_Button_Pressed = "AssessmentEmployerTrashAudioFeedbackButtonPressed";
        
        /// <summary>
        /// Signature confirmation has one value per role. The same three roles appear in the review
        /// and plan groups, so the role word alone does not identify the screen; the leading
        /// "Assessment", "Review" or "Plan" does.
        /// </summary>
        public const string Assessment_Confirm_Assessor_Signature_Button_Pressed = "AssessmentConfirmAssessorSignatureButtonPressed";
        public const string Assessment_Confirm_Learner_Signature_Button_Pressed = "AssessmentConfirmLearnerSignatureButtonPressed";
        public const string Assessment_Confirm_Employer_Signature_Button_Pressed = "AssessmentConfirmEmployerSignatureButtonPressed";

        public const string Assessment_Sync_And_Send_Button_Pressed = "AssessmentSyncAndSendButtonPressed";
         /// <summary>
         /// "AssessmentFinishContinueLaterButtonPressed" is distinct from
         /// "AssessmentContinueLaterButtonPressed" in the landing menu group. The extra word
         /// "Finish" separates the two presses.
         /// </summary>
         public const string Assessment_Finish_Continue_Later_Button_Pressed = "AssessmentFinishContinueLaterButtonPressed";
        public const string Assessment_Finish_Now_Button_Pressed = "AssessmentFinishNowButtonPressed";
        public const string Assessment_Finish_Online_Button_Pressed = "AssessmentFinishOnlineButtonPressed";
        
        /// <summary>
        /// Pass-to presses exist for all three roles here, and the review group also has all three.
        /// The plan group defines only assessor and learner, so there is no plan pass-to-employer
        /// string.
        /// </summary>
        public const string Assessment_Pass_To_Learner_Button_Pressed = "AssessmentPassToLearnerButtonPressed";
        public const string Assessment_Pass_To_Assessor_Button_Pressed = "AssessmentPassToAssessorButtonPressed";
        public const string Assessment_Pass_To_Employer_Button_Pressed = "AssessmentPassToEmployerButtonPressed";

        public const string Assessment_Edit_Button_Pressed = "AssessmentEditButtonPressed";
        public const string Assessment_Unlock_Button_Pressed = "AssessmentUnlockButtonPressed";

        /// <summary>
        /// Upcoming, pending and sync-ready each have their own value for assessments. The review
        /// and plan groups use "Scheduled" in place of "Upcoming", so a filter on the word
        /// "Upcoming" only matches assessments.
        /// </summary>
        public const string Assessment_Upcoming_Button_Pressed = "AssessmentUpcomingButtonPressed";
        public const string Assessment_Pending_Button_Pressed = "AssessmentPendingButtonPressed";
        public const string Assessment_Sync_Ready_Button_Pressed = "AssessmentSyncReadyButtonPressed";

        public const string Assessment_Delete_Evidence_Button_Pressed = "AssessmentDeleteEvidenceButtonPressed";
        public const string Assessment_Remove_Evidence_Button_Pressed = "AssessmentRemoveEvidenceButtonPressed";
        public const string Assessment_Remove_Criteria_Evidence_Button_Pressed = "AssessmentRemoveCriteriaEvidenceButtonPressed";

        //Reviews actions
        public const string Review_Assessor_Button_Pressed = "ReviewAssessorButtonPressed";
        public const string Review_Learner_Button_Pressed = "ReviewLearnerButtonPressed";
        public const string Review_Employer_Button_Pressed = "ReviewEmployerButtonPressed";

        public const string Review_Add_Button_Pressed = "ReviewAddButtonPressed";
        public const string Review_Delete_Button_Pressed = "ReviewDeleteButtonPressed";
        public const string Review_Picker_Learner_Button_Pressed = "ReviewPickerLearnerButtonPressed";
        public const string Review_Create_Blank_Button_Pressed = "ReviewCreateBlankButtonPressed";
        public const string Review_Create_Template_Button_Pressed = "ReviewCreateTemplateButtonPressed";
        /// <summary>
        /// As with assessments, the value leaves out "Create" and equals
        /// Review_Cancel_Button_Pressed ("ReviewCancelButtonPressed"), so the two presses share one
        /// string.
        /// </summary>
        public const string Review_Create_Cancel_Button_Pressed = "ReviewCancelButtonPressed";
        
        public const string Review_Sync_Ready_Button_Pressed = "ReviewSyncReadyButtonPressed";
        public const string Review_Pending_Button_Pressed = "ReviewPendingButtonPressed";
        public const string Review_Scheduled_Button_Pressed = "ReviewScheduledButtonPressed";
        public const string Review_Edit_Button_Pressed = "ReviewEditButtonPressed";
        public const string Review_Unlock_Button_Pressed = "ReviewUnlockButtonPressed";
        public const string Review_Centre_Template_Button_Pressed = "ReviewCentreTemplateButtonPressed";
        public const string Review_Assessor_Template_Button_Pressed = "ReviewAssessorTemplateButtonPressed";

        //Plan actions
        public const string Plan_Edit_Button_Pressed = "PlanEditButtonPressed";
        public const string Plan_Unlock_Button_Pressed = "PlanUnlockButtonPressed";

        /// <summary>
        /// "PlanCreatePlanButtonPressed" and Plan_Create_Button_Pressed's "PlanCreateButtonPressed"
        /// are separate values that differ by the repeated word "Plan". Picking the wrong
        /// identifier changes which event string is produced.
        /// </summary>
        public const string Plan_Create_Plan_Button_Pressed = "PlanCreatePlanButtonPressed";
        public const string Plan_Start_Plan_Button_Pressed = "PlanStartPlanButtonPressed";
        public const string Plan_Cancel_Button_Pressed = "PlanCancelButtonPressed";
        public const string Plan_Continue_Later_Button_Pressed = "PlanContinueLaterButtonPressed";

        //Reviews edit page buttons

        public const string Review_Create_Review_Button_Pressed = "ReviewCreateReviewButtonPressed";
        public const string Review_Start_Review_Button_Pressed  = "ReviewStartReviewButtonPressed";
        /// <summary>
        /// Shares "ReviewCancelButtonPressed" with Review_Create_Cancel_Button_Pressed.
        /// </summary>
        public const string Review_Cancel_Button_Pressed = "ReviewCancelButtonPressed";
        public const string Review_Continue_Later_Button_Pressed = "ReviewContinueLaterButtonPressed";

        /// <summary>
        /// The completed assessment and units signed off presses belong to reviews, and their
        /// values start with "Review" even though they mention assessments and units.
        /// </summary>
        public const string Review_Completed_Assessment_Button_Pressed = "ReviewCompeletedAssessmentButtonPressed";
        public const string Review_Units_Signed_Off_Button_Pressed = "ReviewUnitsSignedOffButtonPressed";
        //add or edit criteria dialog buttons
        public const string Review_Criteria_Select_Button_Pressed = "ReviewCriteriaSelectButtonPressed";
        public const string Review_Add_Criteria_Button_Pressed = "ReviewAddCriteriaButtonPressed";
        public const string Review_Add_Files_Button_Pressed = "ReviewAddFilesButtonPressed";

          /// <summary>
          /// This grid mirrors the assessment audio feedback constants with the prefix "Review",
          /// for example "ReviewEmployerPlayAudioFeedbackButtonPressed".
          /// </summary>
          public const string Review_Assessor_Record_Audio_Feedback_Button_Pressed = "ReviewAssessorRecordAudioFeedbackButtonPressed";
       
        public const string Review_Learner_Record_Audio_Feedback_Button_Pressed= "ReviewLearnerRecordAudioFeedbackButtonPressed";
        public const string Review_Employer_Record_Audio_Feedback_Button_Pressed = "ReviewEmployerRecordAudioFeedbackButtonPressed";
         public const string Review_Assessor_Play_Audio_Feedback_Button_Pressed = "ReviewAssessorPlayAudioFeedbackButtonPressed";
        public const string Review_Learner_Play_Audio_Feedback_Button_Pressed= "ReviewLearnerPlayAudioFeedbackButtonPressed";
        public const string Review_Employer_Play_Audio_Feedback_Button_Pressed = "ReviewEmployerPlayAudioFeedbackButtonPressed";
         public const string Review_Assessor_Trash_Audio_Feedback_Button_Pressed = "ReviewAssessorTrashAudioFeedbackButtonPressed";        
        public const string Review_Learner_Trash_Audio_Feedback_Button_Pressed= "ReviewLearnerTrashAudioFeedbackButtonPressed";
        public const string Review_Employer_Trash_Audio_Feedback_Button_Pressed = "ReviewEmployerTrashAudioFeedbackButtonPressed";
        
        
        
         public const string Review_Confirm_Assessor_Signature_Button_Pressed = "ReviewConfirmAssessorSignatureButtonPressed";
        public const string Review_Confirm_Learner_Signature_Button_Pressed = "ReviewConfirmLearnerSignatureButtonPressed";
        public const string Review_Confirm_Employer_Signature_Button_Pressed = "ReviewConfirmEmployerSignatureButtonPressed";

        public const string Review_Sync_And_Send_Button_Pressed = "ReviewSyncAndSendButtonPressed";
         public const string Review_Finish_Continue_Later_Button_Pressed = "ReviewFinishContinueLaterButtonPressed";
        public const string Review_Finish_Now_Button_Pressed = "ReviewFinishNowButtonPressed";
        public const string Review_Finish_Online_Button_Pressed = "ReviewFinishOnlineButtonPressed";
        
        public const string Review_Pass_To_Learner_Button_Pressed= "ReviewPassToLearnerButtonPressed";
        public const string Review_Pass_To_Assessor_Button_Pressed= "ReviewPassToAssessorButtonPressed";
        public const string Review_Pass_To_Employer_Button_Pressed= "ReviewPassToEmployerButtonPressed";
                public const string Review_Delete_Evidence_Button_Pressed = "ReviewDeleteEvidenceButtonPressed";
        public const string Review_Remove_Evidence_Button_Pressed = "ReviewRemoveEvidenceButtonPressed";
         public const string Review_Remove_Criteria_Evidence_Button_Pressed = "ReviewRemoveCriteriaEvidenceButtonPressed";
        
        //Learner Page Buttons

        //Select Learner Page Buttons
        public const string Learner_Setting_Button_Pressed="LearnerSettingButtonPressed";
           public const string Learner_Sync_Button_Pressed="LearnerSyncButtonPressed";
        
        public const string Learner_Support_Button_Pressed="LearnerSupportButtonPressed";
        public const string Learner_Send_Support_Button_Pressed = "LearnerSendSupportButtonPressed";
        /// <summary>
        /// As with the assessor version, the value is singular
        /// ("LearnerAttachDatabaseButtonPressed") while the identifier says "Databases".
        /// </summary>
        public const string Learner_Attach_Databases_Button_Pressed = "LearnerAttachDatabaseButtonPressed";
        public const string Learner_Attach_Evidence_Button_Pressed = "LearnerAttachEvidenceButtonPressed";

        //learner dashbaord
        public const string Learner_Dashboard_Assessment_Button_Pressed = "LearnerDashboardAssessmentButtonPressed";
        public const string Learner_Dashboard_Plan_Button_Pressed = "LearnerDashboardPlanButtonPressed";
        public const string Learner_Dashboard_Review_Button_Pressed = "LearnerDashboardReviewButtonPressed";
        
        public const string Learner_Dashboard_Setting_Button_Pressed = "LearnerDashboardSettingButtonPressed";
        public const string Learner_Dashboard_Help_Button_Pressed = "LearnerDashboardHelpButtonPressed";
        public const string Learner_Dashboard_Overview_Button_Pressed = "LearnerDashboardOverviewButtonPressed";
        public const string Learner_Dashboard_Evidence_Button_Pressed = "LearnerDashboardEvidenceButtonPressed";

        /// <summary>
        /// Unlike its neighbours, this value names an outcome, "UserDatabasesDeleted", not a button
        /// press, so a "ButtonPressed" suffix filter excludes it.
        /// </summary>
        public const string User_Databases_Deleted = "UserDatabasesDeleted";

        //Plans actions
        public const string Plan_Delete_Button_Pressed = "PlanDeleteButtonPressed";
        public const string Plan_Add_Button_Pressed = "PlanAddButtonPressed";
        public const string Plan_Create_Button_Pressed = "PlanCreateButtonPressed";
        public const string Plan_Sync_Ready_Button_Pressed = "PlanSyncReadyButtonPressed";
        public const string Plan_Pending_Button_Pressed = "PlanPendingButtonPressed";
        public const string Plan_Scheduled_Button_Pressed = "PlanScheduledButtonPressed";

        /// <summary>
        /// In this group the plan audio constants cover only play, for each of the three roles. No
        /// plan record or trash audio value is declared in this class.
        /// </summary>
        public const string Plan_Assessor_Play_Audio_Feedback_Button_Pressed= "PlanAssessorPlayAudioFeedbackButtonPressed";
        public const string Plan_Learner_Play_Audio_Feedback_Button_Pressed = "PlanLearnerPlayAudioFeedbackButtonPressed";
        public const string Plan_Employer_Play_Audio_Feedback_Button_Pressed = "PlanEmployerPlayAudioFeedbackButtonPressed";

        public const string Plan_Remove_Evidence_Button_Pressed = "PlanRemoveEvidenceButtonPressed";
        
        public const string Plan_Assessor_Button_Pressed = "PlanAssessorButtonPressed";
        public const string Plan_Learner_Button_Pressed = "PlanLearnerButtonPressed";
        public const string Plan_Employer_Button_Pressed = "PlanEmployerButtonPressed";

        /// <summary>
        /// The plan signature constants list learner, employer and assessor, in that order. Their
        /// order in the source has no effect, because each const is looked up by name.
        /// </summary>
        public const string Plan_Confirm_Learner_Signature_Button_Pressed = "PlanConfirmLearnerSignatureButtonPressed";
        public const string Plan_Confirm_Employer_Signature_Button_Pressed = "PlanConfirmEmployerSignatureButtonPressed";
        public const string Plan_Confirm_Assessor_Signature_Button_Pressed = "PlanConfirmAssessorSignatureButtonPressed";

        public const string Plan_Finish_Online_Button_Pressed = "PlanFinishOnlineButtonPressed";
        public const string Plan_Finish_Now_Button_Pressed = "PlanFinishNowButtonPressed";

        /// <summary>
        /// Only assessor and learner pass-to values exist for plans, so there is no
        /// "PlanPassToEmployerButtonPressed".
        /// </summary>
        public const string Plan_Pass_To_Assessor_Button_Pressed = "PlanPassToAssessorButtonPressed";
        public const string Plan_Pass_To_Learner_Button_Pressed = "PlanPassToLearnerButtonPressed";
        public const string Plan_Sync_And_Send_Button_Pressed = "PlanSyncAndSendButtonPressed";
        public const string Plan_Finish_Continue_Later_Button_Pressed = "PlanFinishContinueLaterButtonPressed";
        
        /// <summary>
        /// "PlanAddTaskCriteriaButtonPressed" is the only plan value that names tasks and criteria
        /// together. The plan task failures elsewhere all begin "ErrorSync", so none of them
        /// matches a "Plan" prefix test.
        /// </summary>
        public const string Plan_Add_Task_Criteria_Button_Pressed = "PlanAddTaskCriteriaButtonPressed";
    }
}
