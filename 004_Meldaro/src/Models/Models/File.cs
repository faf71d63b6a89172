using Newtonsoft.Json;
using Meldaro.Models.Database;
using SQLite;

namespace Meldaro.Models.Models
{
    /// <summary>
    /// Device-side file record that adds the local path to the fields of FileBasic.
    /// </summary>
    public class File : FileBasic
    {
        public bool IsMigrated { get; set; }

        /// <summary>
        /// The full device path to the file
        /// </summary>
        public string Path { get; set; }
    }
}
