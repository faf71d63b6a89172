using Xamarin.Forms;

namespace JalraTo.Services.Interfaces
{
    public interface IUtilityService
    {
        /// <summary>
        /// The image stored at path (relative to the documents folder) and fileName.
        /// </summary>
        ImageSource RetrieveImageFromLocation(string path, string fileName);
    }
}
