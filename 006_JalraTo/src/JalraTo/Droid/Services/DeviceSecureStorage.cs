/*
 * Copies the app's lasting settings between the IAppStateHolder and Xamarin.Essentials
 * SecureStorage, one string per key. CheckInitSecureStorage picks the direction at start-up.
 * SetSecureStorage writes the whole state, and GetSecureStorage reads it back, where each value
 * keeps what the holder already has when its key is missing or its text does not parse. Set turns
 * a null value into removing the key, and reads and writes wait synchronously on SecureStorage's
 * async calls.
 */
using System;
using System.Globalization;
using Meldaro.Configuration.Enums;
using Meldaro.Constants;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Essentials;

namespace JalraTo.Droid.Services
{
    /// <summary>
    /// Keeps the app state that lasts across starts (server, developer mode, remember me and its
    /// credentials, PIN, tutorial and privacy flags, archive filter, MFA) in the device's secure
    /// storage, under the AppConstants SECURE_* keys.
    /// </summary>
    public class DeviceSecureStorage : IDeviceSecureStorage
    {
        /// <summary>
        /// Loads write into this object and saves read from it; nothing is cached in this class.
        /// </summary>
        private readonly IAppStateHolder _appStateHolder;

        public DeviceSecureStorage(IAppStateHolder appStateHolder)
        {
            _appStateHolder = appStateHolder;
        }

        /// <summary>
        /// On the first start nothing is stored yet, so the app state's defaults are stored;
        /// afterwards the stored values are loaded.
        /// </summary>
        public void CheckInitSecureStorage()
        {
            // The server key marks that a save has happened, since SetSecureStorage writes it from
            // an int and so never removes it; if only this key is missing, the holder's values
            // replace all the stored ones.
            if (Get(AppConstants.SECURE_SERVER_SELECTED) == null)
            {
                SetSecureStorage();
            }
            else
            {
                GetSecureStorage();
            }
        }

        /// <summary>
        /// Loads the stored values into the app state; a value never stored leaves the state as it is.
        /// </summary>
        public void GetSecureStorage()
        {
            // The server is stored as the integer text of its enum: "1" comes back as
            // (ServerType)1, and text that is not an integer keeps the current server.
            _appStateHolder.SelectedServer = (ServerType)GetInt(AppConstants.SECURE_SERVER_SELECTED, (int)_appStateHolder.SelectedServer);
            _appStateHolder.InDeveloperMode = GetBool(AppConstants.SECURE_IN_DEVELOPER_MODE, _appStateHolder.InDeveloperMode);
            _appStateHolder.RememberMe = GetBool(AppConstants.SECURE_REMEMBER_ME, _appStateHolder.RememberMe);
            // Keys removed by a save read as null, so the holder keeps whatever it already has; a
            // load never clears one of these strings.
            _appStateHolder.Username = Get(AppConstants.SECURE_USERNAME) ?? _appStateHolder.Username;
            _appStateHolder.Password = Get(AppConstants.SECURE_PASSWORD) ?? _appStateHolder.Password;
            _appStateHolder.DatabasePin = Get(AppConstants.SECURE_DATABASE_PIN) ?? _appStateHolder.DatabasePin;
            _appStateHolder.ShowTutorial = GetBool(AppConstants.SECURE_SHOW_TUTORIAL, _appStateHolder.ShowTutorial);
            _appStateHolder.ShowPrivacyMessage = GetBool(AppConstants.SECURE_SHOW_PRIVACY_MESSAGE, _appStateHolder.ShowPrivacyMessage);
            _appStateHolder.ShowArchiveLearners = GetBool(AppConstants.SECURE_ARCHIVE_LEARNER, _appStateHolder.ShowArchiveLearners);
            _appStateHolder.MFAEnabled = GetBool(AppConstants.SECURE_MFA_ENABLED, _appStateHolder.MFAEnabled);
            _appStateHolder.MFASetup = GetBool(AppConstants.SECURE_MFA_SETUP, _appStateHolder.MFASetup);
            _appStateHolder.MFAGuid = Get(AppConstants.SECURE_MFA_GUID) ?? _appStateHolder.MFAGuid;
            _appStateHolder.MFACode = Get(AppConstants.SECURE_MFA_CODE) ?? _appStateHolder.MFACode;
            _appStateHolder.MFARegistrationKeyAvailable = GetBool(AppConstants.SECURE_MFA_REGISTRATION_AVAILABLE, _appStateHolder.MFARegistrationKeyAvailable);

            var mfaDate = Get(AppConstants.SECURE_MFA_DATE);
            if (mfaDate != null)
            {
                // Round-trip parsing keeps the Kind that the "o" format wrote, such as the Z of a
                // UTC time; text that is not a date makes Parse throw FormatException.
                _appStateHolder.MFADate = DateTime.Parse(mfaDate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
        }

        /// <summary>
        /// Stores the app state's values. The user name and password are kept only while remember
        /// me is on.
        /// </summary>
        public void SetSecureStorage()
        {
            Set(AppConstants.SECURE_SERVER_SELECTED, ((int)_appStateHolder.SelectedServer).ToString(CultureInfo.InvariantCulture));
            // bool.ToString gives "True" or "False", which bool.TryParse in GetBool reads back.
            Set(AppConstants.SECURE_IN_DEVELOPER_MODE, _appStateHolder.InDeveloperMode.ToString());
            Set(AppConstants.SECURE_REMEMBER_ME, _appStateHolder.RememberMe.ToString());
            // With remember me off, null removes any user name and password saved earlier.
            Set(AppConstants.SECURE_USERNAME, _appStateHolder.RememberMe ? _appStateHolder.Username : null);
            Set(AppConstants.SECURE_PASSWORD, _appStateHolder.RememberMe ? _appStateHolder.Password : null);
            Set(AppConstants.SECURE_DATABASE_PIN, _appStateHolder.DatabasePin);
            Set(AppConstants.SECURE_SHOW_TUTORIAL, _appStateHolder.ShowTutorial.ToString());
            Set(AppConstants.SECURE_SHOW_PRIVACY_MESSAGE, _appStateHolder.ShowPrivacyMessage.ToString());
            Set(AppConstants.SECURE_ARCHIVE_LEARNER, _appStateHolder.ShowArchiveLearners.ToString());
            Set(AppConstants.SECURE_MFA_ENABLED, _appStateHolder.MFAEnabled.ToString());
            Set(AppConstants.SECURE_MFA_SETUP, _appStateHolder.MFASetup.ToString());
            Set(AppConstants.SECURE_MFA_GUID, _appStateHolder.MFAGuid);
            Set(AppConstants.SECURE_MFA_CODE, _appStateHolder.MFACode);
            // Always written, so a date that was never set is stored as
            // 0001-01-01T00:00:00.0000000 and reads back as DateTime.MinValue with Kind
            // Unspecified.
            Set(AppConstants.SECURE_MFA_DATE, _appStateHolder.MFADate.ToString("o", CultureInfo.InvariantCulture));
            Set(AppConstants.SECURE_MFA_REGISTRATION_AVAILABLE, _appStateHolder.MFARegistrationKeyAvailable.ToString());
        }

        public void ClearAllDeviceSecureStorage()
        {
            // With every key gone, the next CheckInitSecureStorage finds no server key and stores
            // the holder's values again.
            SecureStorage.RemoveAll();
        }

        private static string Get(string key)
        {
            // A missing key gives null, and the call blocks until SecureStorage's task completes.
            return SecureStorage.GetAsync(key).GetAwaiter().GetResult();
        }

        private static bool GetBool(string key, bool current)
        {
            return bool.TryParse(Get(key), out var value) ? value : current;
        }

        private static int GetInt(string key, int current)
        {
            // NumberStyles.Integer allows surrounding spaces and a sign, so " -1 " parses to -1.
            return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : current;
        }

        private static void Set(string key, string value)
        {
            // Null deletes the key instead of storing it, so a later Get reads null and a load
            // keeps the holder's value.
            if (value == null)
            {
                SecureStorage.Remove(key);
            }
            else
            {
                SecureStorage.SetAsync(key, value).GetAwaiter().GetResult();
            }
        }
    }
}
