using System;
using System.IO;
using System.Linq;
using JalraTo.Views;
using Microsoft.AspNetCore.Builder;
using Xunit;
using Task = System.Threading.Tasks.Task;

namespace JalraTo.Tests
{
    /// <summary>
    /// The app with the server stand-in running, logged in by user name (amorgan) on the
    /// Development server, with the steps that sync the learners and open one's dashboard.
    /// </summary>
    public abstract class LoggedInHost : AppHost
    {
        protected readonly WebApplication _server;

        protected LoggedInHost()
        {
            _server = Server.EportfolioServer.Create("http://localhost:14688", Path.Combine(Home, "server"));
            Task.Run(() => _server.StartAsync()).Wait();
            WaitFor<LoginView>();
            Do("type", "[User name or e-mail", "#DEVELOPER");
            Do("pick", "[Server", "Development");
            Do("type", "[User name or e-mail", "amorgan");
            Do("type", "[Password", "Assessor1!");
            Do("tap", "<Login>");
            WaitFor<AssessorLearnersListView>();
        }

        /// <summary>
        /// Sync all, then Continue back to the list. The sync button lies over its picture, with no
        /// text of its own.
        /// </summary>
        protected void SyncAll()
        {
            Do("tap", "<Sync all>");
            WaitFor<AssessorLearnersSyncView>();
            Do("tap", "<button>");
            Until("Sync complete");
            Do("tap", "<Continue>");
            WaitFor<AssessorLearnersListView>();
            Until("Tom Baker");
        }

        /// <summary>
        /// Syncs the learners, then opens the learner's dashboard.
        /// </summary>
        protected void OpenDashboard(string learner)
        {
            SyncAll();
            TapNear(learner);
            WaitFor<AssessorLearnersDashboardView>();
        }

        protected void Until(string text)
        {
            Assert.True(Screen.RunUntil(() => Screen.Render().Contains(text), TimeSpan.FromSeconds(20)), Screen.Render());
        }

        /// <summary>
        /// Taps the first element below the line that holds the text, or the last one above it.
        /// </summary>
        protected void TapNear(string text, bool below = true)
        {
            var lines = Screen.Render().Split('\n').ToList();
            var at = lines.FindIndex(l => l.Contains(text));
            var near = below ? lines.Skip(at) : lines.Take(at).Reverse();
            Screen.Execute("tap " + near.First(l => int.TryParse(l.Substring(0, Math.Min(3, l.Length)), out _)).Substring(0, 3).Trim());
            Screen.RunPending();
        }

        protected string Shown => string.Join("|", Screen.Render().Split('\n').Select(l => l.Trim()));

        public override void Dispose()
        {
            Task.Run(() => _server.StopAsync()).Wait();
            base.Dispose();
        }
    }
}
