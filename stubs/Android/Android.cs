// Stand-in for the Android framework (Android.App, Android.Content, Android.OS, Android.Net,
// Android.Provider, Android.Database, Android.Views, Android.Webkit, ...): the members the app calls.
// It works like a small phone: the package comes from the app's AndroidManifest.xml, StartService
// runs the service on the main thread, AlarmManager fires the receiver named in a PendingIntent at its
// time, NotificationManager keeps what it shows, the calendar provider keeps its rows in SQLite, and
// device state (Android id, calendars, cookies) lives in the phone's home folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    public class Application : Context
    {
        public static Context Context { get; } = new Application();

        /// <summary>
        /// Ends the app; the phone sets what that means for it.
        /// </summary>
        public static Action<int> QuitHandler { get; set; } = status => { };

        public static void Quit(int status) => QuitHandler(status);
    }

    public class Activity : Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// What the system does to start the activity: OnCreate runs on the main thread.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState) => Looper.MainLooper.Run(() => OnCreate(savedInstanceState));
    }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        /// <summary>
        /// StopSelf does nothing in this stub; on Android it stops the service, and the system then
        /// calls its OnDestroy.
        /// </summary>
        public void StopSelf()
        {
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    public enum StartCommandFlags
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Label { get; set; }
        public string Process { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public string[] Actions { get; }

        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
        CancelCurrent = 268435456
    }

    /// <summary>
    /// An intent to send later; two match when they name the same component and request code.
    /// </summary>
    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }
        public int RequestCode { get; private set; }
        public bool IsActivity { get; private set; }

        /// <summary>
        /// The flags are ignored here; on Android, UpdateCurrent puts the new intent's extras into
        /// a matching pending intent, and CancelCurrent cancels the old one first.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent { Intent = intent, RequestCode = requestCode };

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent { Intent = intent, RequestCode = requestCode, IsActivity = true };

        /// <summary>
        /// Here two pending intents match on component, request code and kind alone; Android also
        /// compares the intent's action, data, type and categories, though not its extras.
        /// </summary>
        public bool Matches(PendingIntent other) => other.Intent.Component == Intent.Component && other.RequestCode == RequestCode && other.IsActivity == IsActivity;

        /// <summary>
        /// Delivers the intent: a broadcast reaches a new instance of its receiver on the main
        /// thread; an activity intent is started.
        /// </summary>
        public void Send()
        {
            if (IsActivity)
            {
                Application.Context.StartActivity(Intent);
                return;
            }
            var receiver = (Android.Content.BroadcastReceiver)Activator.CreateInstance(Intent.Component);
            Looper.MainLooper.Post(() => receiver.OnReceive(Application.Context, Intent));
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0
    }

    /// <summary>
    /// Sends each pending intent at its time, given in milliseconds since 1970.
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        private readonly List<(PendingIntent Intent, long Time, Timer Timer)> Alarms = new List<(PendingIntent, long, Timer)>();

        public IReadOnlyList<(PendingIntent Intent, long Time)> Scheduled
        {
            get { lock (Alarms) return Alarms.Select(a => (a.Intent, a.Time)).ToList(); }
        }

        /// <summary>
        /// Set, SetExact and SetAndAllowWhileIdle all fire at the exact time in this stub; on
        /// Android, Set has been inexact since API 19, and the system may defer it to batch alarms.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Schedule(triggerAtMillis, operation);

        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Schedule(triggerAtMillis, operation);

        public void SetAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Schedule(triggerAtMillis, operation);

        public void Cancel(PendingIntent operation)
        {
            lock (Alarms)
            {
                foreach (var alarm in Alarms.Where(a => a.Intent.Matches(operation)).ToList())
                {
                    alarm.Timer.Dispose();
                    Alarms.Remove(alarm);
                }
            }
        }

        private void Schedule(long triggerAtMillis, PendingIntent operation)
        {
            Cancel(operation);
            long due = Math.Max(0, triggerAtMillis - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            lock (Alarms)
            {
                var timer = new Timer(_ => Fire(operation), null, Timeout.Infinite, Timeout.Infinite);
                Alarms.Add((operation, triggerAtMillis, timer));
                timer.Change(due, Timeout.Infinite);
            }
        }

        private void Fire(PendingIntent operation)
        {
            lock (Alarms)
            {
                var alarm = Alarms.FirstOrDefault(a => a.Intent == operation);
                if (alarm.Intent == null)
                    return;
                alarm.Timer.Dispose();
                Alarms.Remove(alarm);
            }
            operation.Send();
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public PendingIntent ContentIntent { get; set; }
    }

    public enum NotificationImportance
    {
        Max = 5
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public string Description { get; set; }

        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
        }
    }

    /// <summary>
    /// Keeps the notifications shown, by id; Posted tells the phone's screen.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        public static event Action<int, Notification> Posted;

        public Dictionary<int, Notification> Shown { get; } = new Dictionary<int, Notification>();

        public void Notify(int id, Notification notification)
        {
            lock (Shown)
                Shown[id] = notification;
            Posted?.Invoke(id, notification);
        }

        /// <summary>
        /// This does nothing here, and NotificationChannel ignores its arguments; on Android 8 and
        /// later, a notification posted to a channel that was never created is not shown, while
        /// Notify here always keeps it.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }
}

namespace Android.Content
{
    using Android.App;
    using Android.OS;

    /// <summary>
    /// The app's context on the phone. The package comes from AndroidManifest.xml beside the app.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";

        private static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>
        {
            [AlarmService] = new AlarmManager(),
            [NotificationService] = new NotificationManager()
        };

        /// <summary>
        /// Every activity intent started, for the phone to show.
        /// </summary>
        public static event Action<Intent> ActivityStarted;

        public static XElement Manifest => XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public string PackageName => PackageManager.GetPackageInfo(null, 0).PackageName;

        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public Android.Content.PM.ApplicationInfo ApplicationInfo { get; } = new Android.Content.PM.ApplicationInfo();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public Java.Lang.Object GetSystemService(string name) => SystemServices.TryGetValue(name, out var service) ? service : null;

        public Java.IO.File GetExternalFilesDir(string type)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "external", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public void StartActivity(Intent intent) => ActivityStarted?.Invoke(intent);

        /// <summary>
        /// Creates the service the intent names and runs its OnStartCommand on the main thread.
        /// </summary>
        public ComponentName StartService(Intent intent)
        {
            // Each call makes a new service instance and passes start id 1; Android keeps one
            // running instance, calls OnStartCommand on it again with a rising start id, and
            // returns the service's full component name.
            var service = (Service)Activator.CreateInstance(intent.Component);
            Looper.MainLooper.Post(() => service.OnStartCommand(intent, 0, 1));
            return new ComponentName(PackageName);
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public string PackageName { get; }

        public ComponentName(string packageName)
        {
            PackageName = packageName;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        ClearTop = 67108864,
        NewTask = 268435456
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraStream = "android.intent.extra.STREAM";

        public Type Component { get; }
        public string Action { get; set; }
        public Bundle Extras { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context context, Type component)
        {
            Component = component;
        }

        /// <summary>
        /// The target and title are dropped here; Android's chooser intent carries the target as
        /// its EXTRA_INTENT extra and the title as EXTRA_TITLE.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER");

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        /// <summary>
        /// SetData leaves any type in place here, and SetType leaves the data; on Android each
        /// clears the other, so both must be set with SetDataAndType.
        /// </summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, Android.OS.IParcelable value) => Put(name, value);

        /// <summary>
        /// Any stored value goes through Convert.ToInt32 here, so a string extra "5" gives 5 and a
        /// non-numeric one throws FormatException; Android returns the default when the extra is
        /// not an int.
        /// </summary>
        public int GetIntExtra(string name, int defaultValue) => Extras != null && Extras.ContainsKey(name) ? Convert.ToInt32(Extras.Get(name)) : defaultValue;

        private Intent Put(string name, object value)
        {
            Extras ??= new Bundle();
            Extras.Put(name, value);
            return this;
        }

        public override string ToString() => $"{Action ?? Component?.Name} {Data}{(Extras == null ? "" : " " + Extras)}";
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ContentValues : Java.Lang.Object
    {
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void Put(string key, string value) => Values[key] = value;

        public void Put(string key, int value) => Values[key] = value;

        public void Put(string key, long value) => Values[key] = value;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        FullSensor = 10
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public int Uid => 10000;
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    /// <summary>
    /// Answers for the one package installed: the app of AndroidManifest.xml.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The package name is ignored, so every name gets this app's info; Android throws
        /// PackageManager.NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = Android.Content.Context.Manifest;
            return new PackageInfo
            {
                PackageName = (string)manifest.Attribute("package"),
                VersionName = (string)manifest.Attribute(android + "versionName")
            };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
    }
}

namespace Android.OS
{
    /// <summary>
    /// The main thread: one thread that runs posted work in order, with its own synchronization
    /// context so awaits on it come back to it. Work that throws is reported and the thread goes on.
    /// </summary>
    public class Looper : System.Threading.SynchronizationContext
    {
        public static Looper MainLooper { get; } = new Looper();

        /// <summary>
        /// Errors thrown by work on the main thread.
        /// </summary>
        public static event Action<Exception> UnhandledException;

        private readonly System.Collections.Concurrent.BlockingCollection<Action> Queue = new System.Collections.Concurrent.BlockingCollection<Action>();
        private readonly Thread Thread;

        private Looper()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == Thread;

        public void Post(Action action) => Queue.Add(action);

        /// <summary>
        /// Runs the action on the main thread and waits for it.
        /// </summary>
        public void Run(Action action)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override void Post(System.Threading.SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(System.Threading.SendOrPostCallback d, object state) => Run(() => d(state));

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Unlike this loop, Android ends the app's process when work on its main
                    // thread throws an exception that nothing catches.
                    if (UnhandledException != null)
                        UnhandledException(e);
                    else
                        Console.Error.WriteLine("[main thread] " + e);
                }
            }
        }
    }

    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => Values.ContainsKey(key);

        public object Get(string key) => Values.TryGetValue(key, out var value) ? value : null;

        internal void Put(string key, object value) => Values[key] = value;

        public void PutString(string key, string value) => Put(key, value);

        public void PutInt(string key, int value) => Put(key, value);

        public void PutLong(string key, long value) => Put(key, value);

        public void PutBoolean(string key, bool value) => Put(key, value);

        public void PutDouble(string key, double value) => Put(key, value);

        /// <summary>
        /// Any value is turned into text here, so an int put under the key comes back as "5";
        /// Android's GetString gives null for a value that is not a string.
        /// </summary>
        public string GetString(string key) => Get(key)?.ToString();

        public override string ToString() => "{" + string.Join(", ", Values.Select(v => v.Key + "=" + v.Value)) + "}";
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    /// <summary>
    /// The storage figures of the file system that holds a path.
    /// </summary>
    public class StatFs : Java.Lang.Object
    {
        private long Available;
        private long Total;

        public StatFs(string path)
        {
            Restat(path);
        }

        /// <summary>
        /// As on Android, the figures are a snapshot, taken here and again at each Restat.
        /// </summary>
        public void Restat(string path)
        {
            var drive = new DriveInfo(path);
            Available = drive.AvailableFreeSpace;
            Total = drive.TotalSize;
        }

        public long AvailableBytes => Available;

        public long TotalBytes => Total;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string Value;

        private Uri(string value)
        {
            Value = value;
        }

        public static Uri Parse(string value) => new Uri(value);

        /// <summary>
        /// The parts are joined as given; Android's FromParts encodes the scheme-specific part and
        /// the fragment, so reserved characters in them are escaped rather than read as separators.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));

        public string Path => new System.Uri(Value).AbsolutePath;

        public string LastPathSegment => Path.TrimEnd('/').Split('/').Last();

        public Builder BuildUpon() => new Builder(Value);

        public override string ToString() => Value;

        public class Builder
        {
            private string Value;

            internal Builder(string value)
            {
                Value = value;
            }

            public Builder AppendQueryParameter(string key, string value)
            {
                Value += (Value.Contains("?") ? "&" : "?") + System.Uri.EscapeDataString(key) + "=" + System.Uri.EscapeDataString(value ?? "");
                return this;
            }

            public Uri Build() => new Uri(Value);
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        int GetInt(int columnIndex);
    }
}

namespace Android.Provider
{
    using Android.Content;

    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
        public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The device's Android id is made once and kept in the phone's home folder.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                // The name is ignored, so every setting read here returns the Android id; Android
                // returns the named setting's value, or null for one that is not set.
                string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android_id");
                lock (typeof(Secure))
                {
                    if (!File.Exists(file))
                        File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                    return File.ReadAllText(file).Trim();
                }
            }
        }
    }

    public enum RemindersMethod
    {
        Alert = 1
    }

    public enum CalendarAccess
    {
        AccessOwner = 700
    }

    public static class CalendarContract
    {
        public const string Authority = "com.android.calendar";

        public static class Calendars
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://" + Authority + "/calendars");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string AccountType = "account_type";
                public const string AccountName = "account_name";
                public const string OwnerAccount = "ownerAccount";
                public const string CalendarDisplayName = "calendar_displayName";
                public const string CalendarColor = "calendar_color";
                public const string AllowedReminders = "allowedReminders";
                public const string CalendarAccessLevel = "calendar_access_level";
                public const string Visible = "visible";
            }
        }

        public static class Events
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://" + Authority + "/events");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string CalendarId = "calendar_id";
                public const string Title = "title";
                public const string Description = "description";
                public const string Dtstart = "dtstart";
                public const string Dtend = "dtend";
                public const string EventTimezone = "eventTimezone";
                public const string EventEndTimezone = "eventEndTimezone";
                public const string HasAlarm = "hasAlarm";
            }
        }

        public static class Reminders
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://" + Authority + "/reminders");

            public static class InterfaceConsts
            {
                public const string EventId = "event_id";
                public const string Minutes = "minutes";
                public const string Method = "method";
            }
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024,
        KeepScreenOn = 128
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
    }
}

namespace Android.Widget
{
    public class Toolbar : Java.Lang.Object
    {
    }
}

namespace Android.Webkit
{
    /// <summary>
    /// The web view's cookie jar: Set-Cookie header values kept per address.
    /// </summary>
    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        private readonly Dictionary<string, Dictionary<string, string>> Cookies = new Dictionary<string, Dictionary<string, string>>();

        public void SetCookie(string url, string value)
        {
            // Only the name=value pair is kept, so Domain, Path and Expires are dropped, and
            // cookies are keyed by the exact url string; Android applies a cookie to every address
            // that its domain and path cover.
            string pair = value.Split(';')[0];
            int equals = pair.IndexOf('=');
            string name = (equals < 0 ? pair : pair.Substring(0, equals)).Trim();
            lock (Cookies)
            {
                if (!Cookies.TryGetValue(url, out var forUrl))
                    Cookies[url] = forUrl = new Dictionary<string, string>();
                forUrl[name] = pair.Trim();
            }
        }

        /// <summary>
        /// "name=value; name2=value2", or null when there are none.
        /// </summary>
        public string GetCookie(string url)
        {
            lock (Cookies)
                return Cookies.TryGetValue(url, out var forUrl) && forUrl.Count > 0 ? string.Join("; ", forUrl.Values) : null;
        }
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Android.Content.Res.Resources resources, int id) => new Bitmap();
    }
}

namespace Android.Media
{
    public class AudioManager : Java.Lang.Object
    {
    }

    /// <summary>
    /// A player with no speaker: it keeps its state, and the position runs while it plays.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private readonly System.Diagnostics.Stopwatch Clock = new System.Diagnostics.Stopwatch();
        private int Offset;

        public string DataSource { get; private set; }
        public bool Looping { get; set; }
        public bool IsPlaying => Clock.IsRunning;
        /// <summary>
        /// This is always 0 here, and CurrentPosition keeps growing past the end even when Looping
        /// is set; Android gives the media's length in milliseconds.
        /// </summary>
        public int Duration => 0;
        public int CurrentPosition => Offset + (int)Clock.ElapsedMilliseconds;
        public float Volume { get; private set; } = 1;

        public void SetDataSource(string path) => DataSource = path;

        public void Prepare()
        {
        }

        public void Start() => Clock.Start();

        public void Pause() => Clock.Stop();

        public void SeekTo(int milliseconds)
        {
            Offset = milliseconds;
            if (IsPlaying)
                Clock.Restart();
            else
                Clock.Reset();
        }

        public void SetVolume(float left, float right) => Volume = left;

        public void Release() => Clock.Stop();
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
