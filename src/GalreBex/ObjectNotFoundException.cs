/*
 * An exception that carries only a message and an optional inner exception, and adds no members of
 * its own.
 */
using System;

namespace GalreBex
{
    public class ObjectNotFoundException : Exception
    {
        public ObjectNotFoundException()
        {
        }

        public ObjectNotFoundException(string message) 
            : base(message)
        {
        }

        public ObjectNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
