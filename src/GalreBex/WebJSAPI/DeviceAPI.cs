/*
 * Routes page calls one level further. Screen, camera and location go to their own API objects,
 * which take the next name from the same queue. Calendar, alarms and audio are handled by private
 * methods here. Each level removes one name, so a call to calendar.addEvent arrives here as the
 * queue "calendar", "addEvent". Loaded audio files are kept in a dictionary on this instance, so
 * an id returned by load only resolves on the same DeviceAPI.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GalreBex.Utilities.AudioService;
using GalreBex.Utilities.Calendar;
using Newtonsoft.Json.Linq;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// Lets pages use the device: the screen, camera, location, calendar, alarms, audio, and the
    /// page's metadata.
    /// </summary>
    public class DeviceAPI : IJSInvokeable
    {
        /// <summary>
        /// These objects are kept for the life of the instance; HandleRequest passes them the rest
        /// of the queue along with the arguments and the caller.
        /// </summary>
        public readonly ScreenAPI Screen = new ScreenAPI();
        public readonly CameraAPI Camera = new CameraAPI();
        public readonly LocationAPI Location = new LocationAPI();

        /// <summary>
        /// Audio files loaded by pages, by the id handed back to them.
        /// </summary>
        private readonly Dictionary<string, IAudioFile> AudioFiles = new Dictionary<string, IAudioFile>();

        public async Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            // An empty queue leaves invoked null and ends in the default branch's
            // MissingMemberException.
            invocationList.TryDequeue(out var invoked);
            switch (invoked)
            {
                case "screen":
                    return await Screen.HandleRequest(invocationList, args, caller);
                case "camera":
                    return await Camera.HandleRequest(invocationList, args, caller);
                case "location":
                    return await Location.HandleRequest(invocationList, args, caller);
                case "calendar":
                    return await Calendar(invocationList, args);
                case "alarms":
                    return Alarms(invocationList, args);
                case "audio":
                    return Audio(invocationList, args);
                case "metadata":
                    // The JSON text from MimetraMetadata is parsed back into a JToken before being
                    // wrapped as the result.
                    return JToken.Parse(MimetraMetadata.ToJson(caller?.BoundWebView?.DisplayedTile)).ToJSResult();
                default:
                    throw new MissingMemberException("DeviceAPI does not contain member: " + invoked);
            }
        }

        /// <summary>
        /// The caller is not passed in here, so calendar calls do not depend on the calling page.
        /// </summary>
        private static async Task<JSResult> Calendar(Queue<string> invocationList, NameValueCollection args)
        {
            invocationList.TryDequeue(out var invoked);
            switch (invoked)
            {
                case "addEvent":
                    // Start and end use the invariant culture. alarmMinutes is a comma list:
                    // "10,60" gives alarms 10 and 60 minutes before the event, a missing value
                    // gives no alarms, empty entries as in "10,,60" are skipped, and a non-number
                    // throws FormatException.
                    var calendarEvent = new CalendarEvent
                    {
                        Subject = args["subject"],
                        Note = args["note"],
                        Start = DateTimeOffset.Parse(args["start"], CultureInfo.InvariantCulture),
                        End = DateTimeOffset.Parse(args["end"], CultureInfo.InvariantCulture),
                        Alarms = (args["alarmMinutes"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                            .Select(m => TimeSpan.FromMinutes(double.Parse(m, CultureInfo.InvariantCulture))).ToList()
                    };
                    return (await CalendarService.AddEvent(calendarEvent)).ToJSResult();
                case "getEvent":
                    return (await CalendarService.GetEvent(args["id"])).ToJSResult();
                case "getCalendar":
                    return (await CalendarService.GetCalendar()).ToJSResult();
                case "deleteEvent":
                    await CalendarService.DeleteEvent(args["id"]);
                    return null;
                default:
                    throw new MissingMemberException("DeviceAPI.calendar does not contain member: " + invoked);
            }
        }

        /// <summary>
        /// Times must carry their zone, such as "2030-01-01T09:00:00Z".
        /// </summary>
        private static JSResult Alarms(Queue<string> invocationList, NameValueCollection args)
        {
            invocationList.TryDequeue(out var invoked);
            // The alarm store is fetched from the current account before dispatch, so even an
            // unknown member reads CurrentAccount first.
            var alarms = Authentication.CurrentAccount.Alarms;
            switch (invoked)
            {
                case "scheduleOneTimeAlarm":
                    // Replies with the Id of the alarm just scheduled, which cancelAlarm later
                    // takes back.
                    return alarms.ScheduleOneTimeAlarm(args["title"], args["body"], ToTime(args["time"])).Id.ToJSResult();
                case "scheduleRecurringAlarm":
                    var interval = (AlarmInterval)Enum.Parse(typeof(AlarmInterval), args["interval"], true);
                    // A missing endTime is passed on as null; any given value goes through the
                    // same parsing as time.
                    DateTime? endTime = args["endTime"] == null ? (DateTime?)null : ToTime(args["endTime"]);
                    return alarms.ScheduleRecurringAlarm(args["title"], args["body"], ToTime(args["time"]), interval, endTime).Id.ToJSResult();
                case "cancelAlarm":
                    // The id must be an integer string; "abc" throws FormatException.
                    alarms.CancelAlarm(int.Parse(args["id"]));
                    return null;
                case "cancelAll":
                    alarms.CancelAll();
                    return null;
                default:
                    throw new MissingMemberException("DeviceAPI.alarms does not contain member: " + invoked);
            }
        }

        /// <summary>
        /// RoundtripKind keeps the zone's meaning: "2030-01-01T09:00:00Z" parses with Kind Utc, an
        /// offset such as "+02:00" is converted to local time, and a time with no zone comes back
        /// Unspecified.
        /// </summary>
        private static DateTime ToTime(string time)
        {
            return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// "load" is the only member that needs no id; every other member looks up a file that load
        /// created earlier.
        /// </summary>
        private JSResult Audio(Queue<string> invocationList, NameValueCollection args)
        {
            invocationList.TryDequeue(out var invoked);
            if (invoked == "load")
            {
                // Each load gets a fresh GUID, so loading the same url twice gives two independent
                // files.
                string id = Guid.NewGuid().ToString();
                AudioFiles[id] = AudioService.LoadAudioFile(args["url"]);
                return id.ToJSResult();
            }

            // The lookup runs before the switch, so an unknown id throws KeyNotFoundException, and
            // a missing id throws ArgumentNullException, even when the member name is also
            // unknown.
            var file = AudioFiles[args["id"]];
            switch (invoked)
            {
                case "play":
                    file.Play();
                    break;
                case "pause":
                    file.Pause();
                    break;
                case "stop":
                    file.Stop();
                    break;
                case "dispose":
                    file.Dispose();
                    // After removal the id no longer resolves, and later calls with it fail at the
                    // lookup above.
                    AudioFiles.Remove(args["id"]);
                    break;
                default:
                    throw new MissingMemberException("DeviceAPI.audio does not contain member: " + invoked);
            }
            // Every member except load replies with the file's playing flag, position and duration
            // as they are after the action.
            return new { file.IsPlaying, file.Position, file.Duration }.ToJSResult();
        }
    }
}
