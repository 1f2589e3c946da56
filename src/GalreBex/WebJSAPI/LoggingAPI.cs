/*
 * Writes a page's message to the app log at the level named by the next queue entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// Lets pages write to the app's log.
    /// </summary>
    public class LoggingAPI : IJSInvokeable
    {
        public Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            invocationList.TryDequeue(out var invoked);
            // The prefix marks page messages, so "x" is logged as "Page: x". A missing message
            // logs just "Page: ", because concatenating null adds nothing.
            string message = "Page: " + args["message"];
            switch (invoked)
            {
                case "error":
                    Logger.Error(message);
                    break;
                case "debug":
                    Logger.Debug(message);
                    break;
                case "information":
                    Logger.Information(message);
                    break;
                default:
                    throw new MissingMemberException("LoggingAPI does not contain member: " + invoked);
            }
            // The logging is synchronous, so a completed task with no result is returned.
            return Task.FromResult<JSResult>(null);
        }
    }
}
