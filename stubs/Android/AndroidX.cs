// Stand-in for the AndroidX support libraries: the notification builder and compat manager, and the
// file provider, with the members the app calls.
using System;
using System.IO;

namespace AndroidX.Core.App
{
    using Android.App;
    using Android.Content;

    public class NotificationCompat
    {
        public class Builder
        {
            private readonly Notification Notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                Notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                Notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                Notification.Text = text;
                return this;
            }

            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;

            /// <summary>
            /// The icon is dropped here; on Android, a notification built without a small icon is
            /// rejected when it is posted.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetDefaults(int defaults) => this;

            public Notification Build() => Notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        /// <summary>
        /// Whether the user allows the app's notifications in the system settings.
        /// </summary>
        public static bool Enabled { get; set; } = true;

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public bool AreNotificationsEnabled() => Enabled;
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
            => Android.Net.Uri.Parse("content://" + authority + "/" + Uri.EscapeDataString(Path.GetFileName(file.Path)));
    }
}
