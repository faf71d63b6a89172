/*
 * Tests library pieces directly, without the app's screens. They cover creating the main SQLite
 * database and upserting settings into it, parsing an HTTP Link header, building request URLs from
 * the server type, and posting a body through ApiService to a client that records it. Files are
 * created under the Home folder supplied by the TempHome base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Meldaro.Api.Client.Interfaces;
using Meldaro.Api.Enums;
using Meldaro.Api.Requests;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database;
using Xunit;

namespace JalraTo.Tests
{
    public class LibraryTests : TempHome
    {
        [Fact]
        public void MainDatabaseIsCreatedAtTheLatestVersionAndStoresRows()
        {
            var connection = new DatabaseConnectionService();
            // The file name is built from the server type and user ID 7, as the path check below
            // shows; a new file is expected at schema version 5.
            connection.InitDbMain(ServerType.Development, 7);

            Assert.True(File.Exists(Path.Combine(Home, "sDevelopment_u7_maindb.sqlite")));
            Assert.Equal(5, connection.DbMain.GetVersion());

            var settings = new SettingDataService(connection);
            settings.InsertUpdateSettings(new List<Setting> { new Setting { ID = 3, Name = "MaxUploadMB", DefaultValue = "10" } });
            // Setting ID 3 is inserted twice. The second call updates the row in place, so one row
            // remains and its value is "20".
            settings.InsertUpdateSettings(new List<Setting> { new Setting { ID = 3, Name = "MaxUploadMB", DefaultValue = "20" } });

            Assert.Equal("20", settings.GetValueForSetting("MaxUploadMB").DefaultValue);
            Assert.Single(connection.DbMain.Setting.ToList());
        }

        [Fact]
        public void LinkHeaderFindsTheNextLinkAndToleratesAnAbsentHeader()
        {
            // The header holds a first and a next link. NextLink takes the rel="next" URL; a null
            // header or one without next gives null.
            var links = LinkHeader.LinksFromHeader("<http://localhost:14688/api/v2.1/mobile/review/search/Feedback/1/10>; rel=\"first\", " +
                                                   "<http://localhost:14688/api/v2.1/mobile/review/search/Feedback/2/10>; rel=\"next\"");

            Assert.Equal("http://localhost:14688/api/v2.1/mobile/review/search/Feedback/2/10", links.NextLink);
            Assert.Null(LinkHeader.LinksFromHeader(null).NextLink);
            Assert.Null(LinkHeader.LinksFromHeader("<http://localhost:14688/x/1/10>; rel=\"first\"").NextLink);
        }

        [Fact]
        public void RequestsGoToTheSelectedServer()
        {
            var request = EportfolioApiRequest.ForGet("Organisation", "s1", ServerType.Development);

            Assert.Equal("http://localhost:14688/api/v2.1/mobile/", request.BaseUrl);
            Assert.Equal(SyncMethods.GET, request.Method);
            // BaseUrl is resolved from the server type when read, and ServerType.None throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => EportfolioApiRequest.ForGet("Organisation", "s1", ServerType.None).BaseUrl);

            // A ready body is sent as it is.
            var client = new RecordingClient();
            string sent = null;
            // The HttpContent cast binds the call to the overload that takes ready content. Both
            // callbacks set sent, so a failure ends the wait with the error message instead of a
            // timeout.
            new ApiService(client).Request(new EportfolioApiRequest("Support", SyncMethods.POST, ServerType.Development), (HttpContent)new StringContent("TicketID=7"),
                response => sent = client.Body, error => sent = error.Message);
            Assert.True(SpinWait.SpinUntil(() => sent != null, 5000));
            Assert.Equal("TicketID=7", sent);
        }

        /// <summary>
        /// A client that keeps the posted body as a string and answers 200 with empty content; any
        /// GET throws.
        /// </summary>
        private class RecordingClient : IHttpClientWrapper
        {
            public string Body;

            /// <summary>
            /// The header collection is taken from a throwaway HttpRequestMessage, so there is
            /// something to set defaults on.
            /// </summary>
            public HttpRequestHeaders DefaultRequestHeaders { get; } = new HttpRequestMessage().Headers;

            public Task<HttpResponseMessage> GetAsync(Uri uri) => throw new NotSupportedException();

            public async Task<HttpResponseMessage> PostAsync(Uri uri, HttpContent content)
            {
                Body = await content.ReadAsStringAsync();
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("") };
            }
        }
    }
}
