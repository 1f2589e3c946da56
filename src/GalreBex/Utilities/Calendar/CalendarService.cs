/*
 * Wraps the platform calendar service resolved from DependencyService, requiring calendar
 * permissions before each call: read for lookups, write then read for adding and deleting.
 * CalendarEvent carries one event's times, text and alarm offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;
namespace GalreBex.Utilities.Calendar
{
    public static class CalendarService
    {
        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        private static ICalendarService Service = DependencyService.Get<ICalendarService>();

        public static async Task<string> AddEvent(CalendarEvent calEvent)
        {
            // If either Require throws, the event is not added.
            await PermissionService.Require<CalendarWrite>();
            await PermissionService.Require<CalendarRead>();
            return await Service.AddEvent(calEvent);
        }

        public static async Task<CalendarEvent> GetEvent(string id)
        {
            await PermissionService.Require<CalendarRead>();
            return await Service.GetEvent(id);
        }

        public static async Task<IEnumerable<CalendarEvent>> GetCalendar()
        {
            await PermissionService.Require<CalendarRead>();
            return await Service.GetCalendar();
        }

        public static async Task DeleteEvent(string id)
        {
            await PermissionService.Require<CalendarWrite>();
            await PermissionService.Require<CalendarRead>();
            await Service.DeleteEvent(id);
        }
    }

    public class CalendarEvent
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public string Note { get; set; }
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset End { get; set; }
        /// <summary>
        /// True when at least one alarm offset is listed; Alarms starts as an empty list, so a new
        /// event has none.
        /// </summary>
        public bool HasAlarm
        {
            get
            {
                return Alarms.Any();
            }
        }
        public List<TimeSpan> Alarms { get; set; } = new List<TimeSpan>();
    }
}
