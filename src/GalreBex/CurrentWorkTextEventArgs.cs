/*
 * Event data carrying the new text for the current work.
 */
using System;

namespace GalreBex
{
    public class CurrentWorkTextEventArgs : EventArgs
    {
        public string NewWorkText { get; }

        public CurrentWorkTextEventArgs(string newWorkText)
        {
            NewWorkText = newWorkText;
        }
    }
}
