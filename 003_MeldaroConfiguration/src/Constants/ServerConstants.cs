/*
 * Holds the endpoint strings for each server environment: shared relative API path segments plus,
 * per environment, an API host, a learning-journal host, a login site and usually a Facebook app
 * id. ServerUtil copies the per-environment values into one Server record per ServerType, and
 * Server takes the three path segments as fixed property values. The fields are static readonly
 * rather than const, so other assemblies read the current value at run time instead of a copy
 * fixed when they were compiled.
 */
namespace Meldaro.Configuration.Constants
{
    public class ServerConstants
    {
        /// <summary>
        /// The path segments start and end with a slash while the API base URLs have no trailing
        /// slash, so a base followed by a segment has exactly one separator between them.
        /// </summary>
        public static readonly string MOBILE_API_V2 = "/api/v2.1/mobile/";
        public static readonly string BASELINE_API_V2 = "/api/v2.1/";
        public static readonly string LEARNING_JOURNAL_API_V1 = "/api/";
        /// <summary>
        /// The QA, Office and Development app ids sit here rather than beside their environments'
        /// URLs; both development records share DEV_FACEBOOK_APP_ID.
        /// </summary>
        public static readonly string QA_FACEBOOK_APP_ID = "<facebook-app-id-live>";
        public static readonly string OFFICE_FACEBOOK_APP_ID = "<facebook-app-id-office>";
        public static readonly string DEV_FACEBOOK_APP_ID = "<facebook-app-id-dev>";

        public static readonly string LIVE_API_BASE_URL = "https://wsapi.portal.example";
        public static readonly string LIVE_LEARNING_JOURNAL_BASE_URL = "https://Learning.portal.example";
        public static readonly string LIVE_LOGIN_BASE_URL = "https://login.portal.example";
        public static readonly string LIVE_FACEBOOK_APP_ID = "<facebook-app-id-live>";

        public static readonly string DEMO_API_BASE_URL = "https://wsapi2.portal.example";
        public static readonly string DEMO_LEARNING_JOURNAL_BASE_URL = "https://Learningdemo.portal.example";
        /// <summary>
        /// Demo signs in through the same login site as Live, and QA does as well.
        /// </summary>
        public static readonly string DEMO_LOGIN_BASE_URL = "https://login.portal.example";
        public static readonly string DEMO_FACEBOOK_APP_ID = "<facebook-app-id-live>";

        public static readonly string BETA_API_BASE_URL = "https://wsapibeta.portal.example";
        public static readonly string BETA_LEARNING_JOURNAL_BASE_URL = "https://Learningbeta.portal.example";
        public static readonly string BETA_LOGIN_BASE_URL = "https://loginbeta.portal.example";
        public static readonly string BETA_FACEBOOK_APP_ID = "<facebook-app-id-beta>";

        public static readonly string QA_API_BASE_URL = "https://wsapi3.portal.example";
        public static readonly string QA_LEARNING_JOURNAL_BASE_URL = "";
        public static readonly string QA_LOGIN_BASE_URL = "https://login.portal.example";

        public static readonly string OFFICE_API_BASE_URL = "https://wsapi-office.portal.example";
        public static readonly string OFFICE_LEARNING_JOURNAL_BASE_URL = "";
        public static readonly string OFFICE_LOGIN_BASE_URL = "https://login-office.portal.example";

        public static readonly string UAT1_API_BASE_URL = "https://wsapiuat1.portal.example";
        public static readonly string UAT1_LEARNING_JOURNAL_BASE_URL = "https://Learninguat1.portal.example";
        /// <summary>
        /// The UAT1 and UAT2 login URLs end in a slash, unlike the other login URLs.
        /// </summary>
        public static readonly string UAT1_LOGIN_BASE_URL = "https://loginuat1.portal.example/";
        public static readonly string UAT1_FACEBOOK_APP_ID = "<facebook-app-id-uat1>";

        public static readonly string UAT2_API_BASE_URL = "https://wsapiuat2.portal.example";
        public static readonly string UAT2_LEARNING_JOURNAL_BASE_URL = "https://Learninguat2.portal.example";
        public static readonly string UAT2_LOGIN_BASE_URL = "https://loginuat2.portal.example/";
        public static readonly string UAT2_FACEBOOK_APP_ID = "<facebook-app-id-uat2>";

        /// <summary>
        /// Each local service listens on its own port on the same machine.
        /// </summary>
        public static readonly string DEVELOPMENT_API_BASE_URL = "http://localhost:14688";
        public static readonly string DEVELOPMENT_LEARNING_JOURNAL_BASE_URL = "http://localhost:12685";
        public static readonly string DEVELOPMENT_LOGIN_BASE_URL = "http://localhost:14690";
        
        /// <summary>
        /// Uses the same three ports as the Development entries; only the host name differs.
        /// </summary>
        public static readonly string DEVELOPMENT_DEVICE_API_BASE_URL = "http://localhost.fiddler:14688";
        public static readonly string DEVELOPMENT_DEVICE_LEARNING_JOURNAL_BASE_URL = "http://localhost.fiddler:12685";
        public static readonly string DEVELOPMENT_DEVICE_LOGIN_BASE_URL = "http://localhost.fiddler:14690";
    }
}
