/*
 * Sign-in settings for Microsoft (Azure) and Facebook login, plus the text of the alert shown when
 * Microsoft login fails. These are static readonly rather than const, so their values are read at
 * run time and not copied into other assemblies when those compile.
 */
namespace Meldaro.Constants
{
    public class ThirdPartyLoginConstants
    {
        public static readonly string AZURE_CLIENT_ID = "YOUR_AZURE_CLIENT_ID";
        public static readonly string AZURE_REDIRECT_URI_IOS = "msalYOUR_AZURE_CLIENT_ID://auth";
        public static readonly string AZURE_REDIRECT_URI_ANDROID = "msalYOUR_AZURE_CLIENT_ID://auth";
        public static readonly string AZURE_REDIRECT_URI_ANDROID2 = "msauth://com.example.portfolio/YOUR_URL_ENCODED_KEY_HASH";
        public static readonly string AZURE_TENANT_ID = "YOUR_AZURE_TENANT_ID";
        public static readonly string AZURE_KEY_HASH = "YOUR_KEY_HASH";
        /// <summary>
        /// user.read is the Microsoft Graph permission to read the signed-in user's profile.
        /// </summary>
        public static readonly string[] AZURE_SCOPES = { "user.read" };
       
        public static readonly string[] FACEBOOK_SCOPES = { "email", "public_profile", "user_friends" };

        public static readonly string AzureLoginFailedTitle = "Microsoft Login";
        public static readonly string AzureLoginFailedBody = "Unable to login to Microsoft!";
        public static readonly string AzureLoginFailedButtonText = "OK";


    }
}
