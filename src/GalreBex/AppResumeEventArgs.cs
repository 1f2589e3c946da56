using System;

namespace GalreBex
{
    /// <summary>
    /// Sent when the app resumes: Initializing on the first resume of a start, Suppressed while
    /// sleep and resume handling is suppressed.
    /// </summary>
    public class AppResumeEventArgs : EventArgs
    {
        public bool Initializing { get; }
        public bool Suppressed { get; }

        public AppResumeEventArgs(bool initializing, bool suppressed)
        {
            Initializing = initializing;
            Suppressed = suppressed;
        }
    }
}
