/*
 * Gathers the app's fixed user-facing texts and format patterns as string constants: titles,
 * bodies and button labels for each dialog, post status lines, tab names, empty-list messages,
 * date and time patterns and placeholder texts. Nothing here runs; each value is read by name
 * wherever a dialog or label is built, so renaming a constant means renaming every use.
 */
namespace Meldaro.Constants
{
    using System.Linq;

    /// <summary>
    /// Static with only const members, so it cannot be instantiated and each value is compiled into
    /// the code that reads it; a changed value takes effect only in code rebuilt afterwards.
    /// </summary>
    public static class StringConstants
    {
        public const string DATABASE_PIN_DEFAULT_STRING = "0000";
        /// <summary>
        /// Dialog texts come in groups under one prefix: a title, a body and the label of the
        /// confirming button, with a cancel label only where the dialog offers a second button.
        /// </summary>
        public const string NETWORK_UNAVAILABLE_MESSAGE = "Network Unavailable";
        public const string NETWORK_UNAVAILABLE_BODY = "You need be connected to the internet to access these features";
        public const string NETWORK_UNAVAILABLE_SUCCESS = "Ok";

        public const string LOGIN_FAILED_TITLE = "Login Failed";
        public const string LOGIN_FAILED_SUCCESS = "Ok";

        /// <summary>
        /// Two near-identical discard groups: this one is for discarding a whole journal entry,
        /// DISCARD_CHANGES below for unsaved edits, and their button labels differ accordingly.
        /// </summary>
        public const string DISCARD_POST_DIALOG_TITLE = "Discard journal entry?";
        public const string DISCARD_POST_DIALOG_BODY = "Are you sure you want to permanently discard this entry";
        public const string DISCARD_POST_DIALOG_BUTTON_DISCARD = "Discard entry";
        public const string DISCARD_POST_DIALOG_BUTTON_CANCEL = "Keep entry";
        
        public const string DISCARD_CHANGES_DIALOG_TITLE = "Discard Changes?";
        public const string DISCARD_CHANGES_DIALOG_BODY = "If you cancel without saving, then any changes made will be discarded.";
        public const string DISCARD_CHANGES_DIALOG_BUTTON_DISCARD = "Discard changes";
        public const string DISCARD_CHANGES_DIALOG_BUTTON_CANCEL = "Keep changes";

        public const string DELETE_POST_DIALOG_TITLE = "Delete journal entry";
        public const string DELETE_POST_DIALOG_BODY = "Deleting this entry will permanently remove it from your feed";
        public const string DELETE_POST_DIALOG_BUTTON_DELETE = "Delete Entry";
        public const string DELETE_POST_DIALOG_BUTTON_CANCEL = "Cancel";

        public const string CREATE_POST_SUCCESS_TEXT = "Create";
        public const string EDIT_POST_SUCCESS_TEXT = "Save";

        /// <summary>
        /// Named as the PostStatus enum's members are, one text per member from ERROR to RETRYING;
        /// UNAVAILABLE has no matching member.
        /// </summary>
        public const string POST_STATUS_ERROR = "Error!";
        public const string POST_STATUS_DRAFT = "Draft Post!";
        public const string POST_STATUS_EDITABLE = "Editable Post!";
        public const string POST_STATUS_READONLY = "Readonly Post!";
        public const string POST_STATUS_UPLOAD_READY = "Good work! We'll publish your post when you're online";
        public const string POST_STATUS_UPLOADING = "We're publishing your post, won't be a sec!";
        public const string POST_STATUS_UPLOADED = "We've published your post!";
        public const string POST_STATUS_RETRYING = "Retry! We'll publish your post when you're back online";
        public const string POST_STATUS_UNAVAILABLE = "Post status currently not available!";

        public const string STANDARD_CHANGE_CONFIRM_TITLE = "Confirmation";
        public const string STANDARD_CHANGE_CONFIRM_BODY = "You can only select criteria from one Learning Aim. This action will discard any already selected criteria.";
        public const string STANDARD_CHANGE_CONFIRM_SUCCESS = "Confirm";
        public const string STANDARD_CHANGE_CONFIRM_CANCEL = "Cancel";

        public const string NO_ACTIVITY_MESSAGE = "No learning activities found";
        public const string NO_CATEGORY_MESSAGE = "The categories need to be configured by your centre before you can create a learning activity";

        /// <summary>
        /// Only the _ASSIGN text has its own title and button constants; the _DISPLAY text has
        /// none.
        /// </summary>
        public const string NO_CRITERIA_MESSAGE_ASSIGN_CANCEL = "OKAY";
        public const string NO_CRITERIA_MESSAGE_ASSIGN_TITLE = "No Criteria Assigned";
        public const string NO_CRITERIA_MESSAGE_ASSIGN = "To be able to link criteria, your training provider must assign a compatible learning aim to your portfolio.";
        public const string NO_CRITERIA_MESSAGE_DISPLAY = "To be able to view criteria, your training provider must assign a compatible learning aim to your portfolio.";
        
        public const string NO_LA_MESSAGE_ASSIGN_CANCEL = "OKAY";
        public const string NO_LA_MESSAGE_ASSIGN_TITLE = "No Learning Activities Assigned";
        /// <summary>
        /// NO_LA_MESSAGE_ASSIGN and NO_LA_MESSAGE_DISPLAY hold the same text but are separate
        /// constants, so editing one leaves the other unchanged.
        /// </summary>
        public const string NO_LA_MESSAGE_ASSIGN = "To be able to link Learning Activities, you must first create one in your portfolio.";
        public const string NO_LA_MESSAGE_DISPLAY = "To be able to link Learning Activities, you must first create one in your portfolio.";

        public const string TAB_NAME_FEED = "Learning Journal";
        public const string TAB_NAME_NOTIFICATIONS = "Notifications";
        public const string TAB_NAME_SCORECARD = "Scorecard";
        public const string TAB_NAME_ACTIVITIES = "Learning Activities";

        public const string LOGOUT_DIALOG_TITLE = "Confirm log out";
        public const string LOGOUT_DIALOG_MESSAGE = "Are you sure you want to log out?";
        public const string LOGOUT_DIALOG_SUCCESS = "Logout";
        public const string LOGOUT_DIALOG_CANCEL = "Cancel";

        public const string RESET_PASSWORD_BUTTON_TEXT = "Reset Password";
        /// <summary>
        /// Ends in a comma with no trailing space, so anything joined after it must supply its own
        /// spacing.
        /// </summary>
        public const string POST_ACTIVITY_HINT = "What have you learnt today,";

        public const string NO_CAMERA_ACCESS_TITLE = "No Camera Access";
        /// <summary>
        /// The \" escapes put literal double quotes around Learning Hub in the shown text.
        /// </summary>
        public const string NO_CAMERA_ACCESS_BODY = "To attach files and take pictures for the \"Learning Hub\", allow us to use your camera in Settings";
        public const string NO_CAMERA_ACCESS_CONFIRM = "Open Settings";

        public const string CANT_COPY_FILE_TITLE = "Cannot take photo";
        public const string CANT_COPY_FILE_BODY = "There is not enough available storage to take a photo. You can manage your storage in Settings";
        public const string CANT_COPY_FILE_CONFIRM = "Done";

        public const string FILE_NOT_SUPPORTED_TITLE = "Couldn't attach file";
        public const string FILE_NOT_SUPPORTED_BODY = "The file type is not supported";
        public const string FILE_NOT_SUPPORTED_CONFIRM = "Ok";

        public const string NO_CAMERA_HARDWARE_TITLE = "Camera is not available";
        public const string NO_CAMERA_HARDWARE_BODY = "Check to see if it is disconnected or try restarting your device";
        public const string NO_CAMERA_HARDWARE_CONFIRM = "Ok";

        public const string DELETE_POST_ATTACHMENT_TITLE = "Delete";
        public const string DELETE_POST_ATTACHMENT_BODY = "Are you sure you want to delete this attachment?";
        public const string DELETE_POST_ATTACHMENT_CONFIRM = "Delete";
        public const string DELETE_POST_ATTACHMENT_CANCEL = "Cancel";

        /// <summary>
        /// DESCRIPTION_DATE_FORMAT and DATABASE_DATE_FORMAT are the same 24-hour, zero-padded
        /// pattern, e.g. "2024-03-05 14:07:09", which also sorts correctly as text.
        /// </summary>
        public const string DESCRIPTION_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
        public const string DATABASE_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// d gives the day without padding and yy two year digits; tt follows the seconds with no
        /// space, so with the 24-hour HH an afternoon time of 14:07:09 prints as 14:07:09PM in an
        /// English culture.
        /// </summary>
        public const string LAST_SYNCED_DATE_FORMAT = "d MMM yy, HH:mm:sstt";
        /// <summary>
        /// Day unpadded, month as the culture's abbreviated name, four-digit year; the next-visit
        /// and evidence patterns are equal but separate constants.
        /// </summary>
        public const string NEXT_VISIT_DATE_FORMAT = "d MMM yyyy";
        public const string EVIDENCE_DATE_FORMAT = "d MMM yyyy";

        /// <summary>
        /// Day and month are both 1, so the string reads the same whether a culture puts day or
        /// month first.
        /// </summary>
        public const string EARLIEST_DATE = "1/1/2023 0:0:0";

        /// <summary>
        /// Assessment, review and plan each get a not-set, unlock and edit text; the unlock and
        /// edit texts are the same in all three, and only the not-set texts differ.
        /// </summary>
        public const string ASSESSMENT_NOTSET_TEXT = "NOTSET";
        public const string ASSESSMENT_UNLOCK_TEXT = "UNLOCK";
        public const string ASSESSMENT_EDIT_TEXT = "EDIT";

        public const string REVIEW_NOTSET_TEXT = "";
        public const string REVIEW_UNLOCK_TEXT = "UNLOCK";
        public const string REVIEW_EDIT_TEXT = "EDIT";

        public const string PLAN_NOTSET_TEXT = "";
        public const string PLAN_UNLOCK_TEXT = "UNLOCK";
        public const string PLAN_EDIT_TEXT = "EDIT";

        /// <summary>
        /// An empty HTML paragraph rather than an empty string, so a check that only tests string
        /// emptiness treats this default feedback as filled in.
        /// </summary>
        public const string DEFAULT_FEEDBACK = "<p></p>";

    }
}
