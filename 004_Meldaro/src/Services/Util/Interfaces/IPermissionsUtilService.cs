/*
 * Declares device permission checks for storage, camera, microphone and photos. Each is available
 * both as a bool property and as an async Check call. Can helpers cover capture and import, and
 * Page-based calls display the permissions. CheckAndRequestPermissionsAsync returns void, so
 * callers cannot await its completion.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Meldaro.Services.Util.Interfaces
{
	public interface IPermissionsUtilService
	{
		void ClearAskedPermissions();
		void CheckAndRequestPermissionsAsync(Page mainPage);
		bool PermissionForStorage { get; }
		bool PermissionForCamera { get; }
		bool PermissionForMicrophone { get; }
		bool PermissionForPhotos { get; }

		Task<bool> CheckStoragePermissions();
		Task<bool> CheckCameraPermissions();
		Task<bool> CheckMicrophonePermissions();
		Task<bool> CheckPhotosPermissions();

		void DisplayPermissions(Page MainPage);
		void DisplayPermissionsDelayed(Page mainPage);
		bool CanTakePhoto();
		bool CanTakeVideo();
		bool CanRecordAudio();
		bool CanImportFile();
		bool CanImportPhoto();
		bool CanImportVideo();
	}
}
