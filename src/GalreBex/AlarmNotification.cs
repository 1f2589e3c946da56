/*
 * Stores scheduled alarm notifications as database records and works out when each one fires next.
 * AlarmNotification holds the schedule (first moment, optional end, repeat interval) and derives
 * completion and the next occurrence from the current UTC time. AlarmNotificationManager creates
 * records under one lock so IDs stay unique, saves and caches each one before handing it to
 * LocalNotificationService, and removes it again if that hand-off throws. Cancelling runs the
 * other way: the platform notification is cancelled, then the table row is deleted.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace GalreBex
{
    [DBTableSchema("alarmNotification")]
    public class AlarmNotification : MutableDBObject
    {
        public override long ID { get => Id; }
        [DBColumnSchema(true)]
        public int Id { get; set; }
        [DBColumnSchema]
        public string Title { get; set; }
        [DBColumnSchema]
        public string Body { get; set; }
        [DBColumnSchema]
        public string Action { get; set; }
        [DBColumnSchema]
        public DateTimeOffset FirstOccurrence { get; set; }
        [DBColumnSchema]
        public DateTimeOffset? EndsAt { get; set; }
        [DBColumnSchema]
        public AlarmInterval Interval { get; set; }

        [JsonIgnore]
        public bool IsRecurring { get => Interval != AlarmInterval.None; }
        /// <summary>
        /// An alarm is completed when it is deleted, when a non-recurring alarm's first moment has
        /// passed, or when EndsAt has passed; a null EndsAt makes that last comparison false, so
        /// open-ended recurring alarms stay live.
        /// </summary>
        [JsonIgnore]
        public bool IsCompleted { get => deleted || (FirstOccurrence < DateTime.UtcNow && !IsRecurring) || (EndsAt < DateTime.UtcNow); }
        [JsonIgnore]
        public DateTimeOffset NextOccurrence
        {
            get
            {
                DateTimeOffset now = DateTime.UtcNow;
                // Non-recurring alarms, and recurring ones that have not started yet, fire at
                // FirstOccurrence itself; only recurring alarms already under way need FindNext.
                if (!IsRecurring || FirstOccurrence > now) return FirstOccurrence;

                DateTimeOffset next = FindNext();
                // The end time caps the result: a null EndsAt, or one later than next, keeps next;
                // otherwise EndsAt is returned, e.g. next 09:00 with EndsAt 08:30 gives 08:30.
                if (EndsAt == null || EndsAt > next) return next;

                return (DateTimeOffset)EndsAt;
            }
        }

        private DateTimeOffset FindNext()
        {
            DateTimeOffset next = FirstOccurrence; // start from the original offset moment time stamp
            // Fixed-length intervals use the TimeSpan overload, while months and years vary in
            // length and are stepped by calendar arithmetic; any other Interval value returns
            // FirstOccurrence unchanged.
            switch (Interval)
            {
                case AlarmInterval.Minutely:
                    next = FindNext(TimeSpan.FromMinutes(1));
                    break;
                case AlarmInterval.Hourly:
                    next = FindNext(TimeSpan.FromHours(1));
                    break;
                case AlarmInterval.Daily:
                    next = FindNext(TimeSpan.FromDays(1));
                    break;
                case AlarmInterval.Weekly:
                    next = FindNext(TimeSpan.FromDays(7));
                    break;
                case AlarmInterval.Monthly:
                    // Counted from the first occurrence, so a day clamped in a short month (31st to
                    // 28th) comes back in the longer months after it.
                    for (int months = 1; next < DateTime.UtcNow; months++) // ignore DST adjustments as we want just the next occurrence in time
                        next = FirstOccurrence.AddMonths(months);
                    break;
                case AlarmInterval.Annually:
                    // Counting from FirstOccurrence also brings a 29 February start back to the
                    // 29th in leap years after being clamped to the 28th.
                    for (int years = 1; next < DateTime.UtcNow; years++) // ignore DST adjustments as we want just the next occurrence in time
                        next = FirstOccurrence.AddYears(years);
                    break;
            }
            return next;
        }
        private DateTimeOffset FindNext(TimeSpan interval)
        {
            // ignore DST adjustments as we want just the next occurrence in time, so use UTC rather than Local for fixed offset from original time stamp
            TimeSpan span = DateTime.UtcNow - FirstOccurrence;
            // Rounding the elapsed interval count up lands on the first boundary at or after now:
            // hourly from 10:00 with now at 12:30 gives 2.5, ceiling 3, so 13:00; at exactly 12:00
            // the ratio is 2 and the result equals now.
            double ceilings = Math.Ceiling(span.TotalMilliseconds / interval.TotalMilliseconds);
            return FirstOccurrence + TimeSpan.FromMilliseconds(ceilings * interval.TotalMilliseconds);
        }
    }
    public class AlarmNotificationManager : MutableDBCollection<AlarmNotification>
    {
        /// <summary>
        /// Serialises creation so two callers cannot read the same maximum ID in GetNextId before
        /// either record is saved.
        /// </summary>
        readonly object CreateLock = new object();
        public AlarmNotification ScheduleOneTimeAlarm(string title, string body, DateTime scheduledTime)
        {
            lock (CreateLock)
            {
                // Unspecified kinds are refused because converting the value to a DateTimeOffset
                // would read it as local time.
                if (scheduledTime.Kind == DateTimeKind.Unspecified) throw new JSException(ErrorType.InvalidTimeZone);

                AlarmNotification result = new AlarmNotification()
                {
                    Id = GetNextId(),
                    Title = title,
                    Body = body,
                    Interval = AlarmInterval.None,
                    FirstOccurrence = scheduledTime,
                    dateTimeCreated = DateUtil.ServerNowString,
                    dateTimeModified = DateUtil.ServerNowString,
                };
                // The record is saved and cached first; if the platform send then throws, the
                // catch below removes it again, so no stored alarm is left without a notification.
                SaveRecord(result);
                CacheObject(result);

                try
                {
                    LocalNotificationService.Send(result);
                }
                catch (Exception)
                {
                    Logger.Error($"AlarmNotificationManager.ScheduleOneTimeAlarm(title, body, {scheduledTime}): Error occurred while setting the alarm");
                    DeleteObject(result);
                    throw;
                }
                return result;
            }
        }
        public AlarmNotification ScheduleRecurringAlarm(string title, string body, DateTime scheduledTime, AlarmInterval interval, DateTime? endTime = null)
        {
            lock (CreateLock)
            {
                if (scheduledTime.Kind == DateTimeKind.Unspecified) throw new JSException(ErrorType.InvalidTimeZone);

                // Passing AlarmInterval.None yields a record that behaves like a one-time alarm,
                // since IsRecurring reads only Interval.
                AlarmNotification result = new AlarmNotification()
                {
                    Id = GetNextId(),
                    Title = title,
                    Body = body,
                    FirstOccurrence = scheduledTime,
                    EndsAt = endTime,
                    Interval = interval,
                    dateTimeCreated = DateUtil.ServerNowString,
                    dateTimeModified = DateUtil.ServerNowString,
                };
                SaveRecord(result);
                CacheObject(result);

                try
                {
                    LocalNotificationService.Send(result);
                }
                catch (Exception)
                {
                    Logger.Error($"AlarmNotificationManager.ScheduleRecurringAlarm(title, body, {scheduledTime}, {interval}): Error occurred while setting the alarm");
                    DeleteObject(result);
                    throw;
                }
                return result;
            }
        }

        public void CancelAlarm(AlarmNotification alarm)
        {
            CancelAlarm(alarm.Id);
        }

        public void CancelAlarm(int id)
        {
            try
            {
                // The row is deleted whether or not the platform cancel succeeds; a failure is
                // logged and rethrown after the delete.
                LocalNotificationService.Cancel(id);
                DeleteFromTable(id);
            }
            catch (Exception)
            {
                Logger.Error($"AlarmNotificationManager.CancelAlarm({id}): Couldnt cancel the alarm.");
                DeleteFromTable(id);
                throw;
            }
        }

        public void CancelAll()
        {
            System.Collections.Generic.IEnumerable<AlarmNotification> allAlarms = GetAllObjects();
            for (int i = allAlarms.Count() - 1; i >= 0; i--)
            {
                CancelAlarm(allAlarms.ElementAt(i));
            }
        }

        /// <summary>
        /// The next ID is the highest existing ID, cast to int, plus one, or 1 when there are none:
        /// IDs 3 and 7 give 8.
        /// </summary>
        int GetNextId() => (GetAllObjectIDs().Any() ? GetAllObjectIDs().Max(longId => (int)longId) : 0) + 1;
    }
}
