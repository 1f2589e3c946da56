/*
 * Defines an exception for invalid event parameters; its three constructors pass the optional
 * message and inner exception on to Exception.
 */
using System;

namespace GalreBex
{
    public class InvalidEventParametersException : Exception
    {
        public InvalidEventParametersException() { }

        public InvalidEventParametersException(string message) : base(message) { }

        public InvalidEventParametersException(string message, Exception inner) : base(message, inner) { }
    }
}
