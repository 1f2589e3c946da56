using Android.Content;
using Android.Database;
using Android.Provider;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using GalreBex.Utilities.Calendar;

namespace PriviNix.ServiceImplementations.Calendar.Models
{
    /// <summary>
    /// Represents an instance of an Android Calendar Event stored on the device.
    /// </summary>
    public class ACEvent
    {
        static Context Context => Android.App.Application.Context;

        /// <summary>
        /// Unique Id for the Event. It is assigned when saved to the database and stays the same for the entire lifetime of the application.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The Calendar the Event is associated with.
        /// </summary>
        public string CalendarId { get; set; }

        /// <summary>
        /// Determines the name of the Event that is displayed directly within the Calendar.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// A description for the Event.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// The start date of the Event.
        /// </summary>
        public DateTimeOffset Start { get; set; }

        /// <summary>
        /// The end date of the Event.
        /// </summary>
        public DateTimeOffset End { get; set; }

        /// <summary>
        /// Whether the event has an associated alarm.
        /// </summary>
        public bool HasAlarm { get => Alarms.Any(); }

        /// <summary>
        /// Each entry is a lead time before Start; 15 minutes means the reminder fires 15 minutes
        /// before the event.
        /// </summary>
        public List<TimeSpan> Alarms { get; set; } = new List<TimeSpan>();

        /// <summary>
        /// Every column read from an event cursor must be listed in EventProjection.
        /// </summary>
        static readonly string[] AlarmProjection = new string[] { CalendarContract.Reminders.InterfaceConsts.EventId, CalendarContract.Reminders.InterfaceConsts.Minutes, CalendarContract.Reminders.InterfaceConsts.Method };
        static readonly string[] EventProjection = new string[]
        {
            CalendarContract.Calendars.InterfaceConsts.Id,
            CalendarContract.Events.InterfaceConsts.CalendarId,
            CalendarContract.Events.InterfaceConsts.Title,
            CalendarContract.Events.InterfaceConsts.Description,
            CalendarContract.Events.InterfaceConsts.Dtstart,
            CalendarContract.Events.InterfaceConsts.Dtend,
            CalendarContract.Events.InterfaceConsts.EventTimezone,
            CalendarContract.Events.InterfaceConsts.EventEndTimezone,
            CalendarContract.Events.InterfaceConsts.HasAlarm,
        };

        ACEvent() { }

        /// <summary>
        /// Attempts to find an Event with a matching Id in the Device Calendar.
        /// </summary>
        /// <param name="id">The Id to search for.</param>
        /// <param name="evt">The found event if it exists.</param>
        /// <returns>True if an event was found with a matching Id.</returns>
        internal static bool TryGetById(string id, out ACEvent evt)
        {
            using var cursor = BuildCursor("_id = ? AND deleted = 0", new[] { id });
            if (cursor.MoveToFirst())
            {
                evt = RetrieveFromDb(cursor);
                return true;
            }

            evt = null;
            return false;
        }

        /// <summary>
        /// Gets all Events for the provided Calendar.
        /// </summary>
        /// <param name="calendarId">The Calendar to receieve Events for.</param>
        /// <returns>All Events on the Device.</returns>
        internal static IEnumerable<ACEvent> GetAllForCalendar(string calendarId)
        {
            // Soft-deleted events are skipped; the cursor stays open until enumeration ends.
            using var cursor = BuildCursor("calendar_id=? AND deleted = 0", new[] { calendarId });
            while (cursor.MoveToNext())
            {
                yield return RetrieveFromDb(cursor);
            }
        }

        internal static ACEvent Create(ACCalendar appCal, CalendarEvent calEvent)
        {
            var values = new ContentValues();

            values.Put(CalendarContract.Events.InterfaceConsts.CalendarId, appCal.Id);
            values.Put(CalendarContract.Events.InterfaceConsts.Title, calEvent.Subject);
            values.Put(CalendarContract.Events.InterfaceConsts.Description, calEvent.Note);
            // Times are stored as UTC epoch milliseconds; DateTimeOffset conversion makes the
            // offset irrelevant.
            values.Put(CalendarContract.Events.InterfaceConsts.Dtstart, calEvent.Start.ToUnixTimeMilliseconds());
            values.Put(CalendarContract.Events.InterfaceConsts.Dtend, calEvent.End.ToUnixTimeMilliseconds());
            // Both time zones use the device default at creation time.
            values.Put(CalendarContract.Events.InterfaceConsts.EventTimezone, Java.Util.TimeZone.Default.ID);
            values.Put(CalendarContract.Events.InterfaceConsts.EventEndTimezone, Java.Util.TimeZone.Default.ID);
            // The flag is derived from the input alarm list, so it is 1 exactly when reminders
            // follow.
            values.Put(CalendarContract.Events.InterfaceConsts.HasAlarm, Convert.ToInt32(calEvent.HasAlarm));

            var uri = Context.ContentResolver.Insert(CalendarContract.Events.ContentUri, values);
            var insertedId = uri.LastPathSegment;

            foreach (var alarm in calEvent.Alarms)
            {
                var alarmValues = new ContentValues();
                // Rounds to whole minutes, so 90 seconds becomes 2 minutes.
                var minutes = Convert.ToInt64(alarm.TotalMinutes);

                alarmValues.Put(CalendarContract.Reminders.InterfaceConsts.EventId, insertedId);
                alarmValues.Put(CalendarContract.Reminders.InterfaceConsts.Method, (int)Android.Provider.RemindersMethod.Alert);
                alarmValues.Put(CalendarContract.Reminders.InterfaceConsts.Minutes, minutes);
                // Reminders are inserted only after the event row exists, since they point to its
                // id.
                Context.ContentResolver.Insert(CalendarContract.Reminders.ContentUri, alarmValues);
            }

            TryGetById(insertedId, out ACEvent evt);
            return evt;
        }

        static ICursor BuildCursor(string query = null, string[] args = null) => Context.ContentResolver.Query(CalendarContract.Events.ContentUri, EventProjection, query, args, null);
        static ACEvent RetrieveFromDb(ICursor cursor)
        {
            // Dtstart and Dtend are read as UTC epoch milliseconds.
            var dtStart = cursor.GetLong(cursor.GetColumnIndex(CalendarContract.Events.InterfaceConsts.Dtstart));
            var dtEnd = cursor.GetLong(cursor.GetColumnIndex(CalendarContract.Events.InterfaceConsts.Dtend));

            var evt = new ACEvent()
            {
                Id = cursor.GetString(cursor.GetColumnIndex(CalendarContract.Events.InterfaceConsts.Id)),
                CalendarId = cursor.GetString(cursor.GetColumnIndex(CalendarContract.Events.InterfaceConsts.CalendarId)),
                Subject = cursor.GetString(cursor.GetColumnIndex(CalendarContract.Events.InterfaceConsts.Title)),
                Note = cursor.GetString(cursor.GetColumnIndex(CalendarContract.Events.InterfaceConsts.Description)),
                Start = DateTime.UnixEpoch.AddMilliseconds(dtStart),
                End = DateTime.UnixEpoch.AddMilliseconds(dtEnd),
            };

            // Reminders are queried only when the event's flag is set; reminders saved without the
            // flag are never loaded.
            if (Convert.ToBoolean(cursor.GetInt(cursor.GetColumnIndex(CalendarContract.Events.InterfaceConsts.HasAlarm))))
            {
                var alarmSelect = "event_id=?";
                using var alarms = Context.ContentResolver.Query(CalendarContract.Reminders.ContentUri, AlarmProjection, alarmSelect, new[] { evt.Id }, null);
                while (alarms.MoveToNext())
                {
                    var timespan = TimeSpan.FromMinutes(alarms.GetLong(alarms.GetColumnIndex(CalendarContract.Reminders.InterfaceConsts.Minutes)));
                    evt.Alarms.Add(timespan);
                }
            }

            return evt;
        }

        internal static void Delete(ACEvent evt)
        {
            // Reminders go first so none remain that point to a removed event.
            Context.ContentResolver.Delete(CalendarContract.Reminders.ContentUri, "event_id=?", new[] { evt.Id });
            Context.ContentResolver.Delete(CalendarContract.Events.ContentUri, "_id=?", new[] { evt.Id });
        }
    }
}
