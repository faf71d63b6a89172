/*
 * Provides the app's helper operations: input checks, a SHA-256 hash, AES encryption with random
 * keys and IVs, profile image files named by server and user, and the zip files that
 * SupportApiService uploads. FindAllFiles lists the evidence into a private list, and ZipUpFiles
 * then rebuilds the zip folder from that list and the databases and writes a disaster log beside
 * the zips. GetListOfFiles and UnZipFiles read back whatever the last ZipUpFiles left. Login
 * state, remember me, developer mode and the selected server are read from and written to the
 * shared app state holder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Meldaro.Constants;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Newtonsoft.Json;
using File = System.IO.File;

namespace Meldaro.Services.Util
{
    /// <summary>
    /// General helpers: login checks, hashing and encryption, profile images, and the files the
    /// support and disaster recovery uploads send.
    /// </summary>
    public class UtilService : IUtilService
    {
        /// <summary>
        /// Shared with the rest of the app. Toggles here change it for every reader.
        /// </summary>
        private readonly IAppStateHolder _appStateHolder;

        /// <summary>
        /// Evidence files found by FindAllFiles, packed and emptied by the next ZipUpFiles.
        /// </summary>
        private List<ExtendFileInfo> _files = new List<ExtendFileInfo>();

        /// <summary>
        /// Every path here is built from this folder, and ToFileInfo cuts it off to make relative
        /// paths.
        /// </summary>
        private static string Documents => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        /// <summary>
        /// Deleted and rebuilt by each ZipUpFiles. SupportApiService reads the disaster log from
        /// this same folder.
        /// </summary>
        private static string ZipDirectory => Path.Combine(Documents, AppConstants.ZIP_DIRECTORY);

        /// <summary>
        /// Carries progress text from Zip and SetUpEvidenceRecovery.
        /// </summary>
        public event EventHandler<string> OnUtilTextProgress;

        public UtilService(IAppStateHolder appStateHolder)
        {
            _appStateHolder = appStateHolder;
        }

        public bool IsEmail(string text)
        {
            // Null or blank text gives false without running the regex; other text is trimmed
            // before the match.
            return !string.IsNullOrWhiteSpace(text) && Regex.IsMatch(text.Trim(), AppConstants.EMAIL_REGEX, RegexOptions.IgnoreCase);
        }

        public bool IsUsernameValid(string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }

        public bool IsPasswordValid(string text)
        {
            // Null gives false. The length is counted in UTF-16 characters.
            return text != null && text.Length >= AppConstants.MINIMUM_PASSWORD_LENGTH;
        }

        /// <summary>
        /// A keychain (email) sign-in has chosen one of its accounts.
        /// </summary>
        public bool IsKeychainUser()
        {
            // Drops back to 0 when ClearAppStateHolder runs.
            return _appStateHolder.KeychainUserID > 0;
        }

        public bool ToggleDeveloperMode()
        {
            // The switch may also move SelectedServer back to Live; the new mode is returned.
            _appStateHolder.SwitchDeveloperMode();
            return _appStateHolder.InDeveloperMode;
        }

        public bool ToggleRememberMe()
        {
            // Decides whether the next LogOut keeps the username and password.
            _appStateHolder.RememberMe = !_appStateHolder.RememberMe;
            return _appStateHolder.RememberMe;
        }

        public bool GetRememberMe()
        {
            return _appStateHolder.RememberMe;
        }

        /// <summary>
        /// SHA-256 of the UTF-8 text, base64 encoded; the stored offline passwords are compared in
        /// this form.
        /// </summary>
        public string CalculateHash(string input)
        {
            using (var sha = SHA256.Create())
            {
                // The same input always gives the same 44-character string, since 32 hash bytes
                // encode to 44 base64 characters. A null input throws.
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }

        public void OutputObjectToConsole(object obj, string text = null)
        {
            if (text != null)
            {
                Console.WriteLine(text);
            }

            try
            {
                // Reference loops are skipped; if serializing fails anyway, the object's ToString
                // and the error message are printed instead.
                Console.WriteLine(JsonConvert.SerializeObject(obj, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            }
            catch (Exception e)
            {
                Console.WriteLine($"{obj} ({e.Message})");
            }
        }

        public User GetLoggedInUser()
        {
            return _appStateHolder.LoggedInUser;
        }

        public int NumberOfEvidenceFiles()
        {
            var evidence = Path.Combine(Documents, AppConstants.UPLOAD_DIRECTORY);
            // Counts files in every subfolder; 0 when the folder does not exist.
            return Directory.Exists(evidence) ? Directory.GetFiles(evidence, "*", SearchOption.AllDirectories).Length : 0;
        }

        /// <summary>
        /// The path the screens read an image from, e.g. ProfileImages/sLive_u42_mugshot.dat.
        /// </summary>
        private string ProfileImageFile(User user)
        {
            // user must not be null. Because the server is in the name, the same user ID on two
            // servers gives two separate files.
            return Path.Combine(Documents, AppConstants.PROFILE_IMAGE_DIRECTORY, $"s{_appStateHolder.SelectedServer}_u{user.ID}_mugshot.dat");
        }

        /// <summary>
        /// Writes the user's image bytes and points the user's image fields at the file. A user
        /// with no bytes is left as is.
        /// </summary>
        public bool SaveProfileDataToStorage(User user)
        {
            // A null user, null bytes or an empty array writes nothing and returns false.
            if (user?.ProfileImageBytes == null || user.ProfileImageBytes.Length == 0)
            {
                return false;
            }

            var file = ProfileImageFile(user);
            // Creates the folder if it is missing and does nothing if it exists.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, user.ProfileImageBytes);

            // Both fields are set to the same full path.
            user.ProfileImagePath = file;
            user.ProfileImageFilename = file;
            return true;
        }

        public byte[] LoadProfileDataFromStorage(User user)
        {
            var file = ProfileImageFile(user);
            // Null when no file exists, for example for a user whose image was saved under another
            // server.
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        /// <summary>
        /// Replaces the zip folder's contents: Databases.zip with every database when
        /// attachDatabase, and the files of the last FindAllFiles in Evidence1.zip, Evidence2.zip
        /// and so on, each holding at most the default upload size. A file larger than that is
        /// left out. What went where is written to the disaster log file beside the zips.
        /// </summary>
        public bool ZipUpFiles(bool attachDatabase)
        {
            try
            {
                if (Directory.Exists(ZipDirectory))
                {
                    // Clears the previous run's zips and log, so GetListOfFiles sees only this
                    // run's output.
                    Directory.Delete(ZipDirectory, true);
                }
                Directory.CreateDirectory(ZipDirectory);

                var log = new DisasterLogFile { ZipFiles = new List<DisasterZipFile>(), ExcludedFiles = new List<DisasterFile>() };

                if (attachDatabase)
                {
                    // Only .sqlite files directly in the documents folder. This zip has no size
                    // limit, and as the first log entry it shifts the evidence numbering so the
                    // first evidence zip is Evidence2.zip.
                    var databases = Directory.GetFiles(Documents, "*.sqlite").Select(ToFileInfo).ToList();
                    log.ZipFiles.Add(Zip("Databases.zip", databases));
                }

                var batch = new List<ExtendFileInfo>();
                long batchSize = 0;
                // Example with a limit of 10 and sizes 6, 5, 3, 12: 6 starts a batch; 6+5 exceeds
                // 10, so Evidence1 gets 6 and 5 starts a new batch; 5+3 fits; 12 is excluded;
                // Evidence2 gets 5 and 3.
                foreach (var file in _files)
                {
                    if (file.Size > Constants.Constants.DefaultMaxUpload)
                    {
                        log.ExcludedFiles.Add(ToDisasterFile(file, false));
                        continue;
                    }
                    // A batch that lands exactly on the limit still fits, because the test is
                    // strictly greater than.
                    if (batchSize + file.Size > Constants.Constants.DefaultMaxUpload)
                    {
                        log.ZipFiles.Add(Zip($"Evidence{log.ZipFiles.Count + 1}.zip", batch));
                        batch = new List<ExtendFileInfo>();
                        batchSize = 0;
                    }
                    batch.Add(file);
                    batchSize += file.Size;
                }
                // Skips an empty zip when no evidence is left.
                if (batch.Count > 0)
                {
                    log.ZipFiles.Add(Zip($"Evidence{log.ZipFiles.Count + 1}.zip", batch));
                }

                // SupportApiService.SyncDisasterRecovery reads this file back.
                File.WriteAllText(Path.Combine(ZipDirectory, AppConstants.DISASTER_LOG_FILE), JsonConvert.SerializeObject(log));
                // Cleared so that a later ZipUpFiles without a new FindAllFiles packs no evidence.
                _files = new List<ExtendFileInfo>();
                return true;
            }
            catch (IOException e)
            {
                // Only IOException is caught here; other exceptions reach the caller.
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Each file goes in under its path within the documents folder.
        /// </summary>
        private DisasterZipFile Zip(string name, List<ExtendFileInfo> files)
        {
            var path = Path.Combine(ZipDirectory, name);
            OnUtilTextProgress?.Invoke(this, $"Zipping {files.Count} files into {name}");

            // The folder was just recreated, so Create mode does not meet an existing file.
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    // Entry names use forward slashes whatever the device's path separator.
                    archive.CreateEntryFromFile(file.FullPath, Path.Combine(file.Path, file.Name).Replace('\\', '/'));
                }
            }

            // The size is read after the archive is disposed, so it is the length of the finished
            // file.
            return new DisasterZipFile { Name = name, Size = new FileInfo(path).Length, Files = files.Select(f => ToDisasterFile(f, true)).ToList() };
        }

        private static ExtendFileInfo ToFileInfo(string fullPath)
        {
            var info = new FileInfo(fullPath);
            // fullPath must lie under the documents folder. Example: documents/A/b/c.jpg gives
            // Path A/b and Name c.jpg.
            return new ExtendFileInfo
            {
                FullPath = fullPath,
                Path = Path.GetDirectoryName(fullPath).Substring(Documents.Length).TrimStart(Path.DirectorySeparatorChar),
                Name = info.Name,
                Ext = info.Extension,
                Size = info.Length,
                Created = info.CreationTimeUtc,
                Modified = info.LastWriteTimeUtc
            };
        }

        private static DisasterFile ToDisasterFile(ExtendFileInfo file, bool inZipFile)
        {
            // InZipFile is false for files excluded for being too large.
            return new DisasterFile { Path = file.Path, Name = file.Name, Size = file.Size, InZipFile = inZipFile };
        }

        /// <summary>
        /// Unpacks every prepared zip into the unzip folder, keeping their paths.
        /// </summary>
        public bool UnZipFiles()
        {
            try
            {
                var target = Path.Combine(Documents, AppConstants.UNZIP_DIRECTORY);
                if (Directory.Exists(target))
                {
                    // Removes the previous extraction first, since ExtractToDirectory throws
                    // IOException when a file it would write already exists.
                    Directory.Delete(target, true);
                }

                foreach (var zip in GetListOfFiles())
                {
                    // Zips are extracted in GetListOfFiles order. A path repeated in two zips
                    // throws, and the method returns false.
                    ZipFile.ExtractToDirectory(zip, target);
                }
                return true;
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Finds every evidence file on the device for the next ZipUpFiles.
        /// </summary>
        public bool FindAllFiles()
        {
            var evidence = Path.Combine(Documents, AppConstants.UPLOAD_DIRECTORY);
            // Replaces the earlier list instead of adding to it, and searches every subfolder.
            _files = Directory.Exists(evidence)
                ? Directory.GetFiles(evidence, "*", SearchOption.AllDirectories).Select(ToFileInfo).ToList()
                : new List<ExtendFileInfo>();
            return _files.Count > 0;
        }

        /// <summary>
        /// The zips ZipUpFiles made, by full path.
        /// </summary>
        public List<string> GetListOfFiles()
        {
            // Sorted as text, so Databases.zip comes before the evidence zips and Evidence10.zip
            // before Evidence2.zip.
            return Directory.Exists(ZipDirectory) ? Directory.GetFiles(ZipDirectory, "*.zip").OrderBy(f => f).ToList() : new List<string>();
        }

        /// <summary>
        /// Zips all evidence on the device, without the databases, for the disaster recovery
        /// upload.
        /// </summary>
        public void SetUpEvidenceRecovery()
        {
            OnUtilTextProgress?.Invoke(this, "Finding evidence files");
            // Must run before ZipUpFiles, which packs only the list this call fills.
            FindAllFiles();
            ZipUpFiles(false);
            OnUtilTextProgress?.Invoke(this, $"Evidence ready to send in {GetListOfFiles().Count} zip files");
        }

        public void DeleteAllDatabaseFiles()
        {
            // The same top-level .sqlite files that Databases.zip would contain.
            foreach (var database in Directory.GetFiles(Documents, "*.sqlite"))
            {
                File.Delete(database);
            }
        }

        public byte[] GenerateRandomIV()
        {
            // 16 bytes, the AES block size.
            return RandomBytes(16);
        }

        /// <summary>
        /// A random 256-bit key, base64 encoded.
        /// </summary>
        public string CreateKey()
        {
            // 32 bytes encode to a 44-character string.
            return Convert.ToBase64String(RandomBytes(32));
        }

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            // Cryptographic random numbers, not System.Random.
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return bytes;
        }

        /// <summary>
        /// AES with the key and IV given as base64 text.
        /// </summary>
        public byte[] Encrypt(string plainText, string key, string iv)
        {
            // Uses the Aes defaults (CBC mode, PKCS7 padding). The key must decode to 16, 24 or 32
            // bytes and the IV to 16 bytes, or creating the encryptor throws.
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Convert.FromBase64String(key), Convert.FromBase64String(iv)))
            {
                var bytes = Encoding.UTF8.GetBytes(plainText);
                return encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
            }
        }

        public string Decrypt(byte[] cipherText, string key, string iv)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(Convert.FromBase64String(key), Convert.FromBase64String(iv)))
            {
                // Needs the same key and IV that Encrypt used.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length));
            }
        }

        /// <summary>
        /// Creates the folders the app stores its files in.
        /// </summary>
        public void ConfigureStorage()
        {
            // CreateDirectory does nothing for folders that exist, so this can run on every start.
            Directory.CreateDirectory(Path.Combine(Documents, AppConstants.UPLOAD_DIRECTORY));
            Directory.CreateDirectory(Path.Combine(Documents, AppConstants.THUMBNAIL_DIRECTORY));
            Directory.CreateDirectory(Path.Combine(Documents, AppConstants.PROFILE_IMAGE_DIRECTORY));
        }

        public DateTime RoundToHour(DateTime dateTime)
        {
            // Drops minutes, seconds and milliseconds and keeps Kind: 10:59:30 gives 10:00:00.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0, dateTime.Kind);
        }

        public DateTime RoundToMinute(DateTime dateTime)
        {
            // Drops seconds and milliseconds: 10:59:30.5 gives 10:59:00.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0, dateTime.Kind);
        }

        public string RemoveHtmlTags(string inputString)
        {
            // The lazy match removes each tag on its own: "a <b>x</b>" gives "a x".
            return Regex.Replace(inputString, "<.*?>", "");
        }

        public string RemoveDataImageFromSignatures(string base64)
        {
            // Removes every occurrence of the PNG data-URL prefix, leaving the bare base64.
            return base64.Replace("data:image/png;base64,", "");
        }
    }
}
