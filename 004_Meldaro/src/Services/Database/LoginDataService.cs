/*
 * Reads and writes login records, keychains and their linked accounts through the SQLite login
 * database exposed by the injected connection service. Login users are keyed by username and
 * server. Keychains are keyed by email and server, and their accounts are tied to them by the
 * keychain's MobileID. Keychain saves re-read the stored row so that the MobileID can be copied
 * onto each account before the accounts are saved. The offline checks compare a hash of the given
 * password with the stored one.
 */
using System;
using System.Linq;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Database
{
    public class LoginDataService : ILoginDataService
    {
        private readonly IDatabaseConnectionService _connection;
        private readonly IUtilService _utilService;
        private readonly IUserDataService _userDataService;

        #region Tables

        /// <summary>
        /// Each access asks the connection for the login table again, so every query runs against
        /// whatever DbLogin currently is.
        /// </summary>
        private SQLite.TableQuery<LoginUser> LoginUser => _connection.DbLogin.LoginUser;
        private SQLite.TableQuery<KeychainUser> KeychainUser => _connection.DbLogin.KeychainUser;
        private SQLite.TableQuery<Keychain> Keychain => _connection.DbLogin.KeyChain;

        #endregion

        public LoginDataService(IDatabaseConnectionService databaseConnectionService, IUtilService utilService, IUserDataService userDataService)
        {
            _connection = databaseConnectionService;
            _utilService = utilService;
            _userDataService = userDataService;
        }

        #region Login User

        public int GetLoginUserId(LoginUser loginUser)
        {
            // Returns 0 when the username is null, the server is not positive, or no row matches
            // both username and server.
            return loginUser?.Username == null || loginUser.ServerID <= 0
                ? 0
                : LoginUser.FirstOrDefault(u => u.Username == loginUser.Username && u.ServerID == loginUser.ServerID)?.UserID ?? 0;
        }

        public string GetLoginSalt(LoginUser loginUser)
        {
            return loginUser?.Username == null || loginUser.ServerID <= 0 
                ? null 
                : LoginUser.FirstOrDefault(u => u.Username == loginUser.Username && u.ServerID == loginUser.ServerID)?.Salt ?? null;
        }

        private bool CheckLoginUserExists(LoginUser loginUser)
        {
            // Returns false without touching the database for a missing username or a non-positive
            // server.
            if (loginUser?.Username == null || loginUser.ServerID <= 0) return false;

            var dataLoginUser = LoginUser.FirstOrDefault(u => u.Username == loginUser.Username && u.ServerID == loginUser.ServerID);

            if (dataLoginUser == null) return false;

            // Copies the stored MobileID onto the caller's object, so the Update in
            // InsertUpdateLoginUser carries the stored row's MobileID.
            loginUser.MobileID = dataLoginUser.MobileID;
            return true;
        }

        public void InsertUpdateLoginUser(LoginUser user)
        {
            if (CheckLoginUserExists(user))
            {
                _connection.DbLogin.Update(user);
                return;
            }

            _connection.DbLogin.Insert(user);
        }

        #endregion

        #region Keychain

        public Keychain FetchKeychain(string email, ServerType serverId)
        {
            var exactEmail = email?.ToUpper();

            if (exactEmail == null || serverId <= 0 || !_utilService.IsEmail(exactEmail)) return null;
            
            var result = Keychain.FirstOrDefault(k => k.Email.ToUpper() == exactEmail && k.ServerID == serverId);
            if (result == null) return null;

            // Attaches the keychain's accounts for the same server, most recently signed in first.
            var users = KeychainUser.Where(k => k.KeychainMobileID == result.MobileID && k.ServerID == serverId).OrderByDescending(o => o.LastSignedIn).ToList();

            result.Accounts = users;

            return result;
        }

        private bool CheckKeychainExists(Keychain keychain)
        {
            if (keychain?.Email == null || keychain.ServerID <= 0) return false;
            // Unlike FetchKeychain, the email is compared as stored, without case folding. A match
            // counts only if its MobileID is positive.
            var keychainData = Keychain.FirstOrDefault(k => k.Email == keychain.Email && k.ServerID == keychain.ServerID);
            return keychainData != null && keychainData.MobileID > 0;
        }

        public void InsertUpdateKeychain(Keychain keychain)
        {
            try {
                // The timestamp is set before the existence check, so both Update and Insert store
                // the new time.
                keychain.LastSignedIn = DateTime.UtcNow;
                if (CheckKeychainExists(keychain))
                {
                    _connection.DbLogin.Update(keychain);
                }
                else
                {
                    _connection.DbLogin.Insert(keychain);
                }

                // Re-reads the saved keychain by KeychainID and server to learn its MobileID after
                // an insert. Each account then gets that MobileID and the keychain's server before
                // it is saved. Accounts must not be null here.
                var mobileId = GetKeychainByKeychainId(keychain.KeychainID, keychain.ServerID).MobileID;
                keychain.MobileID = mobileId;
                if (keychain.Accounts.Count > 0)
                {
                    foreach (var kUser in keychain.Accounts)
                    {
                        kUser.KeychainMobileID = keychain.MobileID;
                        kUser.ServerID = keychain.ServerID;
                        InsertUpdateKeychainUser(kUser);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
           
        }

        private KeychainUser CheckKeychainUserExists(KeychainUser keychainUser)
        {
            // Matches on UserID and server only, not on which keychain the account belongs to.
            var userExists = KeychainUser.FirstOrDefault(k => k.UserID == keychainUser.UserID && k.ServerID == keychainUser.ServerID);
            if (userExists == null) return null;

            keychainUser.MobileID = userExists.MobileID;
            // Overwrites the caller's LastSignedIn with the stored value, so
            // InsertUpdateKeychainUser keeps the existing sign-in time on update.
            keychainUser.LastSignedIn = userExists.LastSignedIn;
            return userExists;
        }

        public void InsertUpdateKeychainUser(KeychainUser keychainUser)
        {
            var checkUser = CheckKeychainUserExists(keychainUser);
            if (checkUser != null)
            {
                _connection.DbLogin.Update(keychainUser);
                return;
            }

            _connection.DbLogin.Insert(keychainUser);
        }

        public void UpdateKeychainUserLastLoggedIn(KeychainUser keychainUser)
        {
            var checkUser = CheckKeychainUserExists(keychainUser);
            if (checkUser != null)
            {
                // Set after the check, because the check would otherwise replace this time with
                // the stored one.
                keychainUser.LastSignedIn = DateTime.UtcNow;
                _connection.DbLogin.Update(keychainUser);
                return;
            }

            keychainUser.LastSignedIn = DateTime.UtcNow;
            _connection.DbLogin.Insert(keychainUser);
        }

        public Keychain GetKeychain(int mobileId)
        {
            // First throws when no keychain has this MobileID.
            var keychain = Keychain.First(k => k.MobileID == mobileId);
            // Ties on LastSignedIn fall back to DisplayName ascending, so "Ann" comes before "Bob"
            // when both signed in at the same moment.
            var users = KeychainUser.Where(k => k.KeychainMobileID == keychain.MobileID && k.ServerID == keychain.ServerID).OrderByDescending(o => o.LastSignedIn).ThenBy(n => n.DisplayName).ToList();

            keychain.Accounts = users;

            return keychain;
        }

        public Keychain GetKeychainByKeychainId(Guid keychainId, ServerType serverType)
        {
            // The rows are materialised before sorting. When several rows share a KeychainID and
            // server, the one with the highest MobileID is used.
            var mobileId = Keychain.Where(k => k.KeychainID == keychainId && k.ServerID == serverType).ToList().OrderByDescending(o => o.MobileID).FirstOrDefault().MobileID;
            return GetKeychain(mobileId);
        }

        public void DeleteKeychainUsersByKeychainMobileId(int? keychainMobileId)
        {
            KeychainUser.Delete(user => user.KeychainMobileID == keychainMobileId);
        }

        #endregion

        public void InsertUpdateMainUser(User user)
        {
            _userDataService.InsertUpdateUser(user);
        }

        public LoginUser CheckOfflineUser(string username, string password, ServerType serverId)
        {
            var hashPassword = _utilService.CalculateHash(password);
            // The username matches case-insensitively. The hashed password must equal the stored
            // Password, and only users with AllowedOffline set qualify. Returns null when nothing
            // matches.
            var user = LoginUser.FirstOrDefault(u => u.Username.ToUpper() == username.ToUpper() && u.Password == hashPassword && u.ServerID == serverId && u.AllowedOffline);
            return user;
        }

        public Keychain CheckOfflineKeychain(string email, string password, ServerType serverId)
        {
            var hashPassword = _utilService.CalculateHash(password);
            // The email matches case-insensitively against the hashed password on the same server.
            // Accounts are attached only when a keychain is found, newest sign-in first.
            var keychain = Keychain.FirstOrDefault(k => k.Email.ToUpper() == email.ToUpper() && k.Password == hashPassword && k.ServerID == serverId);

            if (keychain != null)
            {
                var users = KeychainUser.Where(ku => ku.KeychainMobileID == keychain.MobileID && ku.ServerID == serverId).OrderByDescending(o => o.LastSignedIn).ToList();
                keychain.Accounts = users;
            }

            return keychain;
        }
    }
}
