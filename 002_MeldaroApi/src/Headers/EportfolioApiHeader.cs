/*
 * Defines write-only header setters for the e-portfolio API. Each setter stores its value under a
 * fixed header name in the base dictionary, and setting null or empty removes that header again,
 * so the values can only be read back through All.
 */
using System;

namespace Meldaro.Api.Headers
{
    public class EportfolioApiHeader : BaseApiHeader, IApiHeaders
    {
        /// <summary>
        /// These strings are both the header names sent on the wire and the keys of the base
        /// dictionary.
        /// </summary>
        private const string HEADER_EMAIL = "X-Email";
        private const string HEADER_KEYCHAIN_TOKEN = "X-KeychainToken";
        private const string HEADER_PASSWORD = "X-Password";
        private const string HEADER_SESSION = "X-SessionID";
        private const string HEADER_DEVICE = "X-DeviceID";
        private const string HEADER_USERNAME = "X-Username";
        private const string HEADER_USER_ID = "X-UserID";
        private const string HEADER_USER_PIN = "X-UserPin";
        private const string CONTENT_TYPE = "Content-Type";

        public string Email
        {
            set => Add(HEADER_EMAIL , value);
        }

        public Guid? KeychainToken
        {
            // A null token becomes an empty string here, so it removes the header instead of
            // sending one.
            set => Add(HEADER_KEYCHAIN_TOKEN , value.ToString());
        }

        public string Password
        {
            set => Add(HEADER_PASSWORD , value);
        }

        public string SessionId
        {
            set => Add(HEADER_SESSION , value);
        }

        public string DeviceId
        {
            set => Add(HEADER_DEVICE, value);
        }

        public string Username
        {
            set => Add(HEADER_USERNAME, value);
        }

        public string UserId
        {
            set => Add(HEADER_USER_ID, value);
        }

        public string ContentType
        {
            set => Add(CONTENT_TYPE, value);
        }

        public string UserPin
        {
            set => Add(HEADER_USER_PIN, value);
        }
    }
}
