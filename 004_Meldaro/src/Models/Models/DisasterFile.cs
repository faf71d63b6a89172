/*
 * Describes one file by path, name and byte size, with InZipFile marking zip inclusion.
 */
namespace Meldaro.Models.Models
{
    public class DisasterFile
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public bool InZipFile { get; set; }
    }
}
