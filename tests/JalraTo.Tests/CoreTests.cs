/*
 * Exercises the core services directly, without the UI, inside the temporary home that the base
 * class provides. Each test gets its own database connection service, an app state holder built on
 * it and a util service built on that state. The sync test points the development server at a
 * local HttpListener, answers requests on a background task with fixed JSON and bytes, then waits
 * on the sync's success or error event before checking what the database and the profile image
 * folder hold.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Meldaro.Api.Client;
using Meldaro.Api.Proxy;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Api;
using Meldaro.Services.Database;
using Meldaro.Services.Util;
using Xunit;
using File = System.IO.File;
using Task = System.Threading.Tasks.Task;

namespace JalraTo.Tests
{
    public class CoreTests : TempHome
    {
        private readonly DatabaseConnectionService _connection = new DatabaseConnectionService();
        private readonly AppStateHolder _appState;
        private readonly UtilService _util;

        public CoreTests()
        {
            // Construction order matters: the state holder needs the connection, and the util
            // service needs the state holder, whose server list it changes when developer mode is
            // toggled.
            _appState = new AppStateHolder(_connection);
            _util = new UtilService(_appState);
        }

        [Fact]
        public void IsEmailTellsAnAddressFromAUserName()
        {
            // Upper-case addresses also pass, and null gives false rather than an exception.
            Assert.True(_util.IsEmail("jo.smith@example.org"));
            Assert.True(_util.IsEmail("JO.SMITH@EXAMPLE.ORG"));
            Assert.False(_util.IsEmail("jsmith"));
            Assert.False(_util.IsEmail(null));
        }

        [Fact]
        public void DeveloperServersAreOfferedOnlyInDeveloperMode()
        {
            // The development server is hidden until developer mode is on; the toggle returns the
            // new mode, so true the first time and false the second.
            Assert.DoesNotContain(_appState.Servers, s => s.ServerId == ServerType.Development);

            Assert.True(_util.ToggleDeveloperMode());
            Assert.Contains(_appState.Servers, s => s.ServerId == ServerType.Development);
            _appState.SetServer(ServerType.Development);
            Assert.Equal("http://localhost:14688", _appState.GetSelectedServer().BaseUrl);

            // Leaving developer mode also moves the selection off Development back to Live.
            Assert.False(_util.ToggleDeveloperMode());
            Assert.Equal(ServerType.Live, _appState.SelectedServer);
        }

        [Fact]
        public void OfflineLoginNeedsTheRightPassword()
        {
            // The login table has to be created before a login user can be stored.
            _connection.InitDbLogin();
            var logins = new LoginDataService(_connection, _util, new UserDataService(_connection, _appState));
            logins.InsertUpdateLoginUser(new LoginUser { Username = "jsmith", Password = _util.CalculateHash("secret1"), ServerID = ServerType.Development, UserID = 5, AllowedOffline = true });

            // "JSmith" finds the user stored as "jsmith", so the name is matched without regard to
            // case, while the wrong password gives null.
            Assert.Equal(5, logins.CheckOfflineUser("JSmith", "secret1", ServerType.Development).UserID);
            Assert.Null(logins.CheckOfflineUser("jsmith", "secret2", ServerType.Development));
        }

        [Fact]
        public async Task SyncUsersStoresTheAssessorsLearnersAndTheirImages()
        {
            _appState.SetServer(ServerType.Development);
            // Serve answers only requests whose X-SessionID header is "s1", so this value must
            // match it.
            _appState.SessionID = "s1";
            _appState.SetMainUserDatabase(9);
            var users = new UserDataService(_connection, _appState);
            var assessor = new User { ID = 9, Role = RoleType.Assessor, OrganisationID = 7 };
            users.InsertUpdateUser(assessor);
            _appState.SetAppStateUser(assessor);

            // The listener binds the development server's base URL and must be started before the
            // sync begins; disposing it at the end of the test makes GetContext throw, which ends
            // Serve.
            using var server = new HttpListener();
            server.Prefixes.Add("http://localhost:14688/");
            server.Start();
            _ = Task.Run(() => Serve(server));

            var userUtil = new UserUtilService(new UserApiService(_appState, new ApiService(new HttpClientWrapper(new NoProxy()))),
                users, _util, _appState, null, null, null);
            // TrySetResult lets only the first event count; an error event yields false and fails
            // the assertion, and WaitAsync throws if neither comes within 10 seconds.
            var synced = new TaskCompletionSource<bool>();
            userUtil.OnUtilSyncSuccess += (s, e) => synced.TrySetResult(true);
            userUtil.OnUtilSyncError += (s, e) => synced.TrySetResult(false);
            userUtil.SyncUsers();

            Assert.True(await synced.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            // Each learner is stored once its image has come, after the sync reports.
            for (var i = 0; i < 50 && users.GetLearnersByRelated(9).Count == 0; i++) await Task.Delay(100);

            Assert.Equal("Amy", users.GetLearnersByRelated(9).Single().FirstName);
            // ID 300 comes from the search whose body has no role 1, and it is expected back with
            // the Employer role.
            Assert.Equal(RoleType.Employer, users.GetUserById(300).Role);
            // The image file name is built from the server type, the user ID and "mugshot".
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Home, "ProfileImages", "sDevelopment_u101_mugshot.dat")));
        }

        /// <summary>
        /// Answers the user search by role, the learner's details and image, for session s1 only.
        /// </summary>
        private static void Serve(HttpListener server)
        {
            while (server.IsListening)
            {
                HttpListenerContext context;
                // GetContext blocks until a request comes; when the listener is closed it throws,
                // and the loop ends.
                try { context = server.GetContext(); } catch (Exception) { return; }

                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var path = context.Request.Url.AbsolutePath;
                // Both searches end in "User/Search", so the role-1 test must come first; the
                // trailing comma in "\"Role\":1," keeps a role such as 10 from matching. Any other
                // path gets an empty reply.
                byte[] reply = Encoding.UTF8.GetBytes(
                    path.EndsWith("User/Search") && body.Contains("\"Role\":1,") ? "[{\"ID\":101,\"FirstName\":\"Amy\",\"Role\":1}]"
                    : path.EndsWith("User/Search") ? "[{\"ID\":300,\"FirstName\":\"Acme\"}]"
                    : path.EndsWith("User/101") ? "{\"ID\":101,\"FirstName\":\"Amy\",\"Role\":1,\"OrganisationID\":7}"
                    : "");
                // The image request gets raw bytes instead of the empty text reply, so it passes
                // the length check below.
                if (path.EndsWith("Mugshot/101")) reply = new byte[] { 1, 2, 3 };
                // A request gets 200 only with session s1 and a non-empty reply; for example
                // "User/999" with s1 gets an empty body and 404.
                context.Response.StatusCode = context.Request.Headers["X-SessionID"] == "s1" && reply.Length > 0 ? 200 : 404;
                context.Response.OutputStream.Write(reply);
                context.Response.Close();
            }
        }

        private class NoProxy : IProxyInfoProvider
        {
            /// <summary>
            /// Returns no proxy settings, so the HTTP client is built with no proxy.
            /// </summary>
            public WebProxy GetProxySettings() => null;
        }
    }
}
