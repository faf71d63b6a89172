/*
 * Tests the login page against a local EportfolioServer that each test starts with its own data
 * folder under Home. The constructor waits for the login page, types #DEVELOPER into the user name
 * field and picks the Development server; each test then enters its own credentials. The tests
 * cover a user name login, refused credentials, e-mail login with a one-time code and account
 * choice, and offline login from stored credentials. Dispose stops the server before the base
 * cleanup runs.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using JalraTo.Views;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Microsoft.AspNetCore.Builder;
using Ninject;
using OtpNet;
using Xunit;

namespace JalraTo.Tests
{
    /// <summary>
    /// Logs in from the app's start, on the Development server that the server stand-in answers.
    /// </summary>
    public class LoginTests : AppHost
    {
        private readonly WebApplication _server;

        public LoginTests()
        {
            _server = Server.EportfolioServer.Create("http://localhost:14688", Path.Combine(Home, "server"));
            // Running StartAsync through Task.Run and waiting blocks the constructor until the
            // server listens, without its continuations needing the calling thread's context.
            Task.Run(() => _server.StartAsync()).Wait();
            WaitFor<LoginView>();
            Do("type", "[User name or e-mail", "#DEVELOPER");
            Do("pick", "[Server", "Development");
        }

        /// <summary>
        /// Only fills the form and taps Login; each caller then waits for the page or dialog it
        /// expects.
        /// </summary>
        private void Login(string username, string password)
        {
            Do("type", "[User name or e-mail", username);
            Do("type", "[Password", password);
            Do("tap", "<Login>");
        }

        private void Answer(string dialogText, string button)
        {
            // Waits up to ten seconds for the dialog text; if it never shows, the failure message
            // is the rendered screen.
            Assert.True(Screen.RunUntil(() => Screen.Render().Contains(dialogText), TimeSpan.FromSeconds(10)), Screen.Render());
            Screen.Execute(button);
        }

        [Fact]
        public void UserNameLoginLandsOnTheLearnerList()
        {
            Login("amorgan", "Assessor1!");

            WaitFor<AssessorLearnersListView>();
            Assert.Equal(100, App.Container.Get<IAppStateHolder>().LoggedInUser.ID);
        }

        [Fact]
        public void MissingOrWrongCredentialsAreRefused()
        {
            Login("amorgan", "");
            Answer("Please enter your user name", "OK");

            Login("amorgan", "Wrong123!");
            Answer("did not match our records", "OK");
            // After both refusals the login page is still on top.
            Assert.IsType<LoginView>(Top);
        }

        [Fact]
        public void EmailLoginChecksTheCodeThenPicksAnAccount()
        {
            Login("alex.morgan@riverside.example", "Keychain1!");
            WaitFor<MFAEnterCodeView>();

            Do("type", "[Code", "000000");
            Do("tap", "<Continue>");
            Assert.True(Screen.RunUntil(() => Screen.Render().Contains("validation unsuccessful"), TimeSpan.FromSeconds(10)), Screen.Render());

            // The current TOTP code, computed with OtpNet from the same secret bytes the server
            // checks against.
            Do("type", "[Code", new Totp(Encoding.UTF8.GetBytes("RIVERSIDE1")).ComputeTotp());
            Do("tap", "<Continue>");
            WaitFor<KeychainView>();

            // Choosing the second keychain entry logs in as user 101 rather than 100.
            Do("tap", "- item 2");
            WaitFor<AssessorLearnersListView>();
            Assert.Equal(101, App.Container.Get<IAppStateHolder>().LoggedInUser.ID);
        }

        [Fact]
        public void OfflineLoginNeedsTheStoredPassword()
        {
            Login("amorgan", "Assessor1!");
            WaitFor<AssessorLearnersListView>();
            var appState = App.Container.Get<IAppStateHolder>();
            var userUtil = App.Container.Get<IUserUtilService>();
            // LogOut clears the session, so the next two checks use only the credentials stored by
            // the online login.
            appState.LogOut();

            appState.SetUsername("amorgan");
            appState.SetPassword("Wrong123!");
            Assert.False(userUtil.LoginOffline());

            appState.SetPassword("Assessor1!");
            // The same user name with the right password succeeds offline and marks the session as
            // offline.
            Assert.True(userUtil.LoginOffline());
            Assert.True(appState.LoggedOnOffline);
            Assert.Equal(100, appState.LoggedInUser.ID);
        }

        public override void Dispose()
        {
            Task.Run(() => _server.StopAsync()).Wait();
            base.Dispose();
        }
    }
}
