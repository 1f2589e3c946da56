using System;

namespace GalreBex
{
    /// <summary>
    /// Bytes downloaded at the previous report and now.
    /// </summary>
    public class DownloadPercentageEventArgs : EventArgs
    {
        public long PreviousBites { get; }
        public long CurrentBites { get; }

        public DownloadPercentageEventArgs(long previousBites, long currentBites)
        {
            PreviousBites = previousBites;
            CurrentBites = currentBites;
        }
    }
}
