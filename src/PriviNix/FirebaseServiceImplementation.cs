/*
 * Sends app analytics events to Firebase Analytics on Android. TrackEvent maps each EventCategory
 * to an event name and a Bundle of parameters through private helpers, which check their input and
 * then call LogEvent. TrackCustomEvent instead copies a caller's dictionary into a Bundle,
 * choosing the Bundle setter by each value's runtime type. All logging goes through the one
 * FirebaseAnalytics instance made in the constructor, and both public methods finish their work
 * before returning an already completed task.
 */
using Android.OS;
using Firebase.Analytics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalreBex;
using Application = Android.App.Application;

namespace PriviNix
{
    public class FirebaseServiceImplementation : IFirebaseAnalyticsService, IAnalyticsEngine
    {
        /// <summary>
        /// Set once in the constructor and used by every logging path, so each call logs through
        /// the same FirebaseAnalytics instance.
        /// </summary>
        private FirebaseAnalytics firebaseAnalytics;

        public FirebaseServiceImplementation()
        {
            firebaseAnalytics = FirebaseAnalytics.GetInstance(Application.Context);
        }

        public Task TrackCustomEvent(string eventName, Dictionary<string, object> parameters)
        {
            // A Dictionary enumerates Keys and Values in the same order, so index i in both arrays
            // refers to the same entry.
            object[] paramValues = parameters.Values.ToArray();
            string[] paramKeys = parameters.Keys.ToArray();
            Bundle paramBundle = new Bundle();
            for (var i = 0; i < paramKeys.Length; i++)
            {
                // Types are matched exactly, so a float or short value falls through to the last
                // branch and is stored as its ToString text.
                if (paramValues[i].GetType() == typeof(string))
                {
                    paramBundle.PutString(paramKeys[i], paramValues[i].ToString());
                }
                else if (paramValues[i].GetType() == typeof(int))
                {
                    paramBundle.PutInt(paramKeys[i], (int)paramValues[i]);
                }
                else if (paramValues[i].GetType() == typeof(long))
                {
                    paramBundle.PutLong(paramKeys[i], (long)paramValues[i]);
                }
                else if (paramValues[i].GetType() == typeof(bool))
                {
                    paramBundle.PutBoolean(paramKeys[i], (bool)paramValues[i]);
                }
                else if (paramValues[i].GetType() == typeof(double))
                {
                    paramBundle.PutDouble(paramKeys[i], (double)paramValues[i]);
                }
                else
                {
                    paramBundle.PutString(paramKeys[i], paramValues[i].ToString());
                }
            }

            firebaseAnalytics.LogEvent(eventName, paramBundle);
            // LogEvent has already been called by now, so the returned task is complete.
            return Task.CompletedTask;
        }

        public Task TrackEvent(EventCategory type, object obj)
        {
            // Categories with no case here log nothing, and the method still returns a completed
            // task.
            switch (type)
            {
                case EventCategory.TileNavigation:
                    // The as cast gives null when obj is not a Tile, and TrackNavTo then throws
                    // InvalidEventParametersException.
                    TrackNavTo(obj as Tile);
                    break;
                case EventCategory.NewestNavigation:
                case EventCategory.FavouritesNavigation:
                case EventCategory.RecentNavigation:
                case EventCategory.SearchNavigation:
                case EventCategory.LoginNavigation:
                    TrackNavTo(obj as Xamarin.Forms.Page);
                    break;
                case EventCategory.Logout:
                case EventCategory.Refresh:
                case EventCategory.Closed:
                    TrackEvent(GetEventName(type));
                    break;
                case EventCategory.Favourited:
                case EventCategory.Unfavourited:
                    // Favourited and Unfavourited are logged under the name each computes.
                    TrackEvent(GetEventName(type), obj as Tile);
                    break;
                case EventCategory.Opened:
                    TrackEvent("app_open");
                    break;
                case EventCategory.Login:
                    TrackEvent("login");
                    break;
                case EventCategory.Searched:
                    TrackSearchTerm(obj as string);
                    break;
            }

            return Task.CompletedTask;
        }

        private void TrackEvent(string eventType, Bundle parameters)
        {
            firebaseAnalytics.LogEvent(eventType, parameters);
        }

        private void TrackEvent(string eventType)
        {
            if (eventType == null)
                throw new InvalidEventParametersException();

            // Logs the event under the given name with no parameters.
            firebaseAnalytics.LogEvent(eventType, null);
        }

        private void TrackEvent(string eventType, Tile tile)
        {
            if (eventType == null || tile == null)
                throw new InvalidEventParametersException();

            Bundle parameters = new Bundle();
            // Only the tile's title is sent, under the key "content".
            parameters.PutString("content", tile.title);

            TrackEvent(eventType, parameters);
        }

        private void TrackSearchTerm(string term)
        {
            if (term == null)
                throw new InvalidEventParametersException();

            Bundle parameters = new Bundle();
            parameters.PutString("search_term", term);

            TrackEvent("search", parameters);
        }

        private void TrackNavTo(Xamarin.Forms.Page page)
        {
            if (page == null)
                throw new InvalidEventParametersException();

            Bundle parameters = new Bundle();

            parameters.PutString("content", page.Title);
            parameters.PutString("content_type", "Built In App Page");

            TrackEvent("select_content", parameters);
        }

        private void TrackNavTo(Tile tile)
        {
            if (tile == null)
                throw new InvalidEventParametersException();
            // Tiles whose action is APPINSTRUCTION are not logged at all.
            if (tile.tileAction == "APPINSTRUCTION")
                return;

            string content = tile.title;
            // Any tileAction not matched below keeps this empty content_type, while content stays
            // the bare title.
            string contentType = "";
            switch (tile.tileAction)
            {
                case "APPBROWSER":
                case "SYSTEMBROWSERLINK":
                    // For example, title "Help" with linkedUrl "u" gives the content "Help (URL -
                    // u)".
                    content += " (URL - " + tile.linkedUrl + ")";
                    contentType = tile.tileAction == "APPBROWSER" ? "In app browser page" : "System browser link";
                    break;
                case "LINKTOCONTENT":
                    // GetExtension keeps the leading dot, so a file path ending in "guide.pdf"
                    // gives the content type ".pdf".
                    contentType = System.IO.Path.GetExtension(tile.LinkedContent.FilePath);
                    break;
                case "LINKTOSTAGE":
                    contentType = "Stage";
                    break;
            }

            Bundle parameters = new Bundle();

            parameters.PutString("content", content);
            parameters.PutString("content_type", contentType);

            TrackEvent("select_content", parameters);
        }

        private string GetEventName(EventCategory type)
        {
            // Puts an underscore before every capital letter after the first and keeps the
            // original case, so TileNavigation becomes "Tile_Navigation" and Favourited stays
            // "Favourited".
            return string.Concat(type.ToString().Select((x, i) => i > 0 && char.IsUpper(x) ? "_" + x.ToString() : x.ToString()));
        }
    }
}
