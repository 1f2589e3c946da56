/*
 * Exception type for a download failure, carrying only a message.
 */
using System;

namespace GalreBex
{
    public class DownloadException : Exception
    {
        public DownloadException(string message) : base(message)
        {
        }
    }
}
