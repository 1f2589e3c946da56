/*
 * Event data naming the URI of a page that finished loading.
 */
using System;

namespace GalreBex
{
    public class PageLoadedEventArgs : EventArgs
    {
        public string UriLoaded { get; set; }

        public PageLoadedEventArgs(string uriLoaded)
        {
            UriLoaded = uriLoaded;
        }
    }
}
