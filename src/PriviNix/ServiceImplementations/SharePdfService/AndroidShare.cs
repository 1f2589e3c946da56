/*
 * Shares PDF content through the Android share chooser. SharePdf writes the stream to a fixed
 * temp.pdf in the app's external shared folder, exposes it through the app's FileProvider and
 * starts a chooser with read permission granted. Show first obtains the stream, then hands it to
 * SharePdf; http addresses are fetched with cookies, and anything else goes through WebClient.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Core.Content;

using GalreBex;

namespace PriviNix.ServiceImplementations.SharePdfService
{
    public class AndroidShare : IShare
    {
		

        Context context;
        public AndroidShare()
        {
            context = global::Android.App.Application.Context;
        }

        public async Task SharePdf(string title, string message, Stream stream)
        {
			var directory = context.GetExternalFilesDir("shared");
			// The same file name is reused, and FileMode.Create truncates it, so each share
			// overwrites the previous PDF.
			Java.IO.File tempFile = new Java.IO.File(directory, "temp.pdf");
            using (var fileStream = new FileStream(tempFile.Path, FileMode.Create, FileAccess.Write))
            {
				await stream.CopyToAsync(fileStream);
			}

			// The authority is the package name plus .fileprovider and must match a provider
			// declared for this package, or GetUriForFile fails.
			var uri = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", tempFile);

			var intent = new Intent(Intent.ActionSend);
            intent.SetType("application/pdf");
			intent.PutExtra(Intent.ExtraStream, uri);
			intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            // NewTask is required because the activity is started from the application context
            // rather than an activity.
            intent.AddFlags(ActivityFlags.NewTask);

            // The message argument is never placed on the intent; only the title reaches the
            // chooser, with null turned into an empty string.
            var shareIntent = Intent.CreateChooser(intent, title ?? string.Empty);
            shareIntent.SetFlags(ActivityFlags.ClearTop);
            shareIntent.AddFlags(ActivityFlags.NewTask);

            try
            {
                context.StartActivity(shareIntent);
            }
            catch (Exception ex)
            {
                throw new Exception("Error sharing PDF file", ex);
            }
        }

		/// <summary>
		/// Being async void, exceptions raised after the first await cannot be observed by the
		/// caller.
		/// </summary>
		public async void Show(string title, string message, string url)
		{
			Stream stream;
			// The prefix test also matches https addresses.
			if (url.StartsWith ("http")) {
				stream = await new HttpRequest () { UseCookies = true, UriString = url, PostData = "", RequestType = HttpRequestType.GET }.GetStreamAsync ();
			} else {
				byte[] data = null;
				using (var client = new System.Net.WebClient()) {
					data = client.DownloadData(url);
				}
				stream = new MemoryStream (data);
			}

			// The stream is disposed once SharePdf has finished copying it.
			using (stream)
				await SharePdf (title, message, stream);
		}
    }
}
