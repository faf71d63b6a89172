/*
 * Names one zip archive, its byte Size and the DisasterFile entries inside it.
 */
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class DisasterZipFile
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public List<DisasterFile> Files { get; set; }
    }
}
