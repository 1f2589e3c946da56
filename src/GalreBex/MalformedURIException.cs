/*
 * Exception type that carries only a message and no other data.
 */
using System;

namespace GalreBex
{
    public class MalformedURIException : Exception
    {
        public MalformedURIException(string message) : base(message)
        {
        }
    }
}
