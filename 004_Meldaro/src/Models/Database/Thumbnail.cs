/*
 * Row type for the Thumbnail table, recording a file's thumbnail path, author and last access
 * time.
 */
using Meldaro.Models.Database;
using SQLite;
using System;

namespace Meldaro.Models.Database
{
    [Table("Thumbnail")]
    public class Thumbnail
    {
        /// <summary>
        /// Not auto-increment: the caller sets FileID, and a second insert with the same value
        /// breaks the key constraint.
        /// </summary>
        [PrimaryKey]
        public int FileID { get; set; }
        public string Path { get; set; }
        public int AuthorID { get; set; }
        public DateTime LastAccessed { get; set; }
    }
}
