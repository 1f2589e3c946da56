/*
 * Exposes the device camera and photo library to JavaScript callers. HandleRequest takes the next
 * member name from the invocation queue, parses the shared arguments and dispatches to
 * TakePicture, SavePicture or SelectPicture. Each of those passes its work to
 * Device.GetResultFromMainThread, demands permissions, checks what the media plugin supports, and
 * then raises App.SuppressSleepResume while the camera or picker UI is open. ConvertFileToString
 * turns the resulting MediaFile into its file path or its Base64-encoded bytes before the using
 * block disposes it.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Essentials;
using System.IO;
using static Xamarin.Essentials.Permissions;
using Xamarin.Forms;

namespace GalreBex.WebJSAPI
{
    public class CameraAPI : IJSInvokeable
    {
        /// <summary>
        /// A maxHeightWidth of 0 means full size; any other value caps the longer side at that many
        /// pixels.
        /// </summary>
        public Task<string> TakePicture(int compression, int maxHeightWidth, CameraDevice defaultCamera, string returnType)
        {
            // The whole capture sequence, permission requests included, is passed as one lambda to
            // Device.GetResultFromMainThread, and this method returns that task unchanged.
            return Device.GetResultFromMainThread(async () =>
            {
                // Checks for permission
                await PermissionService.Require<Camera>();

                // This check runs only after the permission request. A missing camera or
                // unsupported photo capture ends the call with a CameraUnavailable JSException
                // before the flag below is set.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    throw new JSException(ErrorType.CameraUnavailable);
                }
                
                // The flag is set inside try so that finally clears it even when TakePhotoAsync or
                // the conversion throws. The using declaration keeps the MediaFile open until
                // ConvertFileToString has read it.
                try
                {
                    // Suppress app resets while the camera is open
                    App.SuppressSleepResume = true;

                    // Takes the photo and gets a handle on it
                    using MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        // Configure photo options
                        RotateImage = true,
                        AllowCropping = false,
                        CompressionQuality = compression,
                        PhotoSize = maxHeightWidth == 0 ? PhotoSize.Full : PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = maxHeightWidth,
                        DefaultCamera = defaultCamera
                    });

                    // Converts the handle to a string
                    return ConvertFileToString(file, returnType, true);

                }
                finally
                {
                    // Reset app suppression
                    App.SuppressSleepResume = false;
                }
            });
        }

        /// <summary>
        /// Follows the same flow as TakePicture, but the photo is also stored in the album
        /// directory named by album. Read and write storage permissions are awaited one after
        /// another after the camera permission.
        /// </summary>
        public Task<string> SavePicture(string album, int compression, int maxHeightWidth, CameraDevice defaultCamera, string returnType)
        {
            return Device.GetResultFromMainThread(async () => 
            {
                // Checks for required permissions
                await PermissionService.Require<Camera>();
                await PermissionService.Require<StorageRead>();
                await PermissionService.Require<StorageWrite>();

                // Ensures camera is available
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    // Unlike TakePicture, an unavailable camera here raises a plain Exception with
                    // a text message, not a JSException with an error type.
                    throw new Exception("CameraAPI -> SavePicture(): No camera available on device, this may be due to missing permissions.");
                }

                try
                {
                    // Suppress app resets while the camera is open
                    App.SuppressSleepResume  = true;

                    // Takes the photo and gets a handle on it
                    using MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        // Configure photo options
                        RotateImage = true,
                        Directory = album,
                        SaveToAlbum = true,
                        AllowCropping = false,
                        CompressionQuality = compression,
                        CustomPhotoSize = 50,
                        PhotoSize = maxHeightWidth == 0 ? PhotoSize.Full : PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = maxHeightWidth,
                        DefaultCamera = defaultCamera
                    });

                    // Converts the handle to a string
                    return ConvertFileToString(file, returnType, true);
                }
                finally
                {
                    // Reset app suppression
                    App.SuppressSleepResume = false;
                }
            });
        }

        /// <summary>
        /// Picks an existing image instead of taking one. The pick options carry only size and
        /// compression, and shouldRotate is false, so Base64 is read from the plain stream.
        /// </summary>
        public Task<string> SelectPicture(int compression, int maxHeightWidth, string returnType)
        {
            return Device.GetResultFromMainThread(async () =>
            {
                // Checks for required permissions
                await PermissionService.Require<Camera>();
                await PermissionService.Require<StorageRead>();

                // Ensures photo library is available
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    throw new Exception("CameraAPI -> SelectPicture(): Photo library unavailable, this may be due to missing permissions.");
                }

                try
                {
                    // Suppress app resets while the picker is open
                    App.SuppressSleepResume = true;

                    // Picks the photo and gets a handle on it
                    using MediaFile file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        // Configure photo options
                        PhotoSize = maxHeightWidth == 0 ? PhotoSize.Full : PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = maxHeightWidth,
                        CompressionQuality = compression
                    });

                    // Converts the handle to a string
                    return ConvertFileToString(file, returnType, false);
                }
                finally
                {
                    // Reset app suppression
                    App.SuppressSleepResume = false;
                }
            });
        }

        /// <summary>
        /// Returns file.Path for "uri" or the Base64 of the whole image stream for "base64". The
        /// match is exact and case-sensitive, so "URI" throws. A null file, meaning no picture was
        /// taken or picked, throws before the format is checked.
        /// </summary>
        private string ConvertFileToString(MediaFile file, string format, bool shouldRotate)
        {
            // Convert the handle to a path or a Base64 string.
            string output;
            if (file != null)
            {
                if (format == "uri")
                {
                    return file.Path;
                }
                else if (format == "base64")
                {
                    // Captured photos are read through the rotated stream. The buffer is sized
                    // from stream.Length, and Base64 turns every 3 bytes into 4 characters, so a
                    // 300000-byte image becomes 400000 characters.
                    using (Stream stream = shouldRotate ? file.GetStreamWithImageRotatedForExternalStorage() : file.GetStream())
                    {
                        byte[] bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        output = Convert.ToBase64String(bytes);
                    }
                }
                else
                {
                    throw new ArgumentException("CameraAPI -> ConvertFileToString(): Invalid return type request, must be uri or base64.");
                }
            }
            else
            {
                throw new ArgumentException("CameraAPI -> ConvertFileToString(): No picture selected/taken.");
            }
            return output;
        }

        /// <summary>
        /// compression and pixelSize are parsed for every member, so a missing or non-numeric value
        /// makes int.Parse throw before dispatch, even for selectPicture. returnType is checked
        /// only after the camera or picker has already been shown.
        /// </summary>
        public async Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            // Stores final result
            JSResult result = null;

            // Gets invoked function to parse match
            invocationList.TryDequeue(out var invoked);

            // Prepares necessary args
            var compression = int.Parse(args["compression"]);
            var pixelSize = int.Parse(args["pixelSize"]);
            var returnType = args["returnType"];
            // Rear is the default. Only the exact value "front" selects the front camera, so
            // "FRONT" or a missing direction gives Rear. selectPicture ignores this value.
            var direction = CameraDevice.Rear;

            switch (invoked)
            {
                case "takePicture":
                    direction = args["direction"] == "front" ? CameraDevice.Front : CameraDevice.Rear;
                    result = (await TakePicture(compression, pixelSize, direction, returnType)).ToJSResult();
                    break;
                case "savePicture":
                    direction = args["direction"] == "front" ? CameraDevice.Front : CameraDevice.Rear;
                    result = (await SavePicture(args["album"], compression, pixelSize, direction, returnType)).ToJSResult();
                    break;
                case "selectPicture":
                    result = (await SelectPicture(compression, pixelSize, returnType)).ToJSResult();
                    break;
                // An empty queue leaves invoked null, which also lands here.
                default:
                    throw new MissingMemberException("CameraAPI does not contain member: " + invoked);
            }
            return result;
        }
    }
}
