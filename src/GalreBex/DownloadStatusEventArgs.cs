/*
 * Event data carrying the download status before and after a change, so handlers can react to
 * specific transitions.
 */
using System;

namespace GalreBex
{
    public class DownloadStatusEventArgs : EventArgs
    {
        public FileDownloadStatus Previous { get; set; }
        public FileDownloadStatus Current { get; set; }

        public DownloadStatusEventArgs(FileDownloadStatus was, FileDownloadStatus now)
        {
            Previous = was;
            Current = now;
        }
    }
}
