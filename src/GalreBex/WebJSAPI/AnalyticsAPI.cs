/*
 * Passes a page's trackEvent call to AnalyticsService, together with the tile shown in the calling
 * web view.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// Lets pages track an analytics event for the tile they show.
    /// </summary>
    public class AnalyticsAPI : IJSInvokeable
    {
        public async Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            invocationList.TryDequeue(out var invoked);
            switch (invoked)
            {
                case "trackEvent":
                    // The category name is matched ignoring case; a missing name or an unknown one
                    // makes Enum.Parse throw.
                    var category = (EventCategory)Enum.Parse(typeof(EventCategory), args["category"], true);
                    // With no caller or no bound web view, the event is tracked with a null tile.
                    await AnalyticsService.TrackEvent(category, caller?.BoundWebView?.DisplayedTile);
                    return null;
                default:
                    throw new MissingMemberException("AnalyticsAPI does not contain member: " + invoked);
            }
        }
    }
}
