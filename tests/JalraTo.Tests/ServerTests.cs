/*
 * Tests the app's own services without any UI. It resolves them from the app container and runs
 * them against a local EportfolioServer started for each test. The constructor starts the server,
 * initializes the app, creates its databases and chooses the Development server, in that order,
 * before any service is resolved. Each test subscribes to a service's success and error events
 * with a TaskCompletionSource, starts the request, and awaits the outcome with a timeout. The
 * shared LogIn helper returns null on success and the error on failure, and most tests call it
 * first so the later requests carry a session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Meldaro.Api.Responses;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Microsoft.AspNetCore.Builder;
using Ninject;
using Server;
using Xunit;
using ErrorEventArgs = Meldaro.Api.Responses.ErrorEventArgs;
using Task = System.Threading.Tasks.Task;

namespace JalraTo.Tests
{
    /// <summary>
    /// Drives the app's own services, resolved from its container, against the server stand-in
    /// started for each test.
    /// </summary>
    public class ServerTests : TempHome
    {
        /// <summary>
        /// WaitAsync throws a TimeoutException if neither event fires within this time, so a
        /// missing reply fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly WebApplication _server;
        private readonly IAppStateHolder _appState;

        public ServerTests()
        {
            _server = EportfolioServer.Create("http://localhost:14688", Path.Combine(Home, "server"));
            // Blocking on the start task means every test runs with the server already listening.
            _server.StartAsync().GetAwaiter().GetResult();
            Droid.App.Initialize();
            _appState = App.Container.Get<IAppStateHolder>();
            _appState.CreateDatabases();
            _appState.SetServer(ServerType.Development);
        }

        [Fact]
        public async Task LoginNeedsTheRightPasswordAndStoresTheOfflineLogin()
        {
            // A wrong password yields the failure event with HTTP 401.
            Assert.Equal(401, (await LogIn("wrong")).HttpStatusCode);

            Assert.Null(await LogIn("Assessor1!"));
            Assert.NotNull(_appState.SessionID);
            Assert.Equal(100, _appState.LoggedInUser.ID);
            // A successful login also stores an offline record that maps these credentials on the
            // Development server to user 100.
            Assert.Equal(100, App.Container.Get<ILoginDataService>().CheckOfflineUser("amorgan", "Assessor1!", ServerType.Development).UserID);
        }

        [Fact]
        public async Task DownloadsWithoutASessionAreRefused()
        {
            var users = App.Container.Get<IUserApiService>();
            var refused = new TaskCompletionSource<ErrorEventArgs>();
            users.OnSyncLearnersError += (s, e) => refused.TrySetResult(e);
            // Whichever event comes first sets the result; success gives null, so the 401 check
            // below then fails.
            users.OnSyncLearnersSuccess += (s, e) => refused.TrySetResult(null);
            // No login has run, so the request has no session.
            users.SyncLearners();

            Assert.Equal(401, (await refused.Task.WaitAsync(Timeout))?.HttpStatusCode);
        }

        [Fact]
        public async Task SyncUsersStoresTheAssessorsLearners()
        {
            Assert.Null(await LogIn("Assessor1!"));
            var synced = new TaskCompletionSource<bool>();
            var userUtil = App.Container.Get<IUserUtilService>();
            userUtil.OnUtilSyncSuccess += (s, e) => synced.TrySetResult(true);
            userUtil.OnUtilSyncError += (s, e) => synced.TrySetResult(false);
            userUtil.SyncUsers();

            Assert.True(await synced.Task.WaitAsync(Timeout));
            // Each learner is stored once its image has come, after the sync reports.
            var users = App.Container.Get<IUserDataService>();
            // Polls at most 50 times at 100 ms, about five seconds, until both learners are
            // stored.
            for (var i = 0; i < 50 && users.GetLearnersByRelated(100).Count < 2; i++) await Task.Delay(100);
            // Sorting the IDs makes the check independent of the order in which images arrive.
            Assert.Equal(new[] { 201, 202 }, users.GetLearnersByRelated(100).Select(u => u.ID).OrderBy(id => id));
        }

        [Fact]
        public async Task AnUploadedAssessmentIsFoundByTheSearch()
        {
            Assert.Null(await LogIn("Assessor1!"));
            var assessments = App.Container.Get<IAssessmentApiService>();
            var uploaded = new TaskCompletionSource<JsonResponseObject>();
            assessments.OnSyncAssessmentUpSuccess += (s, r) => uploaded.TrySetResult(r);
            assessments.OnSyncAssessmentUpError += (s, e) => uploaded.TrySetResult(null);
            // MobileID 7 is the app-side identifier that the server is expected to return in its
            // response.
            assessments.SyncAssessmentUp(new Assessment { MobileID = 7, LearnerID = 203, AssessorID = 100, Title = "Site visit", CreatedOn = DateTime.UtcNow, StartOn = DateTime.UtcNow });

            var response = (await uploaded.Task.WaitAsync(Timeout))?.Deserialize<AssessmentResponse>();
            Assert.Equal(7, response?.MobileID);

            var found = new TaskCompletionSource<List<Assessment>>();
            assessments.OnSyncAssessmentSuccess += (s, list) => found.TrySetResult(list);
            assessments.OnSyncAssessmentError += (s, e) => found.TrySetResult(null);
            assessments.SyncAssessmentDown(203, 30);

            // A null result becomes an empty list, so Assert.Single fails with a count rather than
            // a null reference.
            var assessment = Assert.Single(await found.Task.WaitAsync(Timeout) ?? new List<Assessment>());
            // The downloaded assessment carries the server ID from the upload response and the
            // same title.
            Assert.Equal((response.ServerID, "Site visit"), (assessment.ID, assessment.Title));
        }

        /// <summary>
        /// Logs the assessor in with the password; null on success, else the failure.
        /// </summary>
        private async Task<ErrorEventArgs> LogIn(string password)
        {
            // Both handlers are attached before Login is called, so a quick reply cannot be
            // missed.
            var login = App.Container.Get<ILoginApiService>();
            var done = new TaskCompletionSource<ErrorEventArgs>();
            login.UsernameLoginReceived += (s, e) => done.TrySetResult(null);
            login.LoginFailedReceived += (s, e) => done.TrySetResult(e);
            _appState.Username = "amorgan";
            _appState.Password = password;
            login.Login();
            return await done.Task.WaitAsync(Timeout);
        }

        /// <summary>
        /// The server is stopped and disposed before the base class arranges removal of the
        /// temporary folder.
        /// </summary>
        public override void Dispose()
        {
            _server.StopAsync().GetAwaiter().GetResult();
            _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            base.Dispose();
        }
    }
}
