using Android.App;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace GalreBex {
	/// <summary>
	/// Settings, Enpoints and Secret Keys for the App.
	/// </summary>
	public static class AppSettings {

		#region App Ids and Secrets
		/// <summary>
		/// Current Mimetra Services Version support (do not change).
		/// </summary>
		public const string MimetraVersion = "0.9.0";

		/// <summary>
		/// Minimum version for a data reset.
		/// </summary>
		public const string DataResetThreshold = "0.6.8";

		/// <summary>
		/// Set to indicate the Minimum version of the App required to use the applicable App Services.
		/// </summary>
		public const string RequireUpdateThreshold = "";

		/// <summary>
		/// The readable name of the application.
		/// </summary>
		public static string AppName => App.model?.Defaults?.applicationName ?? "ClinicalGuidelines";
		
		/// <summary>
		/// The App URI Scheme for opening up a deep link.
		/// ios: AppDelegate.cs
		/// android: Manifest.xml
		/// Edit UriScheme for the App.
		/// </summary>
		public const string UriScheme = "mimetra-guidelines";

		/// <summary>
		/// The iTunes In-App Purchase secret key.
		/// (optional for iPhone/iPad only).
		/// </summary>
		public const string ITUNES_SECRET = "";


		/// <summary>
		/// The OneSignal App ID for the App.
		/// (optional, required only for notifications).
		/// </summary>
		public const string OneSignalAppID = "YOUR_ONESIGNAL_APP_ID";

		/// <summary>
		/// The Facebook App ID for the App.
		/// (optional - required when enabling Facebook integration).
		/// </summary>
		public const string FacebookAppID = "";

		/// <summary>
		/// The Facebook App Name for the App.
		/// (optional - required when enabling Facebook integration).
		/// </summary>
		public const string FacebookAppName = "";

		/// <summary>
		/// Base URLs of the entitlement and content services; a pre-flight session points them at
		/// the previewed app's servers.
		/// </summary>
		public static string ENTITLEMENT_BASE_URL { get; set; } = "https://entitlements.example/";
		public static string CONTENT_API_BASE_URL { get; set; } = "https://content.example/";

		/// <summary>
		/// Google Cloud Messaging Sender Id.
		/// (optional, required for push notifications).
		/// </summary>
		public const string GOOGLE_SECRET_1 = "";

		/// <summary>
		/// Google's Web Application Client ID.
		/// (optional, required for Google Sign-In).
		/// </summary>
		public const string GOOGLE_SECRET_2 = "";

		/// <summary>
		/// Google's Desktop Client Secret.
		/// (optional, required for Google Sign-In).
		/// </summary>
		public const string GOOGLE_SECRET_3 = "";

		/// <summary>
		/// Determines whether to use authentication service
		/// </summary>
		public static bool USE_AUTH_MICRO = true;

		public static string AUTH_BASE_URL { get; set; } = "https://auth.example/api/auth/Users/";

		/// <summary>
		/// Set the AppsFlyer Application ID.
		/// This should be the only place for this SECRET. Android value set in configuration.xml
		/// (Required for analytics).
		/// </summary>
		public const string AppsFlyerID = "";

		/// <summary>
		/// Set the App ID defined for the App's AppStore application.
		/// (Required for metrics and to prompt users to update).
		/// </summary>
		public const string AppleAppID = "";


		/// <summary>
		/// Okta Organization Domain
		/// </summary>
		public const string OktaOrgUrl = "https://okta-org.example";

		/// <summary>
		/// Okta Authorization Server ID
		/// </summary>
		public const string OktaAuthServerId = "default";

		/// <summary>
		/// Okta Authorization Client Secret
		/// </summary>
		public const string OktaClientSecret = null;

		/// <summary>
		///  Okta Authorization Client Id
		/// </summary>
		public const string OktaClientID = "YOUR_OKTA_CLIENT_ID";
		public const string OktaScheme = "YOUR_OKTA_REDIRECT_SCHEME";

		#endregion

		#region Engine Defaults

		/// <summary>
		/// Define how many download jobs can execute in parallel.
		/// </summary>
		public static int ParallelDownloadMax = 6;

		/// <summary>
		/// Sets the number of upper content levels to automatically cache in the Reader before preloading the current Web View.
		/// </summary>
		public static int PreloadedLevels = 1;

		/// <summary>
		/// Indicates whether the Engine shall automatically update/download content.
		/// </summary>
		public static bool AutoDownloadContent = true;

		/// <summary>
		/// Indicates whether the engine should attempt a download when on celluular data.
		/// Default is false.
		/// </summary>
		public static bool AllowDownloadOnCellular = false;

		/// <summary>
		/// Sets whether a user's data is allowed to track their history.
		/// </summary>
		public static bool AllowHistory = true;

		/// <summary>
		/// Indicates whether the app should enter preflight mode.
		/// Default is false.
		/// </summary>
		public static bool PreFlightModeEnabled = false;

		/// <summary>
		/// Indicates whether the app is a free app or supports purchases from within
		/// the app.
		/// </summary>
		public static bool PurchaseEnabled = false;

		/// <summary>
		/// Set whether Content Packages can be downloaded manually.
		/// </summary>
		public static bool DownloadsEnabled = false;

		/// <summary>
		/// Set whether Users can Save and Create Notes.
		/// </summary>
		public static bool NotesEnabled = false;

		/// <summary>
		/// Set whether the app is dark mode only
		/// </summary>
		public static bool DarkModeEnabled = false;

		/// <summary>
		/// Enable/Disable Analytics Tracking
		/// </summary>
		public static bool AllowTracking = true;

		/// <summary>
		/// Max age of analytics event. 10 days
		/// </summary>
		public static int AnalyticsDispatchPeriod = 10;

		/// <summary>
		/// Threshold at which to process events
		/// </summary>
		public static int AnalyticsDispatchThreshold = 10;

		// Flags for event dispatchers. Individual settings only take effect if AllowTracking = true

		/// <summary>
		/// Firebase Analytics
		/// </summary>
		private static bool _EnableFirebase = false;
		/// <summary>
		/// Each analytics dispatcher is on only when the user setting UserSettings.AllowTracking
		/// and its own private flag are both true, so turning tracking off turns off all three.
		/// </summary>
		public static bool EnableFirebase {
			get => UserSettings.AllowTracking && _EnableFirebase;
		}

		/// <summary>
		/// In-House Analytics
		/// </summary>
		private static bool _EnableInHouse = true;
		/// <summary>
		/// The in-house flag is on by default, so this reads true whenever
		/// UserSettings.AllowTracking is true.
		/// </summary>
		public static bool EnableInHouse {
			get => UserSettings.AllowTracking && _EnableInHouse;
		}

		/// <summary>
		/// AppsFlyer Analytics
		/// </summary>
		private static bool _EnableAppsFlyer = false;
		/// <summary>
		/// AppsFlyer also needs AppsFlyerID, and that constant holds an empty string here.
		/// </summary>
		public static bool EnableAppsFlyer {
			get => UserSettings.AllowTracking && _EnableAppsFlyer;
		}

		#endregion

		#region Content Connect Endpoints
		/// <summary>
		/// Ping the Mimetra Entitlement Services.
		/// </summary>
		public const string ES_PING_ENDPOINT = "ws/Ping";

		/// <summary>
		/// Enables Syncing of a user Account. 
		/// Adds the account if it's new, otherwise performs update (web services v1.4 and later).
		/// </summary>
		public const string SYNC_ACCOUNT_ENDPOINT = "ws/v2/accountSync";

		/// <summary>
		/// Used to authenticate a Account/Device.
		/// (web services v1.4 and later).
		/// </summary>
		public const string AUTHENTICATION_ENDPOINT = "ws/v2/authenticate";

		/// <summary>
		/// Sign the User out of their account.
		/// </summary>
		public const string SIGN_OUT_ENDPOINT = "ws/v2/signOut";

		/// <summary>
		/// The device update endpoint (web services v1.4 and later).
		/// Used to change the authentication device.
		/// </summary>
		public const string DEVICE_UPDATE_ENDPOINT = "ws/v2/updateDevice";

		/// <summary>
		/// In house analytics reporting endpoint -- POST
		/// Used to record in app analytics events
		/// </summary>
		public const string INHOUSE_ANALYTICS_ENDPOINT = "ws/SaveAppEvents";

		/// <summary>
		/// The register account endpoint for manually adding new accounts:
		/// </summary>
		public const string REGISTER_ENDPOINT = "ws/v2/register";

		/// <summary>
		/// Ping the Mimetra Content Connect Services.
		/// </summary>
		public const string CC_PING_ENDPOINT = "Ping";

		/// <summary>
		/// Get Application Updates Endpoint.
		/// </summary>
		public const string GET_UPDATES_ENDPOINT = "v2/app/request/getApplicationUpdates";

		/// <summary>
		/// Get target resource endpoint.
		/// </summary>
		public const string GET_RESOURCE_ENDPOINT = "v2/app/request/getResource";

		#endregion

		#region Reset Data

		/// <summary> 
		/// Resets all app local device(not the account) content, data, and user activity. 
		/// To request a data reset, use this date in UTC (yyyy-MM-dd HH:mm:ss)
		/// INSTRUCTIONS: This string should be updated inside Product_Release only!
		/// Set it to a date equal to or slightly ahead of the shipping date for the latest Product_Release.
		/// </summary>
		public const string RESETDATE = "1970-01-01 00:00:00";

		#endregion

		#region Splash

		/// <summary>
		/// For customization purposes. This is the copyright label used to brand your ebook's splash screen. 
		/// </summary>
		public const string COPYRIGHT_TEXT = "Powered by Mimetra";

		/// <summary>
		/// Customize the app splash screen background color.
		/// </summary>
		public static Color SplashBackground = Color.FromHex("#97172f");

		/// <summary>
		/// Customize the app splash screen text color.
		/// </summary>
		public static Color SplashText = Color.FromHex("#ffffff");

		/// <summary>
		/// Height of the menu banner.
		/// </summary>
		public const int MenuBannerHeight = 200;
		#endregion
		#region Fonts
		/// <summary>
		/// Default font for titles and headers in HTML content.
		/// </summary>
		public static string defaultFont = "default_font";

		/// <summary>
		/// Default font for body and text in HTML content.
		/// </summary>
		public static string defaultTextFont = "default_text";

		/// <summary>
		/// Default font for bold / strong body and text in HTML content.
		/// </summary>
		public static string defaultBoldFont = "default_heading";
		#endregion

		#region Platform Variables


		/// <summary>
		/// Sets rotation lock for the device. 
		/// Override this setting for specific pages with SetOrientationLock()
		/// </summary>
		public static OrientationLock OrientationLock {
			get {
				switch (Device.Idiom) {
					case TargetIdiom.Phone:
						return PhoneOrientation;
					case TargetIdiom.Tablet:
						return TabletOrientation;
					default:
						return OrientationLock.All;
				}
			}
		}
		/// <summary>
		/// Phone and tablet both allow every orientation, so the idiom switch above gives
		/// OrientationLock.All on every device.
		/// </summary>
		const OrientationLock TabletOrientation = OrientationLock.All;
		const OrientationLock PhoneOrientation = OrientationLock.All;

		/// <summary>
		/// Assets Directory prefix used in the Platform natively.
		/// </summary>
		public static string AssetPath = "";

		/// <summary>
		/// Assets Directory prefix used in the Platform natively.
		/// </summary>
		public static string WebRoot = "";

		/// <summary>
		/// The Root directory prefix in Xamarin for Packages (ex. file:// <- either custom scheme or for file system).
		/// </summary>
		public static string PackageRoot = "";

		/// <summary>
		/// Root directory for Xamarin.Webview content.
		/// </summary>
		public static string WebAssetRoot = "";

		/// <summary>
		/// The version name of the installed App package.
		/// </summary>
		public static string AppVersion = "";

		/// <summary>
		/// Helper folder name for Resources.
		/// </summary>
		public const string RESOURCE_FOLDER = "Resources";

		/// <summary>
		/// Standard ebookappengine SQLite database extension.
		/// This constant and DB_EXTENSION in Mimetra Services should have the same value to ensure files exist.
		/// </summary>
		public const string SQLITE_EXTENSION = ".sqlite";


		/// <summary>
		/// Gets the app ID -> Android Package path.
		/// </summary>
		/// <value>The Android Package path as a string.</value>
		public static string AppID { get; set; }

		/// <summary>
		/// Gets the App's documents directory.
		/// </summary>
		/// <value>The App directory path.</value>
		public static string AppDirectory {
			get => System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
		}

		/// <summary>
		/// Gets the resource library path.
		/// </summary>
		/// <value>The resource library path.</value>
		public static string ResourceLibraryPath {
			get => Path.Combine(AppDirectory, RESOURCE_FOLDER);
		}

		/// <summary>
		/// Gets the database file path.
		/// </summary>
		/// <value>The database file path.</value>
		public static string DatabaseFilePath {
			// AppID is set in the static constructor. If it is null, the file name becomes just
			// ".sqlite".
			get => Path.Combine(AppDirectory, AppID + SQLITE_EXTENSION);
		}

		/// <summary>
		/// Sets whether we are opening the app for a new version.
		/// </summary>
		public static bool NewVersion {
			get {
				string lastVersion = Parameters.GetParameter(Parameter.LastKnownVersion);
				// A missing or empty stored version reads as not new, so a first install never
				// counts as an update. Any stored value that differs from MimetraVersion counts
				// as new, whether it is older or newer.
				return !string.IsNullOrEmpty(lastVersion) && lastVersion != MimetraVersion;
			}
		}

		#endregion
		#region Constructor

		// Constructor
		static AppSettings() {
			// This needs a current Activity when the class is first touched. If
			// Platform.CurrentActivity is null, the next lines throw, and the type then fails to
			// initialise for the rest of the process.
			var context = Xamarin.Essentials.Platform.CurrentActivity;
			var packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
			AppID = packageInfo.PackageName;
			AppVersion = packageInfo.VersionName;
			// Device.RuntimePlatform picks which font strings and download limit are used. The
			// Android case turns "default_font" into "default_font.ttf#FuturaBT-Medium".
			switch (Device.RuntimePlatform) {
				case Device.iOS:
					defaultTextFont = "FuturaLight";
					defaultFont = "FuturaBT-Medium";
					defaultBoldFont = "FuturaBT-Bold";
					break;
				case Device.Android:
					defaultTextFont += ".ttf#FuturaLight";
					defaultFont += ".ttf#FuturaBT-Medium";
					defaultBoldFont += ".ttf#FuturaBT-Bold";

					// Android lowers the default download parallelism from 6 to 4.
					ParallelDownloadMax = 4;

					break;
				case Device.UWP:
				case "Windows":
					AssetPath = "Assets/";
					// This uses AssetPath, which the line above sets, so the result is
					// "/Assets/default_text.ttf#Futura (Light)".
					defaultTextFont = $"/{AssetPath}{defaultTextFont}.ttf#Futura (Light)";
					defaultFont = $"/{AssetPath}{defaultFont}.ttf#Futura Md BT";
					defaultBoldFont = $"/{AssetPath}{defaultBoldFont}.ttf#Futura Md BT";

					// The UWP and "Windows" cases raise download parallelism to 7 and set the
					// ms-appx web and package roots. On the other platforms these roots stay
					// empty.
					ParallelDownloadMax = 7;
					WebRoot = "ms-appx-web:///";
					WebAssetRoot = "ms-appx-web:///Assets/";
					PackageRoot = "ms-appx:///";
					break;
				default:
					break;
			}
		}

		#endregion

		/// <summary>
		/// Analytics data file path.
		/// </summary>
		public static string analyticsQueueFilePath => Path.Combine(AppDirectory, AppID + "_analyticsData.xml");
		/// <summary>
		/// Sharable Texts
		/// </summary>
		public static string[] ShareableRegexes = null;
	}
}
