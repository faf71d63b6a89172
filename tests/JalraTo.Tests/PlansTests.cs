/*
 * Drives the app's plan screens and checks the results in the local database and on the server.
 * Each test opens learner 201's dashboard, which syncs the learners and selects the learner, then
 * works the plans list. Pending, Stored plans and task criteria are read through container
 * services keyed by IAppStateHolder, and the screens update its LoggedInUser, SelectedUser,
 * PlanMobileID and PlanTaskMobileID. The seeded plan is opened by its title and walked page by
 * page with NextTo. Uploads are checked by syncing learner 201's plans down and finding plan 681.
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
using Xunit;
using Task = System.Threading.Tasks.Task;

namespace JalraTo.Tests
{
    /// <summary>
    /// Plans of a synced learner (Priya Shah, whose seeded plan has an activity and an assessment
    /// task): listed, created, planned task by task, filled in, signed and uploaded to the server
    /// stand-in, from the learner dashboard's Plans button.
    /// </summary>
    public class PlansTests : LoggedInHost
    {
        private static IPlanUtilService Util => App.Container.Get<IPlanUtilService>();

        private static IAppStateHolder State => App.Container.Get<IAppStateHolder>();

        /// <summary>
        /// This depends on SelectedUser, which is set by opening the dashboard, so it is valid only
        /// after OpenPlans; it is read again on every access.
        /// </summary>
        private static List<Plan> Pending => Util.GetAllPendingPlans(State.LoggedInUser, State.SelectedUser);

        private void OpenPlans()
        {
            OpenDashboard("Priya Shah");
            Do("tap", "<Plans>");
            WaitFor<PlansListView>();
            // Waiting for the seeded plan's title makes sure the list has loaded before any tap.
            Until("Monthly assessment visit");
        }

        /// <summary>
        /// Opens the seeded plan and goes on with Next to the page of type T.
        /// </summary>
        private void OpenSeededPlanAt<T>() where T : Xamarin.Forms.Page
        {
            TapNear("Monthly assessment visit");
            NextTo<T>();
        }

        private void NextTo<T>() where T : Xamarin.Forms.Page
        {
            // The loop taps forward until the top page is T. Each tap must change the page within
            // 5 s, so an unreachable T ends in a failed assertion rather than looping forever.
            while (!(Top is T))
            {
                var page = Top;
                // On the feedback page the forward control is rendered as "<button>" rather than
                // "<Next>".
                TapLast(Top is PlanFeedbackView ? "<button>" : "<Next>");
                Assert.True(Screen.RunUntil(() => Top != page, TimeSpan.FromSeconds(5)), Screen.Render());
            }
        }

        /// <summary>
        /// Taps the last element shown as the text: the list's action button, or a page's Next.
        /// </summary>
        private void TapLast(string text = "<button>")
        {
            var line = Screen.Render().Split('\n').Last(l => l.Contains(text) && int.TryParse(l.Substring(0, 3), out _));
            Screen.Execute("tap " + line.Substring(0, 3).Trim());
            Screen.RunPending();
        }

        /// <summary>
        /// pad names both buttons, so "Assessor" taps "&lt;Assessor signature&gt;" and then
        /// "&lt;Save assessor signature&gt;".
        /// </summary>
        private void Sign(string pad, string name)
        {
            Do("tap", $"<{pad} signature>");
            Do("type", "[signature pad", name);
            Do("tap", $"<Save {pad.ToLowerInvariant()} signature>");
        }

        private static void MakeSeededPlanSyncReady()
        {
            // Single throws unless exactly one plan is pending, so this is only called before any
            // other plan is created. The Issues text marks the upload so it can be found on the
            // server later.
            var plan = Util.LoadPlan(Pending.Single().MobileID);
            plan.Issues = "Sent from the list";
            Util.MakeSyncReadySavePlan(plan);
        }

        private List<Plan> OnServer()
        {
            var api = App.Container.Get<IPlanApiService>();
            var found = new System.Threading.Tasks.TaskCompletionSource<List<Plan>>();
            // The handler is attached before the down-sync starts and removed after the 10 s wait;
            // TrySetResult ignores any later events.
            EventHandler<List<Plan>> done = (s, list) => found.TrySetResult(list);
            api.OnSyncPlanSuccess += done;
            api.SyncPlanDown(201);
            Assert.True(Screen.RunUntil(() => found.Task.IsCompleted, TimeSpan.FromSeconds(10)));
            api.OnSyncPlanSuccess -= done;
            return found.Task.Result;
        }

        [Fact]
        public void ATapOpensAPlanALongPressSelectsItAndDeleteTrashesIt()
        {
            OpenPlans();
            // The visit, 10:00 UTC, is 23:00 the day before here; opening and leaving keeps it.
            var visitStart = Util.LoadPlan(Pending.Single().MobileID).Visit.DateFrom;
            var zone = Environment.GetEnvironmentVariable("TZ");
            // The old value is kept, so the finally block can restore it; ClearCachedData makes
            // TimeZoneInfo.Local read the changed TZ.
            Environment.SetEnvironmentVariable("TZ", "Pacific/Pago_Pago");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Do("tap", "<button>");
                WaitFor<PlanOverviewView>();
                Screen.Execute("back");
                WaitFor<PlansListView>();
            }
            finally
            {
                // This restores the zone even when a step fails, so later tests run in the
                // original zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
            Assert.Equal(visitStart, Util.LoadPlan(Pending.Single().MobileID).Visit.DateFrom);

            // A long press selects the plan without opening it, so the list stays on top.
            Do("hold", "<button>");
            Assert.IsType<PlansListView>(Top);
            TapLast();
            Until("Are you sure");
            Screen.Execute("DELETE");
            // The delete is awaited until the pending list is empty, because it completes after
            // the tap.
            Assert.True(Screen.RunUntil(() => Pending.Count == 0, TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void APlanIsCreatedBlankOrFromATemplateAndAClosedPickerCancels()
        {
            OpenPlans();
            TapLast();
            Screen.Execute("Create blank plan");
            WaitFor<PlanOverviewView>();
            Screen.Execute("back");
            WaitFor<PlansListView>();
            // A blank plan gets a default title beginning with "Assessment Plan - ".
            Assert.Contains(Pending, p => p.Title.StartsWith("Assessment Plan - "));

            var cancelled = false;
            // The subscription is made before the picker closes, so the cancel message cannot be
            // missed; it is removed right after, keyed by this test object.
            Xamarin.Forms.MessagingCenter.Subscribe<JalraTo.ViewModels.PlanTemplateListViewModel>(this, "PlanTemplatePicker_Cancelled", sender => cancelled = true);
            TapLast();
            Screen.Execute("Create plan from template");
            WaitFor<PlanTemplateListView>();
            Screen.Execute("back");
            WaitFor<PlansListView>();
            Assert.True(Screen.RunUntil(() => cancelled, TimeSpan.FromSeconds(5)));
            Xamarin.Forms.MessagingCenter.Unsubscribe<JalraTo.ViewModels.PlanTemplateListViewModel>(this, "PlanTemplatePicker_Cancelled");
            TapLast();
            Screen.Execute("Create plan from template");
            WaitFor<PlanTemplateListView>();
            Do("tap", "- item 1");
            WaitFor<PlanOverviewView>();
            Do("tap", "<Next>");
            WaitFor<PlanTaskListView>();
            Until("Observe a stakeholder call");
            // The seeded, blank and templated plans make three pending plans.
            Assert.Equal(3, Pending.Count);
        }

        [Fact]
        public void TasksAreAddedAndACriterionTickIsStoredAndItsUntickRemoved()
        {
            OpenPlans();
            OpenSeededPlanAt<PlanTaskListView>();
            Do("tap", "<Add task>");
            Screen.Execute("Activity task");
            WaitFor<PlanActivityTaskView>();
            Do("type", "[Details", "Read the company handbook");
            Do("tap", "<Create Activity Task>");
            WaitFor<PlanTaskListView>();
            Until("Read the company handbook");

            Do("tap", "<Add task>");
            Screen.Execute("Assessment task");
            WaitFor<PlanAssessmentTaskView>();
            Do("pick", "of Observation", "Observation");
            Do("tap", "<Criteria>");
            WaitFor<PlanAssessmentTaskCriteriaView>();
            Do("tap", "<Criteria>");
            Do("tap", "<+ Add criteria>");
            WaitFor<PlanAssessmentTaskLAView>();
            Do("tap", "<Units>");
            WaitFor<PlanAssessmentTaskLAUnitView>();
            Do("tap", "<Outcomes>");
            WaitFor<PlanAssessmentTaskOutcomeView>();
            Do("tap", "<Criteria>");
            WaitFor<PlanAssessmentTaskLACriteriaView>();

            var criteria = App.Container.Get<IPlanTaskDataService>();
            TapNear("1.1.", false);
            // Ticking 1.1 stores criterion rule 1111 for the task that State.PlanTaskMobileID
            // names, and a second tap unticks it and removes the row.
            Assert.Equal(1111, criteria.GetCriteriaPlanTaskMobileID(State.PlanTaskMobileID).Single().RuleID);
            TapNear("1.1.", false);
            Assert.Empty(criteria.GetCriteriaPlanTaskMobileID(State.PlanTaskMobileID));
            // The seeded plan's two tasks plus the activity and assessment tasks added here make
            // 4.
            Assert.Equal(4, Util.LoadPlan(Pending.Single().MobileID).PlanTasks.Count);
        }

        [Fact]
        public void AFilledInPlanIsSignedByBothAndSyncedUpToTheServer()
        {
            OpenPlans();
            OpenSeededPlanAt<PlanAttachmentsView>();
            Do("tap", "<Add attachment>");
            Screen.Execute("Create");
            Screen.Execute("Take Photo");
            Until(".jpg");
            NextTo<PlanFormsView>();
            Do("tap", "<Open>");
            WaitFor<PlanFormSectionsView>();
            Do("tap", "<Open>");
            WaitFor<PlanFormControlsView>();
            Do("type", "[Meeting point", "Reception");
            // Two backs leave the controls and sections pages for the forms list.
            Screen.Execute("back");
            Screen.Execute("back");
            WaitFor<PlanFormsView>();
            NextTo<PlanIssuesView>();
            Do("type", "[Issues", "None so far");
            NextTo<PlanFeedbackView>();
            Do("type", "[rich text", "Well prepared");
            NextTo<PlanSignatureView>();
            // The typed feedback must already be stored before signing starts.
            Assert.Contains(Util.GetPlanByMobileID(State.PlanMobileID).Feedbacks, f => f.Text.Contains("Well prepared"));

            Sign("Assessor", "Alex Morgan");
            Do("tap", "<Pass to learner>");
            WaitFor<PlanFeedbackView>();
            NextTo<PlanSignatureView>();
            Sign("Learner", "Priya Shah");
            Do("tap", "<Sync and save>");
            Until("Sync complete");
            Screen.Execute("OK");
            WaitFor<PlansListView>();

            // A successful sync and save leaves nothing pending locally, so the check moves to
            // server plan 681.
            Assert.Empty(Pending);
            var uploaded = OnServer().Single(p => p.ID == 681);
            Assert.Equal("None so far", uploaded.Issues);
            Assert.NotNull(uploaded.LearnerSignature);
            // The form data is serialized to JSON so the typed meeting point can be found without
            // knowing its shape.
            Assert.Contains("Reception", JsonConvert.SerializeObject(uploaded.CustomFormData));
            Assert.Single(uploaded.Attachments);
        }

        [Fact]
        public void ASelectedSyncReadyPlanUploadsFromTheListThenTheRestGoes()
        {
            OpenPlans();
            TapLast();
            Screen.Execute("Create blank plan");
            WaitFor<PlanOverviewView>();
            Do("type", "[Title", "Closed at once");
            Do("tap", "<Close>");
            WaitFor<PlansListView>();
            // Once this plan is sync ready it is no longer pending, so the Single calls below find
            // only the seeded plan.
            Util.MakeSyncReadySavePlan(Util.LoadPlan(Pending.Single(p => p.Title == "Closed at once").MobileID));
            var undated = Util.LoadPlan(Pending.Single().MobileID).PlanTasks.First();
            // The seeded plan's first task loses its due date, so the upload must cope with a task
            // that has none.
            undated.DueOn = null;
            App.Container.Get<IPlanTaskDataService>().InsertUpdatePlanTask(undated);
            MakeSeededPlanSyncReady();
            Do("tap", "<Sync Ready>");
            Do("tap", "- item 1");
            // Item 1 is selected, so the action button uploads only that plan and one sync-ready
            // plan remains.
            TapLast();
            Until("successfully uploaded");
            Screen.Execute("Okay");
            Assert.Single(Util.GetAllSyncReadyPlans(State.LoggedInUser, State.SelectedUser));

            // With nothing selected, the action button uploads the rest.
            TapLast();
            Until("successfully uploaded");
            Screen.Execute("Okay");
            Assert.Empty(Util.GetAllSyncReadyPlans(State.LoggedInUser, State.SelectedUser));
            // The seeded plan reaches the server with its Issues text, even with its undated task.
            Assert.Equal("Sent from the list", OnServer().Single(p => p.ID == 681).Issues);
        }

        [Fact]
        public void AMandatoryFieldLeftEmptyStopsTheSigning()
        {
            OpenPlans();
            OpenSeededPlanAt<PlanSignatureView>();
            Sign("Assessor", "Alex Morgan");
            // Signing with the mandatory meeting point empty raises two dialogs in turn, and no
            // assessor signature is stored.
            Until("You must complete all mandatory sections");
            Assert.Null(Util.GetPlanByMobileID(State.PlanMobileID).AssessorSignature);
            Screen.Execute("Okay");
            Until("'Meeting point'  is required!");
            Screen.Execute("OK");
        }

        [Fact]
        public void AFailedUploadKeepsThePlanReadyToSync()
        {
            OpenPlans();
            MakeSeededPlanSyncReady();
            Do("tap", "<Sync Ready>");
            // The server is stopped after the plan is made ready, so only the upload fails, and
            // the plan stays sync ready.
            Task.Run(() => _server.StopAsync()).Wait();
            TapLast();
            Until("Connection refused");
            Screen.Execute("OK");
            Assert.Single(Util.GetAllSyncReadyPlans(State.LoggedInUser, State.SelectedUser));
        }
    }
}
