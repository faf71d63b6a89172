/*
 * Plain file metadata record exposed through IExtendFileInfo: name, full path, path, extension,
 * size in bytes, and created and modified timestamps.
 */
using Meldaro.Models.Models.Interfaces;
using System;

namespace Meldaro.Models.Models
{
    public class ExtendFileInfo : IExtendFileInfo
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public string Path { get; set; }
        public string Ext { get; set; }
        public long Size { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }
}
