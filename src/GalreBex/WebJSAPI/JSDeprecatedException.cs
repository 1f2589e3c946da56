/*
 * An exception that marks a call as deprecated and carries an optional JSResult and an optional
 * suggested replacement function name.
 */
using System;

namespace GalreBex.WebJSAPI
{
    public class JSDeprecatedException : Exception
    {
        public readonly JSResult Result;
        public readonly string Suggestion;

        public JSDeprecatedException() : base()
        {
            Result = null;
            Suggestion = null;
        }

        public JSDeprecatedException(string newFunction) : base()
        {
            Result = null;
            Suggestion = newFunction;
        }

        public JSDeprecatedException(JSResult result) : base()
        {
            Result = result;
            Suggestion = null;
        }

        /// <summary>
        /// A call with only a result binds to the one-argument constructor, so Suggestion stays
        /// null there.
        /// </summary>
        public JSDeprecatedException(JSResult result, string newFunction = "") : base()
        {
            Result = result;
            Suggestion = newFunction;
        }
    }
}
