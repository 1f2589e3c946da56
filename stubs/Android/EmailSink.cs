// Stand-in for Serilog.Sinks.Email: instead of sending mail, each batch of events is written as one
// mail file into the "outbox" folder of the phone's home folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace Serilog.Sinks.Email
{
    public class EmailConnectionInfo
    {
        public string EmailSubject { get; set; }
        public string FromEmail { get; set; }
        public string ToEmail { get; set; }
        /// <summary>
        /// MailServer, NetworkCredentials, Port and EnableSsl are never read in this stub. The real
        /// sink uses them to reach the SMTP server, while this one only writes files.
        /// </summary>
        public string MailServer { get; set; }
        public ICredentialsByHost NetworkCredentials { get; set; }
        public int Port { get; set; }
        public bool EnableSsl { get; set; }
    }

    /// <summary>
    /// Collects events and writes them, at most batchPostingLimit per mail, once every period.
    /// </summary>
    public class OutboxSink : ILogEventSink, IDisposable
    {
        public static string OutboxPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "outbox");

        private readonly EmailConnectionInfo Connection;
        private readonly MessageTemplateTextFormatter Formatter;
        private readonly int BatchPostingLimit;
        private readonly string Subject;
        private readonly Queue<LogEvent> Events = new Queue<LogEvent>();
        private readonly Timer Timer;

        public OutboxSink(EmailConnectionInfo connection, string outputTemplate, int batchPostingLimit, TimeSpan period, IFormatProvider formatProvider, string subject)
        {
            Connection = connection;
            Formatter = new MessageTemplateTextFormatter(outputTemplate, formatProvider);
            BatchPostingLimit = batchPostingLimit;
            Subject = connection.EmailSubject ?? subject;
            Timer = new Timer(_ => Flush(), null, period, period);
        }

        public void Emit(LogEvent logEvent)
        {
            lock (Events)
                Events.Enqueue(logEvent);
        }

        public void Flush()
        {
            while (true)
            {
                List<LogEvent> batch;
                lock (Events)
                {
                    batch = Enumerable.Range(0, Math.Min(BatchPostingLimit, Events.Count)).Select(_ => Events.Dequeue()).ToList();
                }
                if (batch.Count == 0)
                    return;

                var body = new StringWriter();
                foreach (var logEvent in batch)
                    Formatter.Format(logEvent, body);
                Directory.CreateDirectory(OutboxPath);
                string file = Path.Combine(OutboxPath, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml");
                File.WriteAllText(file, $"From: {Connection.FromEmail}\nTo: {Connection.ToEmail}\nSubject: {Subject}\n\n{body}");
            }
        }

        public void Dispose()
        {
            Timer.Dispose();
            Flush();
        }
    }
}

namespace Serilog
{
    using Serilog.Sinks.Email;

    public static class LoggerConfigurationEmailExtensions
    {
        public static LoggerConfiguration Email(this LoggerSinkConfiguration loggerConfiguration, EmailConnectionInfo connectionInfo,
            string outputTemplate, LogEventLevel restrictedToMinimumLevel, int batchPostingLimit, TimeSpan? period,
            IFormatProvider formatProvider, string mailSubject)
        {
            var sink = new OutboxSink(connectionInfo, outputTemplate, batchPostingLimit, period ?? TimeSpan.FromSeconds(30), formatProvider, mailSubject);
            return loggerConfiguration.Sink(sink, restrictedToMinimumLevel);
        }
    }
}
