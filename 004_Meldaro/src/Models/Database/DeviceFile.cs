using Meldaro.Enums;
using SQLite;
using System.IO;

namespace Meldaro.Models.Database
{
    /// <summary>
    /// Represents a file on this device. They will typically come from the Camera Roll
    /// </summary>
    [Table("DeviceFile")]
    public class DeviceFile
    {
        /// <summary>
        /// Parameterless constructor that SQLite needs to create rows when reading.
        /// </summary>
        public DeviceFile() { }
        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="entryId">ID of the Entry (mobile ID) this file relates to</param>
        /// <param name="authorId">The Author of the file</param>
        /// <param name="path">The absolute path to the file</param>
        /// <param name="filename">The file name</param>
        public DeviceFile(int entryId, int authorId, string path, string shortPath, string filename, bool isThumbnail)
        {
            // ShortPath has no matching param entry in the summary above.
            EntryMobileId = entryId;
            AuthorId = authorId;
            Path = path;
            ShortPath = shortPath;
            Name = filename;
            // Each new file starts as ReadyToUpload.
            Status = DeviceFileStatus.ReadyToUpload;
            IsThumbnail = isThumbnail;
        }

        /// <summary>
        /// No JsonProperty attributes here, so this class is stored locally and not mapped for the
        /// server.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// This references the mobile ID of the Entry view Evidence table
        /// </summary>
        public int EntryMobileId { get; set; }

        /// <summary>
        /// The absolute path to the file
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The path to the file, ideally relative
        /// </summary>
        public string ShortPath { get; set; }

        /// <summary>
        /// The file name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The author of the file
        /// </summary>
        public int AuthorId { get; set; }

        /// <summary>
        /// The upload status of the file
        /// </summary>
        public DeviceFileStatus Status { get; set; }
        /// <summary>
        /// Neither set by the constructor; both keep their defaults until assigned.
        /// </summary>
        public MimeCategory MimeCategory { get; set; }
        public long Size { get; set; }

        public bool IsThumbnail { get; set; }

        /// <summary>
        /// Has only a getter, so SQLite does not keep it as a column. Path.Combine throws if Path
        /// or Name is null; for Path "/a" and Name "b.jpg" it gives "/a/b.jpg".
        /// </summary>
        public string AbsolutePath { 
            get { return System.IO.Path.Combine(Path, Name); }
        }
    }
}
