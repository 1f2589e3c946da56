/*
 * Opens the system details page for this app, addressing it with a package URI built from
 * AppSettings.AppID and starting it from the application context with NewTask set.
 */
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
			var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
			intent.AddFlags(ActivityFlags.NewTask);
			intent.SetData(Android.Net.Uri.FromParts("package", AppSettings.AppID, null));
			Android.App.Application.Context.StartActivity(intent);
		}
	}
}
