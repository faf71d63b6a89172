/*
 * Tests the assessor's learner screens after logging in through LoggedInHost, mostly by calling
 * SyncAll first so the local databases hold the learners' records. Each test then drives the
 * rendered screen with TapNear, Do and WaitFor, and checks either the text joined by Shown or
 * values read from the app's container. Screen reads compare whole runs of lines joined with "|",
 * so a count is matched together with the label above it.
 */
using System;
using Task = System.Threading.Tasks.Task;
using JalraTo.ViewModels;
using JalraTo.Views;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Ninject;
using Xamarin.Forms;
using Xunit;

namespace JalraTo.Tests
{
    /// <summary>
    /// The assessor's learners: synced down from the server stand-in, then opened, counted and
    /// picked, from a user name login on the Development server.
    /// </summary>
    public class LearnersTests : LoggedInHost
    {
        [Fact]
        public void SyncAllDownloadsEachLearnerAndTheDashboardCountsTheirRecords()
        {
            SyncAll();
            // The logged-in assessor has two stored assessments for learner 201, read from the
            // local database rather than the server.
            Assert.Equal(2, App.Container.Get<IAssessmentUtilService>().GetAllAssessments(LoggedIn, Learner(201)).Count);
            Assert.NotEmpty(App.Container.Get<ILearningAimDataService>().GetLearningAimByUserID(201));

            // TapNear with its default below=true taps the first numbered element from the name's
            // line downward, which opens that learner's dashboard.
            TapNear("Priya Shah");
            WaitFor<AssessorLearnersDashboardView>();
            Assert.Contains("Priya Shah|On programme|Progress: 25 %", Shown);
            // Assessment, review and plan counts for the one learner; the assessor dashboard in
            // the next test shows larger totals for the same labels.
            Assert.Contains("Assessments|Pending: 1|Upcoming: 0|Sync ready: 1|Reviews|Scheduled: 1|Started: 1|Sync ready: 0|Plans|Pending: 1", Shown);
        }

        [Fact]
        public void TheAssessorDashboardCountsEveryLearnersRecords()
        {
            SyncAll();
            TapNear("Tom Baker");
            WaitFor<AssessorLearnersDashboardView>();
            Do("tap", "<My dashboard>");
            WaitFor<AssessorDashboardView>();
            Assert.Contains("Assessments|Pending: 1|Upcoming: 1|Sync ready: 1|Reviews|Scheduled: 2|Started: 1|Sync ready: 0|Plans|Pending: 2", Shown);
            // Opening the dashboard through My dashboard leaves this flag set in the shared app
            // state.
            Assert.True(App.Container.Get<IAppStateHolder>().FromAssessorDashboard);
        }

        [Fact]
        public void ThePickerClosesThenSendsTheChosenLearnerOrTheCancel()
        {
            SyncAll();
            User picked = null;
            var cancelled = false;
            // The handler keeps the user only if the list is already back on top, so a message
            // sent before the picker closed leaves picked null and the wait below fails.
            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected", (sender, user) => picked = Top is AssessorLearnersListView ? user : null);
            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled", sender => cancelled = Top is AssessorLearnersListView);

            // The push is not awaited; WaitFor runs the screen until the picker page is shown.
            Top.Navigation.PushModalAsync(new AssessorLearnerPickerView());
            WaitFor<AssessorLearnerPickerView>();
            // below=false taps the nearest numbered element above the learner's name.
            TapNear("Tom Baker", false);
            // RunUntil keeps running the screen for up to five seconds and returns false if the
            // message never arrives.
            Assert.True(Screen.RunUntil(() => picked != null, TimeSpan.FromSeconds(5)));
            Assert.Equal(202, picked.ID);

            Top.Navigation.PushModalAsync(new AssessorLearnerPickerView());
            WaitFor<AssessorLearnerPickerView>();
            // Going back without choosing sends the cancel message rather than a selection.
            Screen.Execute("back");
            Assert.True(Screen.RunUntil(() => cancelled, TimeSpan.FromSeconds(5)));
            // The subscriptions are removed so later tests are not affected by these handlers.
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected");
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
        }

        [Fact]
        public void SyncSettingsKeepWholeNumberRangesForTheSync()
        {
            SyncAll();
            TapNear("Priya Shah");
            WaitFor<AssessorLearnersDashboardView>();
            Do("tap", "<Settings>");
            WaitFor<SettingsView>();
            TapNear("Sync settings");
            WaitFor<SyncView>();

            // A non-numeric value makes Save show a whole-number error instead of leaving the
            // page.
            Do("type", "[Plans: days after", "a week");
            Do("tap", "<Save>");
            Until("whole number");
            Screen.Execute("OK");
            Do("type", "[Plans: days after", "5");
            Do("tap", "<Save>");
            WaitFor<SettingsView>();
            // The saved plans value is stored in the app state as PlanToRange.
            Assert.Equal(5, App.Container.Get<IAppStateHolder>().PlanToRange);
        }

        [Fact]
        public void SyncWithTheServerGoneMarksEachLearnerFailed()
        {
            SyncAll();
            TapNear("Priya Shah", false);
            TapNear("Tom Baker", false);
            Do("tap", "<Sync>");
            var page = WaitFor<AssessorLearnersSyncView>();
            // The first Select All tap leaves nothing chosen, so the sync button answers with the
            // prompt below; the second tap chooses everything again.
            TapNear("Select All", false);
            Do("tap", "<button>");
            Until("Please select what to sync");
            Screen.Execute("OK");

            TapNear("Select All", false);
            // Stopping the local server makes every request fail with a refused connection.
            Task.Run(() => _server.StopAsync()).Wait();
            // The session renewal would fail first; the sync itself starts here.
            ((AssessorLearnersSyncViewModel)page.BindingContext).PerformSync();
            Until("Connection refused");
            Screen.Execute("OK");
            Until("Sync failed for");
            // Both learners are named, in either order, so the pattern accepts both orders.
            Assert.Matches("Sync failed for (Priya Shah, Tom Baker|Tom Baker, Priya Shah)", Screen.Render());
            Assert.Contains("<Continue>", Screen.Render());
        }

        private User LoggedIn => App.Container.Get<IAppStateHolder>().LoggedInUser;

        private static User Learner(int id) => App.Container.Get<IUserDataService>().GetUserById(id);
    }
}
