/*
 * Drives the review screens of learner 201 and checks the results in the local database and on the
 * server. Each test opens the reviews list through the dashboard, which syncs the learners first.
 * Most tests then open the seeded started review, shown as "Remote", and walk its steps with
 * NextTo. Current reloads whichever review AppState.ReviewMobileID names on every access, so each
 * check reads what the screens last stored. Some tests set up state directly through the review
 * services, such as a signature or feedback, and then go on through the screens. Uploads are
 * checked by syncing learner 201's reviews down and finding review 652.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalraTo.Views;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Newtonsoft.Json;
using Ninject;
using Xamarin.Forms;
using Xunit;

namespace JalraTo.Tests
{
    /// <summary>
    /// Reviews of a synced learner: listed, created, recorded step by step, signed and uploaded to
    /// the server stand-in, from the learner dashboard's Reviews button.
    /// </summary>
    public class ReviewsTests : LoggedInHost
    {
        private static IReviewUtilService Util => App.Container.Get<IReviewUtilService>();

        private static IAppStateHolder AppState => App.Container.Get<IAppStateHolder>();

        /// <summary>
        /// This is read again on each access, so two uses in one assertion can reload the review
        /// twice; it depends on a review having been opened or created.
        /// </summary>
        private static Review Current => Util.LoadReview(AppState.ReviewMobileID);

        private void OpenReviews()
        {
            OpenDashboard("Priya Shah");
            Do("tap", "<Reviews>");
            WaitFor<ReviewsListView>();
        }

        /// <summary>
        /// Opens the seeded started review, then taps Next until the page of type T is on top.
        /// </summary>
        private void OpenStartedReviewAt<T>() where T : Page
        {
            OpenReviews();
            NextTo<T>();
        }

        /// <summary>
        /// Each call starts from the reviews list and opens the started review. On the overview the
        /// forward control is "&lt;button&gt;", and elsewhere it is "&lt;Next&gt;". Each tap must
        /// change the page within 10 s.
        /// </summary>
        private void NextTo<T>() where T : Page
        {
            TapNear("Remote");
            WaitFor<ReviewOverviewView>();
            while (!(Top is T))
            {
                var page = Top;
                TapLast(page is ReviewOverviewView ? "<button>" : "<Next>");
                Assert.True(Screen.RunUntil(() => Top != page, TimeSpan.FromSeconds(10)), Screen.Render());
            }
        }

        /// <summary>
        /// The matching rules are as in the other files' helper. There is no default text, so each
        /// caller names "&lt;button&gt;" or "&lt;Next&gt;".
        /// </summary>
        private void TapLast(string text)
        {
            var line = Screen.Render().Split('\n').Last(l => l.Contains(text) && int.TryParse(l.Substring(0, 3), out _));
            Screen.Execute("tap " + line.Substring(0, 3).Trim());
            Screen.RunPending();
        }

        /// <summary>
        /// From the review's forms, fills in the mandatory summary and goes back to the forms.
        /// </summary>
        private void FillSummary(string summary)
        {
            Do("tap", "<Open>");
            WaitFor<ReviewFormSectionsView>();
            Do("tap", "<Open>");
            WaitFor<ReviewFormControlsView>();
            Do("type", "[Summary", summary);
        }

        /// <summary>
        /// The pad to sign must already be open; this types into the blank pad and saves.
        /// </summary>
        private void Sign(string signature)
        {
            Do("type", "[signature pad: blank]", signature);
            Do("tap", "<Save>");
        }

        /// <summary>
        /// Makes the started review sync ready as the assessor's signature does, and shows it.
        /// </summary>
        private void SignedByTheAssessorOnly()
        {
            // Single requires exactly one started review. The fixed signature value is set without
            // the screens and is later compared on the server.
            var started = Util.LoadReview(Util.GetAllStartedReviews(AppState.LoggedInUser, AppState.SelectedUser).Single().MobileID);
            started.AssessorSignature = "c2lnbmVk";
            Util.MakeSyncReadySaveReview(started);
            // The Sync Ready tab is shown so the review can be uploaded or opened from it.
            Do("tap", "<Sync Ready>");
        }

        private List<Review> OnServer(int learner)
        {
            var api = App.Container.Get<IReviewApiService>();
            var found = new System.Threading.Tasks.TaskCompletionSource<List<Review>>();
            // The success handler is attached before SyncReviewDown and removed after the 10 s
            // wait; a null list becomes an empty one.
            EventHandler<List<Review>> done = (s, list) => found.TrySetResult(list);
            api.OnSyncReviewSuccess += done;
            api.SyncReviewDown(learner, 30, 30);
            Assert.True(Screen.RunUntil(() => found.Task.IsCompleted, TimeSpan.FromSeconds(10)));
            api.OnSyncReviewSuccess -= done;
            return found.Task.Result ?? new List<Review>();
        }

        [Fact]
        public void ABlankReviewIsScheduledForLaterOrStartedNow()
        {
            OpenReviews();
            TapLast("<button>");
            Screen.Execute("Create blank review");
            WaitFor<ReviewCreateView>();
            Do("tap", "<Create Review>");
            Do("tap", "<Schedule and Continue Later>");
            WaitFor<ReviewsListView>();
            // The seeded scheduled review plus the one just created make 2.
            Assert.Equal(2, Util.GetAllScheduledReviews(AppState.LoggedInUser, AppState.SelectedUser).Count);

            TapLast("<button>");
            Screen.Execute("Create blank review");
            WaitFor<ReviewCreateView>();
            Do("pick", "[Please select a location type", "Face to face");
            // After the location type is picked, the location entry renders as "[: ]", which is
            // how it is matched.
            Do("type", "[: ]", "Riverside office");
            Do("tap", "<Create Review>");
            Do("tap", "<Start Review>");
            WaitFor<ReviewOverviewView>();

            Assert.Contains("Face to face|Location|Riverside office", Shown);
            Assert.True(Current.Started);
            // A started blank review gets the learner's units BA1 and BA2, in that order.
            Assert.Equal(new[] { "BA1", "BA2" }, Current.ReviewUnits.Select(u => u.UnitID));
        }

        [Fact]
        public void TheStartedReviewListsItsCompletedAssessmentsAndUnits()
        {
            OpenReviews();
            TapNear("Remote");
            WaitFor<ReviewOverviewView>();
            TapNear("Completed assessments");
            WaitFor<ReviewCompletedAssessmentsView>();
            // Shown's "|" separators let title, code and the following field be matched as one
            // row.
            Assert.Contains("Stakeholder call observation|A601|", Shown);
            Assert.Contains("Minutes of a team meeting|A598|", Shown);
            Screen.Execute("back");
            WaitFor<ReviewOverviewView>();
            TapNear("Units signed off");
            WaitFor<ReviewUnitsSignedOffView>();
            Assert.Contains("Communication|BA1|", Shown);
        }

        [Fact]
        public void AUnitsProgressAndTheUnitsCommentAreSaved()
        {
            OpenStartedReviewAt<ReviewUnitListView>();
            // The field shows the stored progress of 50; the seeded review has a single unit,
            // which is checked for "75".
            Do("type", "[Progress: 50]", "75");
            Do("tap", "<Next>");
            WaitFor<ReviewAllUnitsView>();
            Do("type", "[Comment on all units", "Both units on track");
            Do("tap", "<Next>");
            WaitFor<ReviewAttachmentsView>();

            Assert.Equal("75", Current.ReviewUnits.Single().Progress);
            Assert.Equal("Both units on track", Current.UnitsComment);
        }

        [Fact]
        public void AFormsTextChoiceAndTableRowAreSaved()
        {
            OpenStartedReviewAt<ReviewFormsView>();
            FillSummary("Met both targets");
            Do("tap", "<Yes>");
            Do("tap", "<Rows>");
            WaitFor<ReviewFormDataTableRowsView>();
            Do("tap", "<Add row>");
            Do("tap", "<Open>");
            WaitFor<ReviewFormDataTableRowControlsView>();
            Do("type", "[Target", "Take the minutes");
            Screen.Execute("back");
            WaitFor<ReviewFormDataTableRowsView>();

            // The check runs against the same data the upload would send: the summary and
            // table-row text as Data values, and the Yes choice as OptionID 1.
            var upload = JsonConvert.SerializeObject(App.Container.Get<ICustomFormDataDataService>().GetAllCustomFormDataForReviewUpload(Current));
            Assert.Contains("\"Data\":\"Met both targets\"", upload);
            Assert.Contains("\"Data\":\"Take the minutes\"", upload);
            Assert.Contains("\"OptionID\":1", upload);
        }

        [Fact]
        public void TypedFeedbackIsSavedAndTheLearnersIsKept()
        {
            OpenReviews();
            var started = Util.GetAllStartedReviews(AppState.LoggedInUser, AppState.SelectedUser).Single();
            // The learner's feedback, from 201 to 100, is inserted directly so the test can show
            // that typing the assessor's feedback keeps it.
            App.Container.Get<IReviewDataService>().InsertReviewFeedback(started.MobileID,
                new Feedback { FromUserID = 201, ToUserID = 100, Subject = "Review Feedback", Text = "<p>Learner note</p>" });
            NextTo<ReviewFeedbackView>();
            Do("type", "[rich text:", "Keep taking notes.");

            Assert.Contains(Current.Feedbacks, f => f.FromUserID == 100 && f.Text == "<p>Keep taking notes.</p>");
            Assert.Contains(Current.Feedbacks, f => f.FromUserID == 201 && f.Text == "<p>Learner note</p>");
        }

        [Fact]
        public void TheAssessorAndTheLearnerSignAndTheUploadReachesTheServer()
        {
            OpenStartedReviewAt<ReviewFormsView>();
            FillSummary("Met both targets");
            Screen.Execute("back");
            Screen.Execute("back");
            WaitFor<ReviewFormsView>();
            Do("tap", "<Next>");
            WaitFor<ReviewFeedbackView>();
            Do("tap", "<Next>");
            WaitFor<ReviewSignatureView>();
            // With below=false, the tap goes to the last tappable line above "Assessor signature",
            // which opens that pad.
            TapNear("Assessor signature", false);
            Sign("Alex Morgan");
            Do("tap", "<Pass to learner>");
            Sign("Priya Shah");
            Do("tap", "<Sync and save>");
            Until("Uploading review successful");
            Screen.Execute("OK");
            WaitFor<ReviewsListView>();

            // After upload the started review leaves the list and nothing stays sync ready; the
            // server copy carries both signatures and the summary.
            Assert.DoesNotContain("Remote", Shown);
            Assert.Empty(Util.GetAllSyncReadyReviews(AppState.LoggedInUser, AppState.SelectedUser));
            var uploaded = OnServer(201).Single(r => r.ID == 652);
            Assert.NotNull(uploaded.AssessorSignature);
            Assert.NotNull(uploaded.LearnerSignature);
            Assert.Contains(uploaded.FormData.Single().ControlData, d => d.Data == "Met both targets");
        }

        [Fact]
        public void ASyncReadyReviewIsUploadedFromTheListAndADeletedOneGoes()
        {
            OpenReviews();
            SignedByTheAssessorOnly();
            Until("Remote");
            TapLast("<button>");
            Until("Review(s) successfully uploaded!");
            Screen.Execute("Okay");
            // The server must hold exactly the signature value set in SignedByTheAssessorOnly.
            Assert.Equal("c2lnbmVk", OnServer(201).Single(r => r.ID == 652).AssessorSignature);

            Do("tap", "<Scheduled>");
            // The seeded scheduled review is selected, so the action button deletes it, and no
            // scheduled review remains.
            Do("tap", "- item 1");
            TapLast("<button>");
            Screen.Execute("DELETE");
            Screen.RunPending();
            Assert.Empty(Util.GetAllScheduledReviews(AppState.LoggedInUser, AppState.SelectedUser));
        }

        [Fact]
        public void UnlockClearsTheSignatures()
        {
            OpenReviews();
            SignedByTheAssessorOnly();
            TapNear("Remote");
            WaitFor<ReviewOverviewView>();
            Do("tap", "<UNLOCK>");
            Screen.Execute("Okay");
            Screen.RunPending();

            // Unlocking clears the assessor signature and sync ready in the stored review.
            Assert.Equal((null, false), (Current.AssessorSignature, Current.SyncReady));
        }

        [Fact]
        public void NextTakesTheStepsTheOrganisationShows()
        {
            OpenReviews();
            var settings = App.Container.Get<IDatabaseConnectionService>().DbMain.GetConnection();
            // Settings 27 and 28 set to false hide both unit pages, so Next from the overview goes
            // to attachments; the navigation stack is checked to confirm they were skipped and not
            // just passed.
            settings.Execute("UPDATE OrganisationSetting SET Value = ? WHERE SettingID IN (?, ?)", "false", 27, 28);
            NextTo<ReviewAttachmentsView>();
            Assert.Contains(Screen.TopPage.Navigation.NavigationStack, p => p is ReviewOverviewView);
            Assert.DoesNotContain(Screen.TopPage.Navigation.NavigationStack, p => p is ReviewUnitListView || p is ReviewAllUnitsView);
            Do("tap", "<Next>");
            WaitFor<ReviewActionsView>();

            // With attachments off too, the overview's Next goes straight to the agreed actions.
            settings.Execute("INSERT INTO OrganisationSetting (OrganisationID, SettingID, Value) VALUES (?, ?, ?)", 1, 25, "false");
            // Two backs return from the actions and attachments pages to the overview, where the
            // inserted setting already takes effect.
            Screen.Execute("back");
            Screen.Execute("back");
            WaitFor<ReviewOverviewView>();
            TapLast("<button>");
            WaitFor<ReviewActionsView>();
        }

        [Fact]
        public void AnUnfilledMandatoryFormSectionStopsSigning()
        {
            OpenStartedReviewAt<ReviewSignatureView>();
            TapNear("Assessor signature", false);
            Sign("Alex Morgan");
            // The summary is mandatory and left empty, so two dialogs appear in turn and the
            // assessor signature is not stored.
            Until("You must complete all mandatory sections of the review, before signing.");
            Screen.Execute("Okay");
            Until("'Summary'  is required!");
            Screen.Execute("OK");

            Assert.Null(Current.AssessorSignature);
        }
    }
}
