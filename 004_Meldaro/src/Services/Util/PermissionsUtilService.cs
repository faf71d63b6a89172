/*
 * Asks the user for storage, photos, camera and microphone access and caches the answers for the
 * rest of the app. Each Check method asks once, caches the result in a PermissionFor flag and sets
 * its AskedPermissionFor flag, so later calls reuse the result until ClearAskedPermissions resets
 * the asked flags. CheckAndRequestPermissionsAsync runs the checks one after another. The Can
 * methods read the cached flags, while the Display methods re-query live statuses to show one
 * alert listing everything still not granted.
 */
using Meldaro.Enums;
using System;
using Xamarin.Forms;

using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Services.Database.Interfaces;
using System.Threading.Tasks;

namespace Meldaro.Services.Util
{
    public class PermissionsUtilService : IPermissionsUtilService
    {
        /// <summary>
        /// Set by CheckAndRequestPermissionsAsync as soon as the check chain has been started, not
        /// when it finishes.
        /// </summary>
        public bool ranOnce = false;

        public bool PermissionForStorage { get; private set; }
        public bool PermissionForCamera { get; private set; }
        public bool PermissionForMicrophone { get; private set; }
        public bool PermissionForPhotos { get; private set; }

        public bool AskedPermissionForStorage { get; private set; }
        public bool AskedPermissionForCamera { get; private set; }
        public bool AskedPermissionForMicrophone { get; private set; }
        public bool AskedPermissionForPhotos { get; private set; }


        public PermissionsUtilService()
        {

        }

        /// <summary>
        /// Only the asked flags are reset; the cached PermissionFor results stay as they were until
        /// the next check overwrites them.
        /// </summary>
        public void ClearAskedPermissions()
        {
            AskedPermissionForStorage = false;
            AskedPermissionForCamera = false;
            AskedPermissionForMicrophone = false;
            AskedPermissionForPhotos = false;
        }

        /// <summary>
        /// Runs the checks in the order storage, photos, camera, microphone without awaiting any of
        /// them. Each check starts only after the previous one has finished. The method therefore
        /// returns, and ranOnce is set, before any permission result is known.
        /// </summary>
        public void CheckAndRequestPermissionsAsync(Page mainPage)
        {
            // Each continuation returns the next check's task, so it yields a task of a task.
            // Unwrap flattens it, so the following step waits for that check itself to finish, not
            // just for the continuation that started it.
            CheckStoragePermissions().ContinueWith(t1 =>
            {
                // A failed check is only logged, and the chain still moves on to the next
                // permission.
                if (t1.IsFaulted) Console.WriteLine(t1.Exception);
                return CheckPhotosPermissions();
            }).Unwrap()
            .ContinueWith(t2 =>
            {
                if (t2.IsFaulted) Console.WriteLine(t2.Exception);
                return CheckCameraPermissions();
            }).Unwrap()
            .ContinueWith(t2 =>
            {
                if (t2.IsFaulted) Console.WriteLine(t2.Exception);
                return CheckMicrophonePermissions();
            }).Unwrap()
            .ContinueWith(t3 =>
            {
                // Only a fault in the microphone check is seen here; nothing waits for this final
                // task.
                if (t3.IsFaulted) Console.WriteLine(t3.Exception);
            });

            ranOnce = true;
        }

        /// <summary>
        /// On iOS the user is asked once per asked flag. On Android storage is treated as granted
        /// without a request. On other platforms the cached flag, false by default, is returned
        /// unchanged.
        /// </summary>
        public async Task<bool> CheckStoragePermissions()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (!AskedPermissionForStorage)
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                    // The request dialog is shown only when the current status is not already
                    // Granted; any final status other than Granted, such as Denied or Unknown,
                    // caches false.
                    if (status != PermissionStatus.Granted)
                    {
                        status = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                    }
                    AskedPermissionForStorage = true;
                    PermissionForStorage = (status == PermissionStatus.Granted) ? true : false;
                    Console.WriteLine(string.Format("PermissionForStorage iOS - {0}", PermissionForStorage));
                }
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                PermissionForStorage = true;
                Console.WriteLine(string.Format("PermissionForStorage Android - {0}", PermissionForStorage));
            }

            return PermissionForStorage;
        }

        /// <summary>
        /// Camera, microphone and photos follow one pattern on every platform: check, request if
        /// not granted, mark as asked and cache the outcome. Once asked, the cached value is
        /// returned without contacting the plugin.
        /// </summary>
        public async Task<bool> CheckCameraPermissions()
        {
            if (!AskedPermissionForCamera)
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                if (status != PermissionStatus.Granted)
                {
                    status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                }
                AskedPermissionForCamera = true;
                PermissionForCamera = (status == PermissionStatus.Granted) ? true : false;
            }

            Console.WriteLine(string.Format("PermissionForCamera {0}", PermissionForCamera));

            return PermissionForCamera;
        }

        public async Task<bool> CheckMicrophonePermissions()
        {
            if (!AskedPermissionForMicrophone)
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<MicrophonePermission>();
                if (status != PermissionStatus.Granted)
                {
                    status = await CrossPermissions.Current.RequestPermissionAsync<MicrophonePermission>();
                }
                AskedPermissionForMicrophone = true;
                PermissionForMicrophone = (status == PermissionStatus.Granted) ? true : false;
            }

            Console.WriteLine(string.Format("PermissionForMicrophone {0}", PermissionForMicrophone));

            return PermissionForMicrophone;
        }

        public async Task<bool> CheckPhotosPermissions()
        {
            if (!AskedPermissionForPhotos)
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();
                if (status != PermissionStatus.Granted)
                {
                    status = await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>();
                }
                AskedPermissionForPhotos = true;
                PermissionForPhotos = (status == PermissionStatus.Granted) ? true : false;
            }

            Console.WriteLine(string.Format("PermissionForPhotos {0}", PermissionForPhotos));

            return PermissionForPhotos;
        }

        public void DisplayPermissions(Page MainPage)
        {
            // Returning false from the timer callback makes it run once, about 100 ms after the
            // call.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 100), () =>
            {
                DisplayPermissionWait(MainPage);
                return false;
            });
        }

        /// <summary>
        /// Reads the live status of each permission, not the cached flags, so changes made in the
        /// settings app are reflected. For example, with photos and camera not granted, the alert
        /// shows the heading line followed by the Photos and Camera entries. Nothing is shown when
        /// all are granted.
        /// </summary>
        private async void DisplayPermissionWait(Page MainPage)
        {
            bool show = false;
            string permissions = "The following permissions need allowing in the settings app.\n";

            if ((await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>()) != PermissionStatus.Granted)
            {
                permissions += "[  Photos  ]\n";
                show = true;
            }

            if ((await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>()) != PermissionStatus.Granted)
            {
                permissions += "[  Camera  ]\n";
                show = true;
            }

            if ((await CrossPermissions.Current.CheckPermissionStatusAsync<MicrophonePermission>()) != PermissionStatus.Granted)
            {
                permissions += "[  Microphone  ]\n";
                show = true;
            }

            // Platforms other than iOS and Android keep Unknown, so storage is listed as missing
            // there.
            PermissionStatus permissionStatus = PermissionStatus.Unknown;
                    
            if (Device.RuntimePlatform == Device.iOS)
            {
                permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                permissionStatus = PermissionStatus.Granted;
            }

            if (permissionStatus != PermissionStatus.Granted)
            {
                permissions += "[  Storage  ]\n";
                show = true;
            }

            if (show)
            {
                // The awaits above may resume off the UI thread, so the alert is posted to the
                // main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage.DisplayAlert("Permissions", permissions, "OK");
                });
            }
        }

        /// <summary>
        /// The Can methods only report cached results and return false until the matching check has
        /// run. Video uses the camera flag, and every import uses the photos flag.
        /// </summary>
        public bool CanTakePhoto()
        {
            return PermissionForCamera;
        }

        public bool CanTakeVideo()
        {
            return PermissionForCamera;
        }

        public bool CanRecordAudio()
        {
            return PermissionForMicrophone;
        }

        public bool CanImportFile()
        {
            return PermissionForPhotos;
        }

        public bool CanImportPhoto()
        {
            return PermissionForPhotos;
        }

        public bool CanImportVideo()
        {
            return PermissionForPhotos;
        }

        /// <summary>
        /// Adds a second 100 ms timer in front of DisplayPermissions, so the status checks start
        /// roughly 200 ms after this call.
        /// </summary>
        public void DisplayPermissionsDelayed(Page mainPage)
        {
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 100), () =>
            {
                DisplayPermissions(mainPage);
                return false;
            });
        }
    }
}
