using System;
using System.Net;

namespace GalreBex
{
    /// <summary>
    /// A server answered with a status that is not a success.
    /// </summary>
    public class CommunicationErrorException : Exception
    {
        public HttpStatusCode ErrorCode { get; set; }

        public CommunicationErrorException(HttpStatusCode errorCode) : base($"The server answered {(int)errorCode} ({errorCode}).")
        {
            ErrorCode = errorCode;
        }
    }
}
