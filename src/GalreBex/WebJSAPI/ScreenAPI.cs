/*
 * Switches full screen and sleep through ScreenService. The four commands reply null and the two
 * queries reply with the current flag. All the work is synchronous, so the result is wrapped in a
 * completed task.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// Lets pages and the app switch full screen and keep the screen awake.
    /// </summary>
    public class ScreenAPI : IJSInvokeable
    {
        /// <summary>
        /// These public methods let app code do the same as pages without building a queue.
        /// </summary>
        public void EnterFullScreen()
        {
            ScreenService.EnterFullScreen();
        }

        public void ExitFullScreen()
        {
            ScreenService.ExitFullScreen();
        }

        public Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            invocationList.TryDequeue(out var invoked);
            // Stays null for the commands; only isFullScreen and isSleepAllowed set it.
            JSResult result = null;
            switch (invoked)
            {
                case "enterFullScreen":
                    EnterFullScreen();
                    break;
                case "exitFullScreen":
                    ExitFullScreen();
                    break;
                case "preventSleep":
                    ScreenService.PreventSleep();
                    break;
                case "allowSleep":
                    ScreenService.AllowSleep();
                    break;
                case "isFullScreen":
                    result = ScreenService.IsFullScreen.ToJSResult();
                    break;
                case "isSleepAllowed":
                    result = ScreenService.IsSleepAllowed.ToJSResult();
                    break;
                default:
                    // An empty queue leaves invoked null and also lands here.
                    throw new MissingMemberException("ScreenAPI does not contain member: " + invoked);
            }
            return Task.FromResult(result);
        }
    }
}
