/*
 * Gathers app-wide helpers behind one contract: input validation, setting toggles, hashing, user
 * and profile storage, file archiving and recovery, encryption, date rounding and text cleanup.
 * Progress text is pushed to listeners through an event rather than returned from the methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    public interface IUtilService
    {
        /// <summary>
        ///Event for updating what the app is currently doing
        /// </summary>
        event EventHandler<string> OnUtilTextProgress;
        bool IsEmail(string text);
        bool IsUsernameValid(string text);
        bool IsPasswordValid(string text);
        bool IsKeychainUser();

        bool ToggleDeveloperMode();

        bool ToggleRememberMe();
        bool GetRememberMe();

        string CalculateHash(string input);

        void OutputObjectToConsole(object obj, string text = null);

        User GetLoggedInUser();

        int NumberOfEvidenceFiles();

        /// <summary>
        /// Saving reports success as a bool, and loading returns the stored bytes for the same
        /// user.
        /// </summary>
        bool SaveProfileDataToStorage(User user);
        byte[] LoadProfileDataFromStorage(User user);

        bool ZipUpFiles(bool attachDatabase);

        bool UnZipFiles();

        bool FindAllFiles();

        List<string> GetListOfFiles();

        void SetUpEvidenceRecovery();

        void DeleteAllDatabaseFiles();

        /// <summary>
        /// The IV is generated as bytes, but Encrypt and Decrypt take the key and IV as strings, so
        /// callers convert between the two forms.
        /// </summary>
        byte[] GenerateRandomIV();
        string CreateKey();
        byte[] Encrypt(string plainText, string key, string iv);
        string Decrypt(byte[] cipherText, string key, string iv);

        void ConfigureStorage();

        /// <summary>
        /// Both take and return a DateTime, rounding to the hour or the minute.
        /// </summary>
        DateTime RoundToHour(DateTime dateTime);
        DateTime RoundToMinute(DateTime dateTime);

        string RemoveHtmlTags(string inputString);
        string RemoveDataImageFromSignatures(string base64);
    }
}
