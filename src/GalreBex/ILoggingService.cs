using System;

namespace GalreBex
{
    /// <summary>
    /// The platform's error reporting, which Logger hands its messages to.
    /// </summary>
    public interface ILoggingService : IDisposable
    {
        void Error(string msg, Exception ex);
        void Error(string msg);
        void Fatal(string msg, Exception ex);
        void Fatal(string msg);
        void Warning(string msg, Exception ex);
        void Warning(string msg);
        void Debug(string msg, Exception ex);
        void Debug(string msg);
        void Information(string msg, Exception ex);
        void Information(string msg);
    }
}
