/*
 * Sends the application's log calls to Serilog's static global logger, which the constructor sets
 * up to email events at Error level and above. Each Error, Fatal, Warning, Debug and Information
 * overload passes its message to the matching static Log method, with the exception first when one
 * is given. The logger is global, so constructing this class replaces any logger set up earlier.
 */
using System;
using System.Net;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.Email;
using GalreBex;

namespace PriviNix
{

    class LoggingServiceImplementation : ILoggingService
    {
        public LoggingServiceImplementation()
        {
            var emailSettings = new EmailConnectionInfo
            {
                EmailSubject = "Mimetra App Error",
                FromEmail = "noreply@mailer.example",
                MailServer = "email-smtp.us-west-2.amazonaws.com",
                NetworkCredentials = new NetworkCredential("YOUR_SMTP_USERNAME", "YOUR_SMTP_PASSWORD"),
                Port = 587,
                ToEmail = "alerts@devteam.example",
                EnableSsl = false
            };
            // If configuration throws, the assignment never happens and Log.Logger keeps its
            // previous value, so the methods below still write there.
            try
            {
                // Debug, Information and Warning events are filtered out by this sink. Up to 5
                // events are batched per email, using Logger.Period as the batching period.
                Log.Logger = new LoggerConfiguration()
                .WriteTo.Email(emailSettings," <-------------------- {Level} - {Timestamp:yyyy-MM-dd HH:mm:ss} -------------------->\n\n{Message}\n{Exception}\n\n<-------------------- End Error Report -------------------->\n\n\n",
               LogEventLevel.Error, 5, Logger.Period, null, "Log Email")
                .CreateLogger();
            }
            catch (Exception)
            {
                //We must stop here as there is not way to log this. 
            }


        }
        public void Error(string msg, Exception ex)
        {
            Log.Error(ex, msg);
        }

        public void Error(string msg)
        {
            Log.Error(msg);
        }

        public void Fatal(string msg, Exception ex)
        {
            Log.Fatal(ex, msg);
        }

        public void Fatal(string msg)
        {
            Log.Fatal(msg);
        }

        public void Warning(string msg, Exception ex)
        {
            Log.Warning(ex, msg);
        }

        public void Warning(string msg)
        {
            Log.Warning(msg);
        }

        public void Debug(string msg, Exception ex)
        {
            Log.Debug(ex, msg);
        }

        public void Debug(string msg)
        {
            Log.Debug(msg);
        }

        public void Information(string msg, Exception ex)
        {
            Log.Information(ex, msg);
        }

        public void Information(string msg)
        {
            Log.Information(msg);
        }

        public void Dispose()
        {
            // Sends any batched emails and resets the static logger, so later calls write nothing
            // unless a logger is configured again.
            Log.CloseAndFlush();
        }
    }
}
