/*
 * Signs users in against the selected server and reports each outcome through events, not return
 * values. Login takes one of two chains depending on whether the username is an email. The email
 * chain (also used by Facebook and Azure tokens) gets a keychain token, checks MFA, then fetches
 * and stores the keychain's accounts. The other chain gets a session ID, loads the user, caches
 * profile data and stores an offline login record. Keychain accounts later join that second chain
 * through LoginKeychainAccount. Steps hand tokens, IDs and credentials to each other through
 * _appStateHolder, so each callback depends on the earlier ones having written their values there.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Meldaro.Api.Enums;
using Meldaro.Api.Responses;
using Meldaro.Api.Requests;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Task = System.Threading.Tasks.Task;

namespace Meldaro.Services.Api
{
    public class LoginApiService : ILoginApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;
        private readonly ILoginDataService _loginDataService;
        private readonly IErrorUtilService _errorUtilService;
        private readonly IUserDataService _userDataService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IAppVersionAndBuild _appVersionAndBuild;

        public event EventHandler<EventArgs> KeychainAccountsReceived;
        public event EventHandler<EventArgs> UsernameLoginReceived;
        public event EventHandler<EventArgs> KeychainLoginReceived;
        /// <summary>
        /// Raised through the error util service by LoginError and by an unreadable MFA response,
        /// and raised directly when a keychain comes back with no accounts.
        /// </summary>
        public event ErrorHandler<ErrorEventArgs> LoginFailedReceived;

        public event EventHandler<EventArgs> MFAEnabledSuccessReceived;
        public event EventHandler<EventArgs> MFAUserPinSuccessReceived;
        public event EventHandler<EventArgs> MFASendEmailSuccessReceived;

        public event ErrorHandler<ErrorEventArgs> MFAEnabledFailedReceived;
        public event ErrorHandler<ErrorEventArgs> MFAUserPinFailedReceived;
        public event ErrorHandler<ErrorEventArgs> MFASendEmailFailedReceived;

        public event EventHandler<EventArgs> SessionTokenRefreshSuccessReceived;
        public event ErrorHandler<ErrorEventArgs> SessionTokenRefreshFailedReceived;

        public LoginApiService(IAppStateHolder appStateHolder, IApiService apiService, IUtilService utilService,
            ILoginDataService loginDataService, IErrorUtilService errorUtilService, IUserDataService userDataService, IFirebaseAnalyticService firebaseAnalyticService, IAppVersionAndBuild appVersionAndBuild)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _utilService = utilService;
            _loginDataService = loginDataService;
            _errorUtilService = errorUtilService;
            _userDataService = userDataService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _appVersionAndBuild = appVersionAndBuild;
        }

        /// <summary>
        /// First throws InvalidOperationException when no entry in Servers has a matching ServerId.
        /// </summary>
        public string GetLoginServerAddress(ServerType serverType)
        {
            return _appStateHolder.Servers.First(server => server.ServerId == serverType).LoginWebsite;
        }

        public void CancelSync()
        {
            _apiService.CancelSync();
        }

        /// <summary>
        /// Being async void, callers cannot await or catch this, and the result arrives only as an
        /// event. A null username or password returns silently with no event, but LoggedOnOffline
        /// has already been cleared by then.
        /// </summary>
        public async void Login()
        {
            _appStateHolder.LoggedOnOffline = false;

            if (_appStateHolder.Username == null || _appStateHolder.Password == null) return;

            // Remove any whitespace
            _appStateHolder.Username = _appStateHolder.Username.Trim();

            // This catch only sees exceptions thrown while building or sending the request inside
            // Task.Run. Server-side failures come back through LoginError instead.
            try
            {
                await Task.Run(() =>
                {
                    // An email-like name goes to keychain/auth/ in the Email header and continues
                    // in KeychainLoginSuccess. Any other name goes to User/Auth/ in the Username
                    // header and continues in SessionTokenReceived.
                    if (_utilService.IsEmail(_appStateHolder.Username))
                    {
                        var request = new EportfolioApiRequest("keychain/auth/", SyncMethods.POST,
                            _appStateHolder.SelectedServer);
                        request.Headers.Email = _appStateHolder.Username;
                        request.Headers.Password = _appStateHolder.Password;
                        _apiService.Request(request, KeychainLoginSuccess, LoginError);
                    }
                    else
                    {
                        var request = new EportfolioApiRequest("User/Auth/", SyncMethods.POST,
                            _appStateHolder.SelectedServer);
                        request.Headers.Username = _appStateHolder.Username;
                        request.Headers.Password = _appStateHolder.Password;
                        _apiService.Request(request, SessionTokenReceived, LoginError);
                    }
                });
            }
            catch (Exception e)
            {
                // Only the inner exception's message is recorded, passed as both message and body.
                // Without an inner exception a fixed placeholder is recorded instead.
                if (e.InnerException != null)
                {
                    var exception = e.InnerException;
                    _errorUtilService.AddErrorMessage(exception.Message, exception.Message);
                }
                else
                {
                    _errorUtilService.AddErrorMessage("No Inner Exception Available",
                        "No Inner Exception Available");
                }
            }
        }

        private void KeychainLoginSuccess(JsonResponseObject response)
        {
            // The body is parsed as GUID text, and it becomes the token sent by the MFA check, the
            // account fetch and keychain sign-in.
            _appStateHolder.KeychainToken = new Guid(response.Body);
            UpdateMFAEnabled();
        }

        /// <summary>
        /// Guid.Empty means no keychain token is held. Both the success and failure callbacks go on
        /// to FetchKeychainAccounts, so the account list loads whether or not the MFA check
        /// succeeds.
        /// </summary>
        public async void UpdateMFAEnabled()
        {
            if (_appStateHolder.KeychainToken == Guid.Empty)
            {
                MFAEnabledFailed(new ErrorEventArgs("Invalid KeychainToken"));
                return;
            }

            await Task.Run(() =>
            {
                var request = new EportfolioApiRequest("keychain/IsMFAEnabled", SyncMethods.POST, _appStateHolder.SelectedServer);
                request.Headers.KeychainToken = _appStateHolder.KeychainToken;
                _apiService.Request(request,MFAEnabledSuccess,MFAEnabledFailed);
            });
        }
        
        void MFAEnabledSuccess(JsonResponseObject response)
        {
            MFAMobileModel mfaMobile = new MFAMobileModel();

            try
            {
               // If this throws, the failure is reported, but mfaMobile keeps the fresh default
               // model, so the non-null branch below still runs with default flags. A body of
               // "null" deserializes to null and takes the else branch.
               mfaMobile = JsonConvert.DeserializeObject<MFAMobileModel>(response.Body);
            }
            catch (Exception exception)
            {
                _errorUtilService.Handle(this, LoginFailedReceived, new ErrorEventArgs(exception));
            }

            _utilService.OutputObjectToConsole(mfaMobile);

            if (mfaMobile != null)
            {
               _appStateHolder.MFAEnabled = mfaMobile.MFAEnabled;
               _appStateHolder.MFARegistrationKeyAvailable = mfaMobile.MFARegistrationKeyAvailable;
               MFAEnabledSuccessReceived?.Invoke(this, null);
               FetchKeychainAccounts();
            }
            else
            {
                _errorUtilService.Handle(this, LoginFailedReceived, new ErrorEventArgs("Something unexpected happened during MFA check!"));
            }
        }    
        
        /// <summary>
        /// A failed MFA check is treated as MFA being off, and the login continues to the account
        /// fetch rather than stopping.
        /// </summary>
        void MFAEnabledFailed(ErrorEventArgs e)
        {
            _appStateHolder.MFAEnabled = false;
            _utilService.OutputObjectToConsole(e);
            _errorUtilService.Handle(this, MFAEnabledFailedReceived, e);
            FetchKeychainAccounts();
        }

        private void FetchKeychainAccounts()
        {
            // Sends the UserID and keychain token currently in app state. The results are stored
            // by FetchKeychainAccountsSuccess.
            var request = new EportfolioApiRequest("keychain/", SyncMethods.GET, _appStateHolder.SelectedServer);
            request.Headers.UserId = _appStateHolder.UserID.ToString();
            request.Headers.KeychainToken = _appStateHolder.KeychainToken;
            _apiService?.Request(request, FetchKeychainAccountsSuccess, LoginError);
        }

        private async void FetchKeychainAccountsSuccess(JsonResponseObject response)
        {
            // The server, the MFA flag and the password hash are stamped onto the keychain before
            // it is saved. The plain password is never put on the model.
            Keychain keychain = response.Deserialize<Keychain>();

            keychain.ServerID = _appStateHolder.SelectedServer;
            keychain.MFAEnabled = _appStateHolder.MFAEnabled;

            _utilService.OutputObjectToConsole(keychain);

            if (_appStateHolder.Password != null)
            {
                keychain.Password = _utilService.CalculateHash(_appStateHolder.Password);
            }

            // The keychain is saved before the account count is checked, so an empty keychain is
            // still stored locally.
            _appStateHolder.KeychainID = keychain.KeychainID;


            _loginDataService.InsertUpdateKeychain(keychain);

            // Each account becomes a User with only its ID set. Because each image is awaited in
            // turn, KeychainAccountsReceived fires only after every needed image has been fetched
            // and saved.
            if (keychain.Accounts.Count > 0)
            {
                var users = keychain.Accounts.Select(keychainUser => new User
                {
                    ID = keychainUser.UserID
                });

                foreach (var user in users)
                {
                    var cacheStaleTime = user.LastSynced.AddDays(7);

                    // File.Exists returns false for a null or missing file name. In either case
                    // the profile image is downloaded and written through
                    // SaveProfileDataToStorage.
                    if (!System.IO.File.Exists(user.ProfileImageFilename) || user.ProfileImageFilename == null ||
                        user.LastSynced > cacheStaleTime)
                    {
                        user.ProfileImageBytes = await GetProfileImageAsync(user.ID);
                        _utilService.SaveProfileDataToStorage(user);
                    }
                }

                OnKeychainAccountsReceived(EventArgs.Empty);
            }
            else
            {
                // The no-accounts case bypasses the error util service, so no error message is
                // recorded, only LoginFailedReceived raised.
                OnNoKeychainAccountsReceived(new ErrorEventArgs("No Keychain Accounts"));
            }
        }

        /// <summary>
        /// The protected virtual raisers let a subclass change how keychain results are published.
        /// </summary>
        protected virtual void OnKeychainAccountsReceived(EventArgs e)
        {
            KeychainAccountsReceived?.Invoke(this, e);
        }

        protected virtual void OnNoKeychainAccountsReceived(ErrorEventArgs e)
        {
            LoginFailedReceived?.Invoke(this, e);
        }

        public void LoginKeychainAccount(KeychainUser keychainUser)
        {
            // To set for the duration of the application session
            _appStateHolder.SetAppStateKeychainUser(keychainUser.UserID);
            // The last-logged-in time is updated locally before the request is sent, so it changes
            // even if the sign-in then fails.
            _loginDataService.UpdateKeychainUserLastLoggedIn(keychainUser);
            // Fetch new SessionID
            var request = new EportfolioApiRequest("user/keychainauth", SyncMethods.POST, _appStateHolder.SelectedServer);
            request.Headers.UserId = _appStateHolder.KeychainUserID.ToString();
            request.Headers.KeychainToken = _appStateHolder.KeychainToken;
            _apiService?.Request(request, SessionTokenReceived, LoginError);
        }

        /// <summary>
        /// Shared end point of username login and keychain-account login. The body is stored as the
        /// session ID, which GetLoggedInUser then sends.
        /// </summary>
        private void SessionTokenReceived(JsonResponseObject response)
        {
            Console.WriteLine(response.ToString());
            _appStateHolder.LoggedOnOffline = false;
            _appStateHolder.SessionID = response.Body;

            GetLoggedInUser();
        }

        private void GetLoggedInUser()
        {
            var request = new EportfolioApiRequest("User/", SyncMethods.GET, _appStateHolder.SelectedServer);
            request.Headers.SessionId = _appStateHolder.SessionID;
            _apiService?.Request(request, GetLoggedInUserSuccess, LoginError);
        }

        /// <summary>
        /// SetMainUserDatabase runs first, before GetUserById and InsertUpdateMainUser touch stored
        /// user data.
        /// </summary>
        private async void GetLoggedInUserSuccess(JsonResponseObject response)
        {
            User user = JsonConvert.DeserializeObject<User>(response.Body);
            _appStateHolder.SetMainUserDatabase(user.ID);

            // The staleness check uses the server's LastSynced, before the local value replaces it
            // below.
            var cacheStaleTime = user.LastSynced.AddDays(7);

            if (!System.IO.File.Exists(user.ProfileImageFilename) || user.ProfileImageFilename == null ||
                user.LastSynced > cacheStaleTime)
            {
                user.ProfileImageBytes = await GetProfileImageAsync(user.ID);
                _utilService.SaveProfileDataToStorage(user);
            }

            user.LastSignedIn = DateTime.UtcNow;

            _utilService.OutputObjectToConsole(user);

            // Retrieving local user profile to overwrite data when necessary
            var tempUser = _userDataService.GetUserById(user.ID);
            // Local HasHadFirstSync and LastSynced override the server's values, so sync progress
            // survives a new sign-in. A user with no local record starts unsynced with a fixed
            // starting LastSynced.
            if (tempUser != null)
            {
                user.HasHadFirstSync = tempUser.HasHadFirstSync;
                user.LastSynced = tempUser.LastSynced;
            }
            else
            {
                user.HasHadFirstSync = false;
                user.LastSynced = DateTime.Parse("01/01/2023 00:00:00");
            }

            _appStateHolder.SetAppStateUser(user);
            _loginDataService.InsertUpdateMainUser(user);

            // Only non-keychain logins get an offline record. It holds a hash of the password, a
            // new key from CreateKey as Salt, and AllowedOffline set to true.
            if (!_utilService.IsKeychainUser())
            {
                var offlineLogin = new LoginUser
                {
                    Username = _appStateHolder.Username,
                    AllowedOffline = true,
                    ServerID = _appStateHolder.SelectedServer,
                    Password = _utilService.CalculateHash(_appStateHolder.Password),
                    UserID = _appStateHolder.UserID,
                    LastSignedIn = DateTime.UtcNow,
                    Salt = _utilService.CreateKey()
                };
                _loginDataService.InsertUpdateLoginUser(offlineLogin);
            }

            // Joins version, build, organisation and user ID with hyphens. For example,
            // organisation 7 and user 123 give "<version>-<build>-7-123".
            var userId = _appVersionAndBuild.GetVersionNumber() + "-" + _appVersionAndBuild.GetBuildNumber() + "-" + _appStateHolder.OrganisationID + "-" + _appStateHolder.UserID;
            _firebaseAnalyticService.SetUserId(userId);

            FinishSync();
        }

        /// <summary>
        /// IsKeychainUser picks exactly one of the two completion events, each raised with null
        /// args.
        /// </summary>
        private void FinishSync()
        {
            // At the end of a successful login - for BOTH types of login
            if (_utilService.IsKeychainUser())
            {
                KeychainLoginReceived?.Invoke(this, null);
                return;
            }

            UsernameLoginReceived?.Invoke(this, null);
        }

        /// <summary>
        /// The failure callback of every login-chain request. The message is recorded first,
        /// falling back to inner-exception text if recording throws. Then Handle raises
        /// LoginFailedReceived.
        /// </summary>
        private void LoginError(ErrorEventArgs e)
        {
            try
            {
                _errorUtilService.AddErrorMessage(e.Message, e.Body);
            }
            catch (Exception exception)
            {
                if (exception.InnerException != null)
                {
                    var innerException = exception.InnerException;
                    _errorUtilService.AddErrorMessage(innerException.Message, innerException.Message);
                }
                else
                {
                    _errorUtilService.AddErrorMessage("No Inner Exception Available",
                        "No Inner Exception Available");
                }
            }

            _utilService.OutputObjectToConsole(e);
            _errorUtilService.Handle(this, LoginFailedReceived, e);
        }

        /// <summary>
        /// Sends the SessionID currently in app state and returns the raw response body bytes.
        /// </summary>
        public async Task<byte[]> GetProfileImageAsync(int userID)
        {
            var request = new EportfolioApiRequest($"Mugshot/{userID}", SyncMethods.GET, _appStateHolder.SelectedServer);
            request.Headers.SessionId = _appStateHolder.SessionID;

            var responseBytes = await _apiService.RequestBytesAsync(request);

            return responseBytes.Body;
        }

        /// <summary>
        /// The provider token goes through the Request overload that takes a token. Success joins
        /// the email chain at KeychainLoginSuccess.
        /// </summary>
        public void LoginFacebook(string token)
        {
            var request = new EportfolioApiRequest("keychain/facebookauth", SyncMethods.POST, _appStateHolder.SelectedServer);
            _apiService.Request(request, token, KeychainLoginSuccess, LoginError);
        }

        public void LoginAzure(string token)
        {
            var request = new EportfolioApiRequest("keychain/azureAuth", SyncMethods.POST, _appStateHolder.SelectedServer);
            _apiService.Request(request, token, KeychainLoginSuccess, LoginError);
        }

        #region Session Token refresh

        /// <summary>
        /// After the new token is stored, the session ID is re-fetched for the current keychain
        /// user.
        /// </summary>
        void RefreshKeychainTokenSuccess(JsonResponseObject response)
        {
            _appStateHolder.KeychainToken = new Guid(response.Body);
            RefreshKeychainUser();
        }

        /// <summary>
        /// UpdateMFAEnabled is started right after the session request. A refresh therefore also
        /// re-runs the MFA check and account fetch, whose events can fire alongside the refresh
        /// events.
        /// </summary>
        public void RefreshKeychainUser()
        {
            var request = new EportfolioApiRequest("user/keychainauth", SyncMethods.POST, _appStateHolder.SelectedServer);
            request.Headers.UserId = _appStateHolder.KeychainUserID.ToString();
            request.Headers.KeychainToken = _appStateHolder.KeychainToken;
            _apiService?.Request(request, SessionTokenRefreshed, SessionTokenRefreshError);
            UpdateMFAEnabled();
        }

        /// <summary>
        /// Only NetworkAccess.Internet counts as online; limited or local access fails at once.
        /// Keychain users re-authenticate by email and then via RefreshKeychainTokenSuccess, while
        /// others get a session ID directly. Failures raise SessionTokenRefreshFailedReceived, not
        /// LoginFailedReceived.
        /// </summary>
        public void RefreshSessionToken()
        {
            var hasNetwork = Connectivity.NetworkAccess == NetworkAccess.Internet;

            if (!hasNetwork)
            {
                SessionTokenRefreshError(new ErrorEventArgs("No internet connection"));
                return;
            }

            if (_utilService.IsKeychainUser())
            {
                var request = new EportfolioApiRequest("keychain/auth/", SyncMethods.POST, _appStateHolder.SelectedServer);
                request.Headers.Email = _appStateHolder.Username;
                request.Headers.Password = _appStateHolder.Password;
                _apiService.Request(request, RefreshKeychainTokenSuccess, SessionTokenRefreshError);
            }
            else
            {
                var request = new EportfolioApiRequest("User/Auth/", SyncMethods.POST, _appStateHolder.SelectedServer);
                request.Headers.Username = _appStateHolder.Username;
                request.Headers.Password = _appStateHolder.Password;
                _apiService.Request(request, SessionTokenRefreshed, SessionTokenRefreshError);
            }
        }

        /// <summary>
        /// Only the session ID is replaced; the user is not reloaded.
        /// </summary>
        private void SessionTokenRefreshed(JsonResponseObject response)
        {
            _appStateHolder.SessionID = response.Body;
            SessionTokenRefreshSuccessReceived?.Invoke(this, null);
        }

        private void SessionTokenRefreshError(ErrorEventArgs e)
        {
            _utilService.OutputObjectToConsole(e);
            SessionTokenRefreshFailedReceived?.Invoke(this, e);
        }

        #endregion

        #region MFA Login

        /// <summary>
        /// Sends the MFACode already held in app state together with the keychain token. The result
        /// is reported only through the MFA user pin events.
        /// </summary>
        public void ValidateUserPin()
        {
            var request = new EportfolioApiRequest("keychain/ValidateUserPin", SyncMethods.POST, _appStateHolder.SelectedServer);
            request.Headers.KeychainToken = _appStateHolder.KeychainToken;
            request.Headers.UserPin = _appStateHolder.MFACode;
            
            _apiService.Request(request, ValidateUserPinSuccess, ValidateUserPinFailed);            
        }
        
        void ValidateUserPinSuccess(JsonResponseObject response)
        {
            MFAUserPinSuccessReceived?.Invoke(this, null);            
        }
        
        void ValidateUserPinFailed(ErrorEventArgs e)
        {
            _utilService.OutputObjectToConsole(e);
            _errorUtilService.Handle(this, MFAUserPinFailedReceived, e);
        }
        
        public void SendCodeViaEmail()
        {
            // Needs only the keychain token. The outcome is reported through the MFA send-email
            // events.
            var request = new EportfolioApiRequest("keychain/EmailUserPin", SyncMethods.POST, _appStateHolder.SelectedServer);
            request.Headers.KeychainToken = _appStateHolder.KeychainToken;
            
            _apiService.Request(request, SendCodeViaEmailSuccess, SendCodeViaEmailFailed);  
        }
        
        void SendCodeViaEmailSuccess(JsonResponseObject response)
        {
            MFASendEmailSuccessReceived?.Invoke(this, null);             
        }
        
        void SendCodeViaEmailFailed(ErrorEventArgs e)
        {
            _utilService.OutputObjectToConsole(e);
            _errorUtilService.Handle(this, MFASendEmailFailedReceived, e);
        }

        #endregion
    }
}
