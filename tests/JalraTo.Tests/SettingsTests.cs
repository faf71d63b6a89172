using System.IO;
using JalraTo.Views;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Ninject;
using Xunit;

namespace JalraTo.Tests
{
    /// <summary>
    /// Progress, settings, support, visits and tasks, from a synced learner's dashboard.
    /// </summary>
    public class SettingsTests : LoggedInHost
    {
        private void OpenSettings()
        {
            OpenDashboard("Priya Shah");
            Do("tap", "<Settings>");
            WaitFor<SettingsView>();
        }

        [Fact]
        public void ProgressShowsTheLearnersOwnAimUnitsOutcomesAndCriteria()
        {
            // Tom has not covered 1.1; Priya, on the same standard, has.
            OpenDashboard("Tom Baker");
            Do("tap", "<Progress>");
            WaitFor<ProgressLearningAimView>();
            Assert.Contains("Business Administrator Level 3|Progress: 10%", Shown);
            TapNear("Business Administrator Level 3", false);
            WaitFor<ProgressLearningAimUnitView>();
            TapNear("Progress: 20%", false);
            WaitFor<ProgressLearningAimOutcomeView>();
            Assert.Contains("1.1. Chooses a suitable channel 0/1 0%", Shown);
            Do("tap", "- item 1");
            WaitFor<ProgressCriteriaView>();
            Assert.Contains("1.1. Chooses a suitable channel|0/1 0%|", Shown);
        }

        [Fact]
        public void SettingsShowTheCentreSettingsOpenHelpAndLogOut()
        {
            OpenSettings();
            Assert.Contains("'ReviewSingleUnit' Setting : Disabled|'ReviewAllUnits' Setting: Enabled", Shown);
            TapNear("Help");
            WaitFor<HelpScreensView>();
            Do("tap", "[switch: on]");
            Assert.False(App.Container.Get<IAppStateHolder>().ShowTutorial);
            Do("tap", "<Close>");
            WaitFor<SettingsView>();

            Do("tap", "<Log Out>");
            WaitFor<LoginView>();
            Assert.Null(App.Container.Get<IAppStateHolder>().LoggedInUser);
        }

        [Fact]
        public void SupportNeedsContactAndDetailsThenShowsTheTicket()
        {
            OpenSettings();
            TapNear("Support");
            WaitFor<SupportView>();
            Do("type", "[Contact details", "amorgan@riverside.example");
            Do("tap", "<Send");
            Assert.Contains("<Send> (disabled)", Shown);

            Do("type", "[Details", "The app closes when I open a plan");
            Do("tap", "<Send>");
            Until("Successful");
            var ticket = App.Container.Get<IAppStateHolder>().TicketNumber;
            Assert.Contains($"[Ticket number (if you have one): {ticket}]", Shown);
            Assert.Single(Directory.GetDirectories(Path.Combine(Home, "server", "support")));
        }

        [Fact]
        public void VisitsAndTasksListWhatTheServerHolds()
        {
            OpenSettings();
            var database = App.Container.Get<IDatabaseConnectionService>().DbMain;
            database.DeleteAll<Visit>();
            database.DeleteAll<Task>();

            TapNear("Visits");
            WaitFor<VisitsView>();
            Until("Face to Face");
            Screen.Execute("back");
            WaitFor<SettingsView>();
            TapNear("Tasks");
            WaitFor<TaskView>();
            Until("Countersign Priya's observation.");
        }

        [Fact]
        public void OfflineKeychainLoginIsMarkedOffline()
        {
            var appState = App.Container.Get<IAppStateHolder>();
            appState.LogOut();
            Assert.True(App.Container.Get<IUserUtilService>().LoginOfflineWithKeychainUser(new KeychainUser { UserID = 100 }));
            Assert.True(appState.LoggedOnOffline);
        }
    }
}
