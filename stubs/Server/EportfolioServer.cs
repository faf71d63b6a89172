// Stand-in for the e-portfolio server the app syncs with: the mobile API under /api/v2.1/mobile/ on
// the address of the code's own Development server. It logs users in (user name or keychain e-mail,
// MFA pin as a TOTP of the account's key), serves the organisation's and the learners' data from
// seed.json, and keeps what the app uploads in memory so that a later search returns it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using OtpNet;

namespace Server
{
    /// <summary>
    /// The server's state: the seed data, the sessions and keychain tokens it issued, and the records
    /// uploaded to it. Requests are served one at a time, as the app sends them.
    /// </summary>
    public partial class EportfolioServer
    {
        /// <summary>
        /// Builds an ASP.NET Core minimal-API host under /api/v2.1/mobile whose endpoints read a
        /// JSON seed loaded at construction. A middleware collapses repeated slashes, trims a
        /// trailing slash and holds a one-slot semaphore around each request, so the dictionaries
        /// and lists the handlers share are touched by one request at a time. Login goes either by
        /// user name and password straight to a session GUID, or by keychain e-mail and password to
        /// a token that then unlocks the MFA checks (a TOTP over the key's UTF-8 bytes), the
        /// account choice and the session. Endpoints mapped by MapDownloads and MapRecords sit
        /// behind a filter that needs an X-SessionID header naming a known session.
        /// </summary>
        public const string Mobile = "/api/v2.1/mobile";

        private readonly JsonObject _seed;
        private readonly string _dataDirectory;
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        private readonly Dictionary<string, int> _sessions = new Dictionary<string, int>();
        private readonly Dictionary<Guid, KeychainToken> _tokens = new Dictionary<Guid, KeychainToken>();
        private int _nextId = 1000;

        private class KeychainToken
        {
            public JsonObject Keychain;
            public bool MFAPassed;
        }

        private EportfolioServer(string seedFile, string dataDirectory)
        {
            _seed = JsonNode.Parse(File.ReadAllText(seedFile)).AsObject();
            _dataDirectory = dataDirectory;
            LoadRecords();
        }

        /// <summary>
        /// Builds the server on the given address, with the seed read from seed.json beside the
        /// assembly. Run it, or StartAsync / StopAsync it in-process.
        /// </summary>
        public static WebApplication Create(string url = "http://localhost:14688", string dataDirectory = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            var app = builder.Build();
            var server = new EportfolioServer(Path.Combine(AppContext.BaseDirectory, "seed.json"),
                dataDirectory ?? Path.Combine(AppContext.BaseDirectory, "data"));

            app.Use(async (context, next) =>
            {
                // The learner-status endpoints start with "/", so the app sends "mobile//user/...";
                // login endpoints end with "/".
                var path = Regex.Replace(context.Request.Path.Value ?? "", "/{2,}", "/");
                context.Request.Path = path.Length > 1 ? path.TrimEnd('/') : path;
                await server._gate.WaitAsync();
                try
                {
                    await next(context);
                }
                finally
                {
                    server._gate.Release();
                }
            });
            app.UseRouting();

            var api = app.MapGroup(Mobile);
            server.MapLogin(api);
            var session = api.MapGroup("").AddEndpointFilter(async (context, next) =>
                server.SessionUser(context.HttpContext) != null ? await next(context)
                    : string.IsNullOrEmpty(context.HttpContext.Request.Headers["X-SessionID"]) ? Error(401, -4, "No Session id supplied")
                    : Error(401, -1, "Invalid SessionID"));
            server.MapDownloads(session);
            server.MapRecords(session);
            return app;
        }

        #region Login

        private void MapLogin(RouteGroupBuilder api)
        {
            api.MapPost("/User/Auth", (HttpContext c) =>
            {
                var user = Seed("Users").FirstOrDefault(u => S(u["Password"]) != null
                    && string.Equals(S(u["Username"]), c.Request.Headers["X-Username"], StringComparison.OrdinalIgnoreCase)
                    && S(u["Password"]) == c.Request.Headers["X-Password"]);
                return user == null ? Error(401, -66, "Invalid credentials") : Results.Text(NewSession(I(user["ID"])));
            });

            api.MapPost("/keychain/auth", (HttpContext c) =>
            {
                var keychain = Seed("Keychains").FirstOrDefault(k =>
                    string.Equals(S(k["Email"]), c.Request.Headers["X-Email"], StringComparison.OrdinalIgnoreCase)
                    && S(k["Password"]) == c.Request.Headers["X-Password"]);
                if (keychain == null)
                {
                    return Error(401, -66, "Invalid credentials");
                }
                var token = Guid.NewGuid();
                _tokens[token] = new KeychainToken { Keychain = keychain };
                return Results.Text(token.ToString("D"));
            });

            api.MapPost("/keychain/IsMFAEnabled", (HttpContext c) => WithToken(c, token =>
            {
                var key = S(token.Keychain["MFAKey"]);
                var enabled = B(token.Keychain["MFAEnabled"]);
                return Json(new JsonObject
                {
                    ["MFAEnabled"] = enabled,
                    ["MFARegistrationKeyAvailable"] = key != null,
                    ["MFAStatus"] = !enabled ? "Disabled" : token.MFAPassed ? "Passed" : "Required",
                    ["IsMFAPassed"] = token.MFAPassed,
                    ["IsMFARegistered"] = key != null
                });
            }));

            api.MapGet("/keychain", (HttpContext c) => WithToken(c, token =>
            {
                var keychain = token.Keychain.DeepClone().AsObject();
                keychain.Remove("Password");
                keychain.Remove("MFAKey");
                keychain.Remove("MFAEnabled");
                return Json(keychain);
            }));

            api.MapPost("/user/keychainauth", (HttpContext c) => WithToken(c, token =>
            {
                int.TryParse(c.Request.Headers["X-UserID"], out var userId);
                return Items(token.Keychain["Accounts"]).Any(a => I(a["meldaRoUserID"]) == userId) && User(userId) != null
                    ? Results.Text(NewSession(userId))
                    : Error(401, -63, "Invalid User ID");
            }));

            api.MapPost("/keychain/ValidateUserPin", (HttpContext c) => WithToken(c, token =>
            {
                var totp = Totp(token);
                if (totp == null || !totp.VerifyTotp(c.Request.Headers["X-UserPin"].ToString(), out _, VerificationWindow.RfcSpecifiedNetworkDelay))
                {
                    return Error(401, -66, "Invalid credentials");
                }
                token.MFAPassed = true;
                return Results.Ok();
            }));

            // Stands in for the e-mail service: the code is printed on the server's console.
            api.MapPost("/keychain/EmailUserPin", (HttpContext c) => WithToken(c, token =>
            {
                var totp = Totp(token);
                if (totp == null)
                {
                    return Error(400, -45, "No MFA key for this keychain");
                }
                Console.WriteLine($"MFA code for {S(token.Keychain["Email"])}: {totp.ComputeTotp()}");
                return Results.Ok();
            }));

            // Asked for the keychain's accounts before any session exists, so no session is needed.
            api.MapGet("/Mugshot/{id:int}", (int id) =>
                User(id) == null ? Error(404, -73, "User not found") : Results.Bytes(Mugshot(id), "image/png"));
        }

        private string NewSession(int userId)
        {
            var session = Guid.NewGuid().ToString("N");
            _sessions[session] = userId;
            return session;
        }

        private JsonObject SessionUser(HttpContext c)
        {
            return _sessions.TryGetValue(c.Request.Headers["X-SessionID"].ToString(), out var id) ? User(id) : null;
        }

        private IResult WithToken(HttpContext c, Func<KeychainToken, IResult> action)
        {
            return Guid.TryParse(c.Request.Headers["X-KeychainToken"], out var guid) && _tokens.TryGetValue(guid, out var token)
                ? action(token)
                : Error(401, -45, "Invalid token supplied");
        }

        /// <summary>
        /// The account's key as plain text, as the app's authenticator library takes it: its UTF-8
        /// bytes are the secret, 30-second steps, 6 digits.
        /// </summary>
        private static Totp Totp(KeychainToken token)
        {
            var key = S(token.Keychain["MFAKey"]);
            return key == null ? null : new Totp(Encoding.UTF8.GetBytes(key), 30, OtpHashMode.Sha1, 6);
        }

        #endregion

        #region Organisation and learner data

        private void MapDownloads(RouteGroupBuilder api)
        {
            api.MapGet("/User", (HttpContext c) => Json(Public(SessionUser(c))));

            api.MapGet("/User/{id:int}", (int id) => User(id) == null ? Error(404, -73, "User not found") : Json(Public(User(id))));

            // Learners are those the session's assessor is the default assessor of, employers those
            // of the assessor's learners.
            api.MapPost("/User/Search", async (HttpContext c) =>
            {
                var me = SessionUser(c);
                var role = I((await Body(c))?["Role"]);
                var learners = Seed("Users").Where(u => I(u["Role"]) == 1 && I(u["DefaultAssessorID"]) == I(me["ID"])).ToList();
                var users = Seed("Users").Where(u => I(u["Role"]) == role && I(u["OrganisationID"]) == I(me["OrganisationID"]));
                users = role == 1 ? learners
                    : role == 40 ? users.Where(u => learners.Any(l => I(l["DefaultEmployerID"]) == I(u["ID"])))
                    : users;
                return Json(List(users.Select(Public)));
            });

            api.MapGet("/Organisation", (HttpContext c) =>
            {
                var organisation = _seed["Organisation"].DeepClone().AsObject();
                organisation["Methods"] = List(Org(c, "Methods").Select(m => m["ID"]));
                return Json(organisation);
            });
            api.MapGet("/Setting", () => Json(List(Seed("Settings"))));
            api.MapGet("/Term", () => Json(List(Seed("Terms"))));
            api.MapGet("/Classroom", (HttpContext c) => Json(List(Org(c, "Classrooms"))));
            api.MapGet("/Method", (HttpContext c) => Json(List(Org(c, "Methods"))));
            api.MapGet("/Outcome", (HttpContext c) => JsonOrEmpty(Org(c, "Outcomes")));
            api.MapGet("/Organisation/{id:int}/LearnerStatuses", (int id) =>
                JsonOrEmpty(Seed("LearnerStatuses").Where(s => I(s["OrganisationID"]) == id)));
            api.MapGet("/writtenQuestionForm", (HttpContext c) => Json(List(Org(c, "WrittenQuestionForms"))));
            api.MapGet("/customform", () => JsonOrEmpty(Seed("CustomForms")));

            api.MapGet("/assessmentTemplate", (HttpContext c) =>
            {
                var me = SessionUser(c);
                return Json(List(Seed("AssessmentTemplates").Where(t => I(t["Type"]) == 1
                    ? I(t["TemplateOrganisationID"]) == I(me["OrganisationID"])
                    : I(t["UserID"]) == I(me["ID"]))));
            });

            api.MapPost("/AssessmentPlanTemplate/Search/{page:int}/{size:int}", async (HttpContext c, int page, int size) =>
            {
                var organisationId = I((await Body(c))?["OrganisationID"]);
                var templates = Seed("PlanTemplates").Where(t => I(t["TemplateOrganisationID"]) == organisationId)
                    .Skip(Math.Max(page - 1, 0) * size).Take(size).Select(t =>
                    {
                        var template = t.DeepClone().AsObject();
                        template["Tasks"] = List(Seed("PlanTemplateTasks").Where(k => I(k["PlanTemplateID"]) == I(t["ID"])).Select(k => k["ID"]));
                        return template;
                    });
                return Json(List(templates));
            });

            api.MapGet("/AssessmentPlanTemplateTask", (HttpContext c) =>
            {
                var templates = Org(c, "PlanTemplates", "TemplateOrganisationID").Select(t => I(t["ID"])).ToList();
                return JsonOrEmpty(Seed("PlanTemplateTasks").Where(k => templates.Contains(I(k["PlanTemplateID"]))));
            });

            api.MapPost("/review/types", async (HttpContext c) =>
            {
                var body = await Body(c);
                return JsonOrEmpty(Seed("ReviewTypes").Where(t => I(t["OrganisationID"]) == I(body?["OrganisationID"])
                    && (B(body?["Archive"]) || !B(t["IsArchived"]))));
            });

            api.MapGet("/user/{id:int}/LearningAim", (int id) => Json(List(LearningAims(id))));

            api.MapGet("/user/{id:int}/Standard", (int id) =>
            {
                var standards = LearningAims(id).Select(a => I(a["StandardID"])).ToList();
                return Json(List(Seed("Standards").Where(s => standards.Contains(I(s["ID"])))));
            });

            api.MapGet("/Task", (HttpContext c) =>
            {
                var me = I(SessionUser(c)["ID"]);
                return Json(List(Seed("Tasks").Where(t => I(t["ToUserID"]) == me || I(t["FromUserID"]) == me)));
            });

            api.MapPost("/user/{id:int}/LearnerStatus", async (HttpContext c, int id) =>
            {
                var body = await Body(c);
                if (User(id) == null)
                {
                    return Error(404, -73, "User not found");
                }
                User(id)["LearnerStatusID"] = I(body?["ID"]);
                return Results.NoContent();
            });

            api.MapPost("/user/{id:int}/LearnerStatus/Clear", (int id) =>
            {
                if (User(id) == null)
                {
                    return Error(404, -73, "User not found");
                }
                User(id)["LearnerStatusID"] = null;
                return Results.NoContent();
            });
        }

        private JsonObject User(int id)
        {
            return Seed("Users").FirstOrDefault(u => I(u["ID"]) == id);
        }

        /// <summary>
        /// A user as the API shows it: without the password it logs in with.
        /// </summary>
        private static JsonObject Public(JsonObject user)
        {
            var copy = user.DeepClone().AsObject();
            copy.Remove("Password");
            return copy;
        }

        private IEnumerable<JsonObject> LearningAims(int userId)
        {
            return Seed("LearningAims").Where(a => I(a["UserID"]) == userId);
        }

        /// <summary>
        /// The seed list's entries of the session user's organisation.
        /// </summary>
        private IEnumerable<JsonObject> Org(HttpContext c, string list, string key = "OrganisationID")
        {
            var organisationId = I(SessionUser(c)["OrganisationID"]);
            return Seed(list).Where(o => I(o[key]) == organisationId);
        }

        private IEnumerable<JsonObject> Seed(string list)
        {
            return (_seed[list] as JsonArray ?? new JsonArray()).OfType<JsonObject>();
        }

        #endregion
    }
}
