/*
 * Declares a plain exception type whose constructors pass the message and inner exception straight
 * to Exception.
 */
using System;

namespace GalreBex
{
    public class NoDefaultsException : Exception
    {
        public NoDefaultsException()
        {
        }

        public NoDefaultsException(string message)
            : base(message)
        {
        }

        public NoDefaultsException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
