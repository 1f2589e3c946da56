/*
 * Event data carrying a local notification's title and message text.
 */
using System;

namespace GalreBex.Utilities.Notifications.Local
{
    public class LocalNotificationEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
