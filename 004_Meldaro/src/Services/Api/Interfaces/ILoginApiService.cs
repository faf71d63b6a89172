/*
 * Declares the login contract: username, keychain-account, Facebook and Azure token logins,
 * session token refresh, multi-factor steps for enabling, PIN validation and emailing a code, a
 * server address lookup and a profile image fetch. Most operations return void and report through
 * paired received and failed events carrying no payload beyond their event args.
 */
using Meldaro.Api.Responses;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Database;
using System.Threading.Tasks;
using System;

namespace Meldaro.Services.Api.Interfaces
{
    public interface ILoginApiService
    {
        void CancelSync();
        void Login();
        void LoginKeychainAccount(KeychainUser keychainUser);
        string GetLoginServerAddress(ServerType serverType);

        event EventHandler<EventArgs> KeychainAccountsReceived;
        event EventHandler<EventArgs> UsernameLoginReceived;
        event EventHandler<EventArgs> KeychainLoginReceived;
        event ErrorHandler<ErrorEventArgs> LoginFailedReceived;

        event EventHandler<EventArgs> MFAEnabledSuccessReceived;
        event EventHandler<EventArgs> MFAUserPinSuccessReceived;
        event EventHandler<EventArgs> MFASendEmailSuccessReceived;
        event ErrorHandler<ErrorEventArgs> MFAEnabledFailedReceived;
        event ErrorHandler<ErrorEventArgs> MFAUserPinFailedReceived;
        event ErrorHandler<ErrorEventArgs> MFASendEmailFailedReceived;

        event EventHandler<EventArgs> SessionTokenRefreshSuccessReceived;
        event ErrorHandler<ErrorEventArgs> SessionTokenRefreshFailedReceived;

        void LoginFacebook(string token);
        void LoginAzure(string token);
        void RefreshSessionToken();
        void UpdateMFAEnabled();
        /// <summary>
        /// Returns the image bytes through an awaitable Task rather than an event; IUserApiService
        /// declares the same method.
        /// </summary>
        Task<byte[]> GetProfileImageAsync(int userID);
        void ValidateUserPin();
        void SendCodeViaEmail();
    }
}
