using System;
using System.IO;
using JalraTo.Services.Interfaces;
using Xamarin.Forms;

namespace JalraTo.Droid.Services
{
    public class UtilityService : IUtilityService
    {
        /// <summary>
        /// Evidence paths are kept relative to the app's documents folder.
        /// </summary>
        public ImageSource RetrieveImageFromLocation(string path, string fileName)
        {
            return ImageSource.FromFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), path ?? "", fileName ?? ""));
        }
    }
}
