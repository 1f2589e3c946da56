using System;
using Serilog;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// The app's log. Messages go to the platform's ILoggingService when one is registered, and to
    /// Serilog's static logger otherwise.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// How often the platform logger sends its batched error reports.
        /// </summary>
        public static TimeSpan Period { get; set; } = TimeSpan.FromSeconds(10);

        private static ILoggingService Service => DependencyService.Get<ILoggingService>();

        public static void Error(Exception ex, string message)
        {
            if (Service != null)
                Service.Error(message ?? ex?.Message, ex);
            else
                Log.Error(ex, message ?? ex?.Message);
        }

        public static void Error(string message) => Error(null, message);

        public static void Error(Exception ex) => Error(ex, null);

        public static void Debug(Exception ex, string message)
        {
            if (Service != null)
                Service.Debug(message ?? ex?.Message, ex);
            else
                Log.Debug(ex, message ?? ex?.Message);
        }

        public static void Debug(string message) => Debug(null, message);

        public static void Debug(Exception ex) => Debug(ex, null);

        public static void Information(Exception ex, string message)
        {
            if (Service != null)
                Service.Information(message ?? ex?.Message, ex);
            else
                Log.Information(ex, message ?? ex?.Message);
        }

        public static void Information(string message) => Information(null, message);

        public static void Information(Exception ex) => Information(ex, null);
    }
}
