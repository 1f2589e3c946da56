/*
 * Exercises the app's calendar, alarm, boot, background-task and store services on the test
 * Android head, whose AlarmManager and NotificationManager expose what was scheduled and shown.
 * The constructor gives every test an empty database. The two static system managers let
 * assertions see the state that the services handed to the system. AlarmSet decides whether a
 * given alarm is scheduled. Alarms fire and background work finishes asynchronously, so the tests
 * poll with StartTests.WaitFor instead of checking once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using GalreBex.Utilities.Calendar;
using Xunit;

namespace GalreBex.Tests
{
    public class AndroidHeadTests
    {
        /// <summary>
        /// Resolved once for the class; tests read Scheduled and Shown from these managers to see
        /// what the services gave the system.
        /// </summary>
        private static readonly AlarmManager Alarms = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
        private static readonly NotificationManager Notifications = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts on a fresh database.
        /// </summary>
        public AndroidHeadTests()
        {
            TestDevice.NewDatabase();
        }

        /// <summary>
        /// An alarm counts as set only when a scheduled intent has the alarm's id as its request
        /// code and also targets LocalNotificationReceiver, so another intent with the same code is
        /// not mistaken for it.
        /// </summary>
        private static bool AlarmSet(int id) => Alarms.Scheduled.Any(a => a.Intent.RequestCode == id && a.Intent.Intent.Component == typeof(LocalNotificationReceiver));

        [Fact]
        public void CalendarAddsListsGetsAndDeletesEvents()
        {
            var start = new DateTimeOffset(2030, 3, 1, 9, 0, 0, TimeSpan.Zero);
            // .Result blocks on the async service call; the event carries one 15-minute reminder
            // so the test can check that alarm offsets round-trip.
            string id = CalendarService.AddEvent(new CalendarEvent { Subject = "Clinic", Note = "Room 4", Start = start, End = start.AddHours(1), Alarms = { TimeSpan.FromMinutes(15) } }).Result;

            var stored = CalendarService.GetEvent(id).Result;
            Assert.Equal("Clinic", stored.Subject);
            Assert.Equal(start, stored.Start);
            Assert.Equal(new[] { TimeSpan.FromMinutes(15) }, stored.Alarms);
            Assert.Contains(CalendarService.GetCalendar().Result, e => e.Id == id);

            // After deletion the listing must omit the event, and a direct lookup must fail with a
            // JSException carrying NoEventFound rather than return anything.
            CalendarService.DeleteEvent(id).Wait();

            Assert.DoesNotContain(CalendarService.GetCalendar().Result, e => e.Id == id);
            // GetAwaiter().GetResult() rethrows the task's own exception instead of an
            // AggregateException, so IsType can match JSException.
            var missing = Assert.IsType<JSException>(Record.Exception(() => CalendarService.GetEvent(id).GetAwaiter().GetResult()));
            Assert.Equal(ErrorType.NoEventFound, missing.Error);
        }

        [Fact]
        public void RecurringAlarmFiresShowsAndIsScheduledAgain()
        {
            // The first firing is one second away, so the notification and the rescheduling happen
            // within the test's wait.
            var alarm = Authentication.CurrentAccount.Alarms.ScheduleRecurringAlarm("Check", "Take a reading", DateTime.UtcNow.AddSeconds(1), AlarmInterval.Minutely);
            Assert.True(AlarmSet(alarm.Id));

            StartTests.WaitFor(() => Notifications.Shown.TryGetValue(alarm.Id, out var shown) && shown.Title == "Check", "the alarm's notification");

            Assert.Equal("Take a reading", Notifications.Shown[alarm.Id].Text);
            StartTests.WaitFor(() => AlarmSet(alarm.Id), "the next occurrence");
            // After firing, the receiver schedules the next minutely occurrence, about 60 seconds
            // after a firing that came about a second after scheduling; measured from now it must
            // lie between 1000 and 61000 ms.
            long next = Alarms.Scheduled.Single(a => a.Intent.RequestCode == alarm.Id).Time;
            Assert.InRange(next - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), 1000, 61000);

            // Cancelling must remove both the system alarm and the stored record.
            Authentication.CurrentAccount.Alarms.CancelAlarm(alarm);
            Assert.False(AlarmSet(alarm.Id));
            Assert.Empty(Authentication.CurrentAccount.Alarms.GetAllObjects());
            // new DateTime(2030, 1, 1) has Kind Unspecified and carries no offset, and scheduling
            // it is expected to fail with InvalidTimeZone.
            var noZone = Record.Exception(() => Authentication.CurrentAccount.Alarms.ScheduleOneTimeAlarm("x", "y", new DateTime(2030, 1, 1)));
            Assert.Equal(ErrorType.InvalidTimeZone, Assert.IsType<JSException>(noZone).Error);

            // A monthly alarm from the 31st is back on the 31st in the months that have one.
            var monthly = new AlarmNotification { Interval = AlarmInterval.Monthly, FirstOccurrence = new DateTimeOffset(DateTime.UtcNow.Year - 1, 1, 31, 12, 0, 0, TimeSpan.Zero) };
            var due = monthly.NextOccurrence;
            // Example: counting from 31 January last year, a due date in a 30-day month must fall
            // on day Math.Min(31, 30) = 30, and in a 31-day month on day 31.
            Assert.Equal(Math.Min(31, DateTime.DaysInMonth(due.Year, due.Month)), due.Day);

            // Another instance of the service shows notifications too.
            new PriviNix.ServiceImplementations.Notifications.Local.LocalNotificationServiceImplementation().Show(98, "Second", "Shown");
            Assert.Equal("Second", Notifications.Shown[98].Title);
        }

        [Fact]
        public void BootSchedulesStoredAlarmsAgainAndDropsFinishedOnes()
        {
            var later = Authentication.CurrentAccount.Alarms.ScheduleOneTimeAlarm("Later", "In an hour", DateTime.UtcNow.AddHours(1));
            // Saved straight to the store without being scheduled, with its only occurrence an
            // hour ago, so boot has nothing to schedule for it and should remove it.
            var past = new AlarmNotification { Id = 99, Title = "Past", Body = "Gone", FirstOccurrence = DateTimeOffset.UtcNow.AddHours(-1), dateTimeCreated = DateUtil.ServerNowString, dateTimeModified = DateUtil.ServerNowString };
            Authentication.CurrentAccount.Alarms.SaveRecord(past);
            // A restart forgets every alarm the system held.
            foreach (var (intent, _) in Alarms.Scheduled)
                Alarms.Cancel(intent);

            // The receiver runs in a process of its own, where the app's start has not resolved
            // the platform service.
            var platformService = typeof(LocalNotificationService).GetProperty("PlatformService", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // The resolved instance is kept so the finally block can put it back; clearing it
            // makes the receiver resolve the service itself.
            object resolved = platformService.GetValue(null);
            platformService.SetValue(null, null);
            try
            {
                // Delivers the boot broadcast to the receiver directly on the test thread, so its
                // work is done when OnReceive returns.
                new LocalNotifications.Droid.BootReceiver().OnReceive(Application.Context, new Intent("android.intent.action.BOOT_COMPLETED"));
            }
            finally
            {
                // Restoring in finally keeps a throwing receiver from leaving the tests that
                // follow without a platform service.
                platformService.SetValue(null, resolved);
            }

            Assert.True(AlarmSet(later.Id));
            // The finished one-time alarm must be gone from storage, not merely left unscheduled.
            Assert.Null(new AlarmNotificationManager().GetObjectByID(99, true));
        }

        [Fact]
        public void BackgroundTasksRunInOrderAndOneFailureStopsNoOther()
        {
            var ran = new List<int>();
            // The app hands work on from the main thread, as in OnSleep.
            Looper.MainLooper.Run(() =>
            {
                BackgroundTask.Run(() => ran.Add(1));
                BackgroundTask.Run(() => throw new InvalidOperationException("fails"));
                BackgroundTask.Run(() => ran.Add(3));
            });

            // Only two entries are awaited because the throwing task adds nothing; the order check
            // then shows the third task still ran after the failure.
            StartTests.WaitFor(() => ran.Count == 2, "the background tasks");
            Assert.Equal(new[] { 1, 3 }, ran);
        }

        [Fact]
        public void StoreAnswersUnpaidAndGrantsNothing()
        {
            // Restore(false) must fail with PurchasingUnavailable, while Restore(true) must
            // complete without throwing.
            var unavailable = Record.Exception(() => AppStoreService.Restore(false).GetAwaiter().GetResult());
            Assert.Equal(ErrorType.PurchasingUnavailable, Assert.IsType<JSException>(unavailable).Error);
            AppStoreService.Restore(true).Wait();

            string purchase = "{\"productId\":\"sample.premium\",\"orderId\":\"GPA.1\",\"purchaseState\":0,\"autoRenewing\":true}";
            // The purchase JSON comes with a signature that does not verify, so it must be
            // rejected and must grant no entitlement.
            Assert.False(new PriviNix.AppStoreServiceImplementation().VerifyPurchase(purchase, "c2lnbmF0dXJl").Result);
            Assert.False(Authentication.CurrentAccount.Entitlements.IsEntitled("sample.premium"));
        }
    }
}
