/*
 * Event data handing over the ProgressNotifier that a download bar should follow.
 */
using System;

namespace GalreBex
{
    public class DownloadBarEventArgs : EventArgs
    {
        public ProgressNotifier Notifier { get; }

        public DownloadBarEventArgs(ProgressNotifier notifier)
        {
            Notifier = notifier;
        }
    }
}
