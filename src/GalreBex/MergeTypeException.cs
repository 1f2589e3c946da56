using System;

namespace GalreBex
{
    /// <summary>
    /// Exception for merging objects with conflicting types 
    /// </summary>
    class MergeTypeException : Exception
    {
        /// <summary>
        /// Standard constructors, so it can be thrown with or without a message and an inner
        /// exception.
        /// </summary>
        public MergeTypeException() { }
        public MergeTypeException(String message) : base(message) { }
        public MergeTypeException(String message, Exception inner) : base(message, inner) { }
    }
}
