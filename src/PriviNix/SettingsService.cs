using System;
using Android.Content;
using Android.Provider;
using PriviNix;
using GalreBex;
using GalreBex.Utilities;

namespace PriviNix
{
	public class SettingsService : ISettingsService
	{
		public void OpenAppSettings()
		{
			var localIntent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
			localIntent.AddFlags(ActivityFlags.NewTask);
			var appID = AppSettings.AppID;
			var packageUri = Android.Net.Uri.FromParts("package", appID, null);
			localIntent.SetData(packageUri);
			Android.App.Application.Context.StartActivity(localIntent);
		}
	}
}
