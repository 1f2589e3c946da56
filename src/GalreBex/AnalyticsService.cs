/*
 * Records analytics events for Firebase and for an in-house queue kept as XML in a file. Both
 * TrackEvent overloads lead into Track. Track drops categories that AllowTrack rejects, passes the
 * event to the Firebase engine when one is registered and enabled, and appends an in-house event
 * to the file queue. Queue loads, prunes and saves the file under QueueLock. Once the count
 * reaches the threshold, one caller posts the whole queue while the Dispatching flag holds off
 * other posts, and after a successful post the number of events it sent is cut from the front of
 * the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using OneSignalSDK.Xamarin.Core;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// Sends analytics events to the dispatchers that AppSettings and the user's tracking choice
    /// allow. In-house events are queued in a file and posted once the queue reaches the dispatch
    /// threshold; queued events older than the dispatch period are dropped.
    /// </summary>
    public static class AnalyticsService
    {
        /// <summary>
        /// Guards every load-change-save of the queue file and the Dispatching flag, so concurrent
        /// Queue calls do not overwrite each other's events.
        /// </summary>
        private static readonly object QueueLock = new object();
        /// <summary>
        /// Set while a post is in flight; other Queue calls then only append and save, so the same
        /// events are not posted by two calls at once.
        /// </summary>
        private static bool Dispatching;

        /// <summary>
        /// The in-house queue as stored and as posted.
        /// </summary>
        [XmlRoot("events")]
        public class EventQueue
        {
            [XmlElement("event")]
            public List<InHouseAnalyticsEvent> Events { get; set; } = new List<InHouseAnalyticsEvent>();
        }

        /// <summary>
        /// The data may be a Tile, a Page, a push notification or a search term.
        /// </summary>
        public static Task TrackEvent(EventCategory category, object data = null)
        {
            // Sends to both destinations, each only if AppSettings enables it.
            return Track(category, data, AppSettings.EnableInHouse, AppSettings.EnableFirebase);
        }

        public static Task TrackEvent(AnalyticsProvider provider, EventCategory category)
        {
            // Only the named provider is used, and only when it is also enabled; no data is
            // passed, so an in-house event carries the category alone.
            return Track(category, null,
                provider == AnalyticsProvider.Mimetra && AppSettings.EnableInHouse,
                provider == AnalyticsProvider.Firebase && AppSettings.EnableFirebase);
        }

        private static async Task Track(EventCategory category, object data, bool inHouse, bool firebase)
        {
            if (!category.AllowTrack())
                return;
            // One try covers both destinations, so a Firebase failure also skips the in-house
            // queue; every failure is logged and never reaches the caller.
            try
            {
                // DependencyService returns null when no platform implementation is registered,
                // and Firebase is then skipped.
                var engine = firebase ? DependencyService.Get<IFirebaseAnalyticsService>() : null;
                if (engine != null)
                    await engine.TrackEvent(category, data);
                if (inHouse)
                    await Queue(CreateEvent(category, data));
            }
            catch (Exception e)
            {
                Logger.Error(e, $"AnalyticsService.TrackEvent({category}): the event could not be tracked.");
            }
        }

        private static InHouseAnalyticsEvent CreateEvent(EventCategory category, object data)
        {
            // Any other data, including null, gives an event with just the category; a Page
            // contributes only its Title.
            switch (data)
            {
                case Tile tile:
                    return new InHouseAnalyticsEvent(category, tile);
                case Notification notification:
                    return new InHouseAnalyticsEvent(category, notification);
                case string searchTerm:
                    return new InHouseAnalyticsEvent(category, searchTerm);
                case Page page:
                    return new InHouseAnalyticsEvent(category, page.Title, null);
                default:
                    return new InHouseAnalyticsEvent(category);
            }
        }

        private static async Task Queue(InHouseAnalyticsEvent newEvent)
        {
            EventQueue queue;
            lock (QueueLock)
            {
                queue = Load();
                queue.Events.Add(newEvent);
                // Events stamped earlier than now minus the period are removed; with a period of
                // 7, anything older than 7 days goes, the new event included if its stamp is that
                // old.
                DateTime oldest = DateUtil.ServerTimeNow.AddDays(-AppSettings.AnalyticsDispatchPeriod);
                queue.Events.RemoveAll(e => DateUtil.ToDateTime(e.eventTimestamp) < oldest);
                Save(queue);
                // Below the threshold, or while another post runs, the event only stays on disk
                // for a later dispatch.
                if (Dispatching || queue.Events.Count < AppSettings.AnalyticsDispatchThreshold)
                    return;
                Dispatching = true;
            }

            try
            {
                // The post runs outside the lock and sends this caller's copy of the queue; if it
                // throws, the file is left as it was and Track logs the error.
                await new HttpRequest
                {
                    UriString = Path.Combine(AppSettings.ENTITLEMENT_BASE_URL, AppSettings.INHOUSE_ANALYTICS_ENDPOINT),
                    PostData = XMLUtil.SerializeObject(queue)
                }.SendAsync();
                lock (QueueLock)
                {
                    // Events queued while posting came after the ones sent, so those stay.
                    var remaining = Load();
                    // Example: 10 events posted and the file now holds 12, so the first 10 go and
                    // 2 remain; Math.Min keeps RemoveRange inside the list if the file now holds
                    // fewer.
                    remaining.Events.RemoveRange(0, Math.Min(queue.Events.Count, remaining.Events.Count));
                    Save(remaining);
                }
            }
            finally
            {
                // Cleared after success and failure alike, so after a failed post the next Queue
                // call that finds the threshold met posts again.
                Dispatching = false;
            }
        }

        private static EventQueue Load()
        {
            // A missing file, like a null result from deserializing it, gives an empty queue.
            if (!File.Exists(AppSettings.analyticsQueueFilePath))
                return new EventQueue();
            return XMLUtil.DeserializeObject<EventQueue>(File.ReadAllText(AppSettings.analyticsQueueFilePath)) ?? new EventQueue();
        }

        private static void Save(EventQueue queue)
        {
            // Creates the parent folder when needed; each save rewrites the whole file.
            Directory.CreateDirectory(Path.GetDirectoryName(AppSettings.analyticsQueueFilePath));
            File.WriteAllText(AppSettings.analyticsQueueFilePath, XMLUtil.SerializeObject(queue));
        }
    }
}
