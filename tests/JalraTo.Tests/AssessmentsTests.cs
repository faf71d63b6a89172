/*
 * Drives the app through its rendered screen to test assessments. Each test logs in through the
 * base class, syncs the learners and opens a learner's assessments list. It then acts on the
 * screen by tapping, typing and picking, matching on rendered text. The tap helpers find an
 * element by the numeric tap index in the first three characters of a rendered line. Results are
 * checked through services taken from App.Container: Stored reads the local database, and OnServer
 * syncs a learner's assessments down from the server. Opening the list comes first in each test,
 * because that is where the learners are synced and selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalraTo.Views;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Ninject;
using Xunit;
using Task = System.Threading.Tasks.Task;

namespace JalraTo.Tests
{
    /// <summary>
    /// Assessments of the synced learners: listed, created, recorded step by step, signed and
    /// uploaded to the server stand-in, from the learner dashboard's Assessments button.
    /// </summary>
    public class AssessmentsTests : LoggedInHost
    {
        /// <summary>
        /// The service is resolved from the container on every access; nothing is cached between
        /// tests.
        /// </summary>
        private static IAssessmentUtilService Util => App.Container.Get<IAssessmentUtilService>();

        /// <summary>
        /// OpenDashboard runs a full sync first, so each test starts from freshly synced seeded
        /// data.
        /// </summary>
        private void OpenAssessments(string learner)
        {
            OpenDashboard(learner);
            Do("tap", "<Assessments>");
            WaitFor<AssessmentsListView>();
        }

        /// <summary>
        /// Taps the last element shown as the text: the list's action button, or a step's Next.
        /// </summary>
        private void TapLast(string text = "<button>")
        {
            // A line qualifies only when its first three characters parse as an int, the tap
            // index. Last is used because the action button or Next is rendered after the content
            // that may hold the same text. For example, a line " 7 <button>" becomes "tap 7".
            var line = Screen.Render().Split('\n').Last(l => l.Contains(text) && int.TryParse(l.Substring(0, 3), out _));
            Screen.Execute("tap " + line.Substring(0, 3).Trim());
            Screen.RunPending();
        }

        /// <summary>
        /// From the list, opens the assessment and goes through its steps with Next, count times.
        /// </summary>
        private void OpenAndNext(string title, int count)
        {
            // TapNear with its default below=true taps the first tappable line at or after the
            // title.
            TapNear(title);
            WaitFor<AssessmentOverviewView>();
            // A count of 0 leaves the test on the overview page.
            Next(count);
        }

        private void Next(int count)
        {
            for (var i = 0; i < count; i++)
            {
                // The current page is kept so the wait below can tell that the tap moved on; a
                // Next that stays on its page fails the test after 5 s and prints the screen.
                var page = Top;
                TapLast();
                Assert.True(Screen.RunUntil(() => Top != page, TimeSpan.FromSeconds(5)), Screen.Render());
            }
        }

        /// <summary>
        /// then is the button tapped after Create Assessment, such as "&lt;Continue Later&gt;", and
        /// it decides whether the new assessment is left or started.
        /// </summary>
        private void CreateBlank(string title, string then)
        {
            TapLast();
            // The menu entry is chosen from the action sheet that the list's action button opened.
            Screen.Execute("Create blank Assessment");
            WaitFor<AssessmentCreateView>();
            Do("type", "[Assessment title", title);
            Do("pick", "[Select primary method", "Observation");
            Do("tap", "<Create Assessment>");
            Do("tap", then);
        }

        private void Sign(string who)
        {
            Do("tap", $"<{who}>");
            Do("type", "[signature pad: blank]", who + " signs");
            Do("tap", "<Save>");
        }

        /// <summary>
        /// This finds the assessment by title among the logged-in user's assessments for the
        /// learner (201 unless given), then reloads the full record by MobileID. It returns null
        /// when no assessment has that title, which the delete and validation tests rely on.
        /// </summary>
        private static Assessment Stored(string title, int learner = 201)
        {
            var user = App.Container.Get<IAppStateHolder>().LoggedInUser;
            var learnerUser = App.Container.Get<IUserDataService>().GetUserById(learner);
            var found = Util.GetAllAssessments(user, learnerUser).FirstOrDefault(a => a.Title == title);
            return found == null ? null : App.Container.Get<IAssessmentDataService>().GetAssessmentByMobileID(found.MobileID);
        }

        /// <summary>
        /// The handler is attached before SyncAssessmentDown starts, and the wait pumps the screen
        /// for up to 10 s. Only the success event is awaited, so a failed sync ends in the timeout
        /// assertion. TrySetResult ignores any later events, and a null list becomes an empty one.
        /// </summary>
        private List<Assessment> OnServer(int learner)
        {
            var api = App.Container.Get<IAssessmentApiService>();
            var found = new System.Threading.Tasks.TaskCompletionSource<List<Assessment>>();
            EventHandler<List<Assessment>> done = (s, list) => found.TrySetResult(list);
            api.OnSyncAssessmentSuccess += done;
            api.SyncAssessmentDown(learner, 30);
            Assert.True(Screen.RunUntil(() => found.Task.IsCompleted, TimeSpan.FromSeconds(10)));
            api.OnSyncAssessmentSuccess -= done;
            return found.Task.Result ?? new List<Assessment>();
        }

        [Fact]
        public void CreateBlankWithMethodsAndStartIt()
        {
            OpenAssessments("Priya Shah");
            TapLast();
            Screen.Execute("Create blank Assessment");
            WaitFor<AssessmentCreateView>();
            Do("tap", "<Create Assessment>");
            // Create Assessment tapped with no title or method must store nothing.
            Assert.Null(Stored("Phone call observation"));

            Do("type", "[Assessment title", "Phone call observation");
            Do("pick", "[Select primary method", "Observation");
            Do("tap", "<Secondary methods>");
            WaitFor<AssessmentSecondaryMethodsView>();
            TapNear("Professional discussion", false);
            TapNear("Written questions", false);
            Do("tap", "<Done>");
            WaitFor<AssessmentCreateView>();
            Do("tap", "Per criteria");
            Do("tap", "<Create Assessment>");
            Do("tap", "<Start Assessment>");
            WaitFor<AssessmentOverviewView>();

            // Shown joins trimmed lines with "|", so a label and its value read as "label|value".
            Assert.Contains("Secondary methods|Professional discussion,", Shown);
            var assessment = Stored("Phone call observation");
            // The tuple checks started, method 1 and per-criteria type in one assertion; the
            // secondary methods are stored as IDs 2 and 3 with a trailing ", " in the string form.
            Assert.Equal((true, 1, AssessmentType.PerCriteria), (assessment.Started, assessment.MethodID, assessment.AssessmentType));
            Assert.Equal(new[] { 2, 3 }, assessment.SecondaryMethods);
            Assert.Equal("Professional discussion, Written questions, ", assessment.SecondaryMethodsString);
        }

        [Fact]
        public void CreateFromATemplateForALearnerPickedOnTheAssessorDashboard()
        {
            OpenDashboard("Priya Shah");
            Do("tap", "<My dashboard>");
            WaitFor<AssessorDashboardView>();
            Do("tap", "<Assessments>");
            WaitFor<AssessmentsListView>();
            TapLast();
            Screen.Execute("Create Assessment from template");
            WaitFor<AssessorLearnerPickerView>();
            TapNear("Tom Baker", false);
            WaitFor<AssessmentTemplateListView>();
            TapNear("Stakeholder communication observation", false);
            WaitFor<AssessmentCreateView>();
            Do("tap", "<Create Assessment>");
            Do("tap", "<Continue Later>");
            WaitFor<AssessmentsListView>();

            // The learner picked on the assessor dashboard is learner 202, so the lookup passes
            // that ID.
            var assessment = Stored("Stakeholder communication observation", 202);
            Assert.Equal((1, 1, AssessmentType.PerCriteria), (assessment.TemplateID, assessment.MethodID, assessment.AssessmentType));
            // The template contributes its single criterion, rule 1111.
            Assert.Equal(1111, Assert.Single(assessment.Criteria).RuleID);
        }

        [Fact]
        public void ACriterionIsAddedThroughAimUnitAndOutcome()
        {
            OpenAssessments("Priya Shah");
            OpenAndNext("Stakeholder call observation", 1);
            Do("tap", "<Add criteria>");
            WaitFor<AssessmentLearningAimView>();
            TapNear("Business Administrator", false);
            WaitFor<AssessmentLearningAimUnitView>();
            TapNear("BA2 Record keeping", false);
            WaitFor<AssessmentLearningAimOutcomeView>();
            TapNear("1.1. Files documents correctly", false);
            // The counter includes the criterion being added, so the total is 2 here.
            Until("(1 criteria selected, total: 2 )");
            Do("tap", "<Select>");
            WaitFor<AssessmentCriteriaView>();

            Until("BA2 Record keeping, 1.1 Files documents correctly");
            // The seeded assessment already holds rules 1111 and 1112; the outcome adds 1211, and
            // the IDs are sorted before comparing.
            Assert.Equal(new[] { 1111, 1112, 1211 }, Stored("Stakeholder call observation").Criteria.Select(c => c.RuleID).OrderBy(i => i));
        }

        [Fact]
        public void AWrittenQuestionIsAnswered()
        {
            OpenAssessments("Priya Shah");
            // The questions assessment is listed under the Sync Ready tab, so the tab must be
            // chosen before opening it.
            Do("tap", "<Sync Ready>");
            OpenAndNext("Communication questions", 1);
            WaitFor<AssessmentWrittenQuestionListView>();
            Assert.Contains("When it is urgent.", Shown);
            TapNear("When would you phone", false);
            WaitFor<AssessmentWrittenQuestionView>();
            Do("type", "[Type your answer here", "When the supplier must act today.");
            Do("tap", "<Done>");
            WaitFor<AssessmentWrittenQuestionListView>();

            Until("When the supplier must act today.");
            // The answer is stored against written question 1, the one tapped above.
            Assert.Equal("When the supplier must act today.", Stored("Communication questions").WrittenQuestionAnswers.Single(a => a.WrittenQuestionID == 1).Answer);
        }

        [Fact]
        public void TypedFeedbackAndWrittenEvidenceAreSaved()
        {
            OpenAssessments("Priya Shah");
            // Two Nexts reach the written evidence page, and two more after typing reach the
            // feedback page.
            OpenAndNext("Stakeholder call observation", 2);
            Do("type", "[Type your written evidence here", "Phoned, then confirmed by e-mail.");
            Next(2);
            WaitFor<AssessmentFeedbackView>();
            Do("type", "[rich text:", "Well paced call.");

            var assessment = Stored("Stakeholder call observation");
            // The evidence is kept as the assessment's single document version; the feedback is
            // stored from user 100 as an HTML paragraph.
            Assert.Equal("Phoned, then confirmed by e-mail.", assessment.DocumentVersions.Single().Content);
            Assert.Contains(assessment.Feedbacks, f => f.FromUserID == 100 && f.Text == "<p>Well paced call.</p>");
        }

        [Fact]
        public void TheAssessorAndTheLearnerSignAndTheUploadReachesTheServer()
        {
            OpenAssessments("Priya Shah");
            // Three Nexts reach the attachments page, where taking a photo adds list item 1.
            OpenAndNext("Stakeholder call observation", 3);
            Do("tap", "<Add attachment>");
            Screen.Execute("Create");
            Screen.Execute("Take Photo");
            Until("- item 1");
            Next(1);
            Do("type", "[rich text:", "Well paced call.");
            Next(2);
            Sign("Assessor");
            Do("tap", "<Pass to learner>");
            WaitFor<AssessmentFeedbackView>();
            Do("type", "[rich text: ]", "Thanks.");
            Next(1);
            // The learner's time is typed as minutes text and is stored as the number 40.
            Do("type", "[Learner time", "40");
            Next(1);
            Sign("Learner");
            Do("tap", "<Pass back to assessor>");
            Do("tap", "<Finish>");
            Do("tap", "<Pass to employer>");
            Sign("Employer");
            Do("tap", "<Finish>");
            Do("tap", "<Sync and save>");
            Until("Sync complete");
            Screen.Execute("OK");
            WaitFor<AssessmentsListView>();

            // A completed upload removes the assessment locally, so it is then checked on the
            // server as ID 601. The server must give the attachment an ID above 0.
            Assert.Null(Stored("Stakeholder call observation"));
            var uploaded = OnServer(201).Single(a => a.ID == 601);
            Assert.NotNull(uploaded.AssessorSignature);
            Assert.NotNull(uploaded.LearnerSignature);
            Assert.NotNull(uploaded.EmployerSignature);
            Assert.Equal(40, uploaded.LearnerTime);
            Assert.True(Assert.Single(uploaded.Attachments).ID > 0);
        }

        [Fact]
        public void SigningFollowsTheOrderAndUnlockClearsTheSignatures()
        {
            OpenAssessments("Priya Shah");
            // Six Nexts from the overview reach the signature page.
            OpenAndNext("Stakeholder call observation", 6);
            WaitFor<AssessmentSignatureView>();
            // The learner pad is tapped before the assessor has signed, and no Save must appear,
            // so signing out of order is refused.
            Do("tap", "<Learner>");
            Assert.DoesNotContain("<Save>", Shown);

            Sign("Assessor");
            // The assessor's signature alone makes the assessment sync ready.
            Assert.True(Stored("Stakeholder call observation").SyncReady);
            Do("tap", "<Continue>");
            WaitFor<AssessmentsListView>();
            Do("tap", "<Sync Ready>");
            // A count of 0 opens the overview, where UNLOCK is offered for a sync-ready
            // assessment.
            OpenAndNext("Stakeholder call observation", 0);
            Do("tap", "<UNLOCK>");
            Screen.Execute("Okay");
            Screen.RunPending();

            var assessment = Stored("Stakeholder call observation");
            // Unlocking clears the assessor signature and takes the assessment out of sync ready.
            Assert.Equal((null, false), (assessment.AssessorSignature, assessment.SyncReady));
        }

        [Fact]
        public void DeletedAssessmentsLeaveTheListOneAfterAnother()
        {
            OpenAssessments("Tom Baker");
            // Both drafts belong to learner 202 and are listed under the Upcoming tab.
            CreateBlank("First draft", "<Continue Later>");
            CreateBlank("Second draft", "<Continue Later>");
            WaitFor<AssessmentsListView>();
            Do("tap", "<Upcoming>");
            foreach (var title in new[] { "First draft", "Second draft" })
            {
                TapNear(title, false);
                // With the draft selected, the last action button is delete, and the dialog's
                // DELETE confirms it.
                TapLast();
                Screen.Execute("DELETE");
                Screen.RunPending();
                Assert.Null(Stored(title, 202));
            }
            // The seeded assessment of the same learner stays after both deletes.
            Assert.Contains("Customer query discussion", Shown);
        }

        [Fact]
        public void AnUploadErrorKeepsTheAssessmentAndTheRestOfTheBatchGoesUp()
        {
            OpenAssessments("Priya Shah");
            // LoadAssessment returns the stored stakeholder assessment itself; giving it ID 9999
            // and saving it sync ready makes the server reject its upload with "Invalid assessment
            // id".
            var unknown = Util.LoadAssessment(Stored("Stakeholder call observation").MobileID);
            unknown.ID = 9999;
            Util.MakeSyncReadySaveAssessment(unknown);
            Do("tap", "<Sync Ready>");
            Until("Stakeholder call observation");
            TapLast();
            Until("Invalid assessment id");
            Screen.Execute("OK");
            Screen.RunPending();

            Assert.Contains("Stakeholder call observation", Shown);
            Assert.DoesNotContain("Communication questions", Shown);
            // The other sync-ready assessment in the batch is uploaded and removed locally, while
            // the rejected one is kept and still listed.
            Assert.Null(Stored("Communication questions"));
            Assert.NotNull(Stored("Stakeholder call observation"));
        }
    }
}
