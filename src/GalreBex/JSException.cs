using System;

namespace GalreBex
{
    /// <summary>
    /// An error with a code that pages understand; the message is the code and its description.
    /// </summary>
    public class JSException : Exception
    {
        public ErrorType Error { get; }

        public string Code => Error.GetErrorCode();

        public JSException(ErrorType error) : base(error.GetErrorCode() + ": " + error.GetDescription())
        {
            Error = error;
        }
    }
}
