/*
 * Runs the app's account flow against the test server: sign-in and refusal, token renewal,
 * sign-out, registration, favourite sync across two phones, entitlement-gated tiles and the
 * analytics queue. xUnit builds a new instance for each test, so each test starts from reset
 * server data, a new device database and a reloaded App.model. Afterwards, Dispose signs out and
 * turns tracking back on, so no test inherits a session or a tracking setting. Every async call is
 * blocked on with Wait or Result, so failures arrive wrapped, and Inner unwraps them before the
 * status code is checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace GalreBex.Tests
{
    public class AccountTests : IDisposable
    {
        public AccountTests()
        {
            TestServer.ResetData();
            TestDevice.NewDatabase();
            AppModel.UpdateModel().Wait();
        }

        public void Dispose()
        {
            // The guard skips tests that already ended signed out, such as RefusedRenewalSignsOut
            // and RegisterSignsInANewUserAndRefusesATakenName.
            if (Authentication.Authenticated)
                Authentication.SignOut().Wait();
            // The analytics test sets this static setting to false, and resetting it keeps the
            // next test independent of run order.
            UserSettings.AllowTracking = true;
        }

        /// <summary>
        /// Wait wraps a task's failure in AggregateException, so this returns the first inner
        /// exception. Any other exception, or null from Record.Exception, passes through unchanged.
        /// </summary>
        private static Exception Inner(Exception e) => e is AggregateException a ? a.InnerException : e;

        [Fact]
        public void SignInRenewsAfterRefusalAndSignsOut()
        {
            int changes = 0;
            EventHandler counter = (sender, e) => changes++;
            Authentication.AuthStateChanged += counter;
            try
            {
                var refused = Inner(Record.Exception(() => Authentication.SignIn("alice@example.com", "wrong").Wait()));
                Assert.Equal(HttpStatusCode.Unauthorized, ((CommunicationErrorException)refused).ErrorCode);
                Assert.False(Authentication.Authenticated);

                Authentication.SignIn("alice@example.com", "alice-pass").Wait();
                Assert.True(Authentication.Authenticated);
                Assert.Equal("alice@example.com", Authentication.Subscriber.Username);
                // Only one change has been counted, because the refused sign-in must not raise
                // AuthStateChanged; the successful sign-in is the only raise so far.
                Assert.Equal(1, changes);

                // Once the token has expired, the server refuses the sync; the app renews the
                // token and sends the sync again.
                string token = Authentication.Subscriber.AuthToken;
                string synced = Parameters.GetParameter(Parameter.DateTimeAccountSynced);
                // The test relies on two seconds being longer than the lifetime of the token the
                // test server issued above.
                Thread.Sleep(2000);
                Authentication.Sync().Wait();
                Assert.NotEqual(token, Authentication.Subscriber.AuthToken);
                // A new token shows the renewal happened, and a changed sync time shows the resent
                // sync completed.
                Assert.NotEqual(synced, Parameters.GetParameter(Parameter.DateTimeAccountSynced));
                Assert.True(Authentication.Authenticated);

                Authentication.SignOut().Wait();
                Assert.False(Authentication.Authenticated);
                Assert.Equal(2, changes);
                // Sign-out also clears the stored credentials, which LoadedUsername reads from the
                // database as an empty name.
                Assert.Equal("", LoadedUsername());
            }
            finally
            {
                // AuthStateChanged is static, so unsubscribing in finally stops this counter from
                // running during later tests even when an assert fails.
                Authentication.AuthStateChanged -= counter;
            }
        }

        [Fact]
        public void RefusedRenewalSignsOut()
        {
            Authentication.SignIn("bob@example.com", "bob-pass").Wait();
            // The token is ended on the server, as by a sign-out on another app of the user's.
            using (var client = new HttpClient())
            {
                // TryAddWithoutValidation sends the raw token as the whole header value, skipping
                // the format checks that Add would make.
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Authentication.Subscriber.AuthToken);
                client.GetAsync(AppSettings.AUTH_BASE_URL + "signout").Result.EnsureSuccessStatusCode();
            }

            // Wait would rethrow a faulted task, so passing here means Sync handles the refused
            // renewal by signing out rather than throwing.
            Authentication.Sync().Wait();
            Assert.False(Authentication.Authenticated);
            Assert.Equal("", LoadedUsername());
        }

        private static string LoadedUsername()
        {
            // Loads from the database rather than from Authentication's in-memory state, so the
            // tests check what was actually persisted.
            var stored = new Utilities.Authentication.Credentials();
            stored.LoadFromDB();
            return stored.Username;
        }

        [Fact]
        public void RegisterSignsInANewUserAndRefusesATakenName()
        {
            // The GUID makes the name unique, so registration never meets an existing user such as
            // alice.
            string name = "carol-" + Guid.NewGuid().ToString("N") + "@example.com";
            Authentication.Register(name, "carol-pass", "Carol", "Cook").Wait();
            Assert.True(Authentication.Authenticated);
            Assert.Equal(name, Authentication.Subscriber.Username);
            Authentication.SignOut().Wait();

            var taken = Inner(Record.Exception(() => Authentication.Register("alice@example.com", "other-pass", "Alice", "Again").Wait()));
            Assert.Equal(HttpStatusCode.Conflict, ((CommunicationErrorException)taken).ErrorCode);
            Assert.False(Authentication.Authenticated);
        }

        [Fact]
        public void SyncUploadsFavouritesAndDeletionsAndBringsThemBack()
        {
            Authentication.SignIn("bob@example.com", "bob-pass").Wait();
            var guide = App.model.Tiles.GetObjectByID(2L);
            guide.ToggleFavourite();
            // A favourite made before any sync has a negative local ID; sync replaces it with the
            // server's positive ID, as checked below.
            Assert.True(Authentication.CurrentAccount.Favourites.GetUnsyncedObjects().Single().ID < 0);

            Authentication.Sync().Wait();

            var synced = Authentication.CurrentAccount.Favourites.GetAllObjects().Single();
            Assert.True(synced.ID > 0);
            Assert.True(synced.synced);
            Assert.True(guide.IsFavourite);

            // A new phone: the favourite comes back from the server.
            TestDevice.NewDatabase();
            AppModel.UpdateModel().Wait();
            Authentication.SignIn("bob@example.com", "bob-pass").Wait();
            guide = App.model.Tiles.GetObjectByID(2L);
            Assert.True(guide.IsFavourite);

            guide.ToggleFavourite();
            Assert.NotEmpty(Authentication.CurrentAccount.Favourites.GetDeletedObjectIDs());
            Authentication.Sync().Wait();
            Assert.Empty(Authentication.CurrentAccount.Favourites.GetDeletedObjectIDs());
            // A fresh FavouritesManager reads the database directly, confirming the row itself is
            // gone and not just hidden from the account.
            Assert.Empty(new FavouritesManager().GetAllObjects());
        }

        [Fact]
        public void RecordDeletedOnOnePhoneLeavesTheUsersOtherPhone()
        {
            Authentication.SignIn("alice@example.com", "alice-pass").Wait();
            App.model.Tiles.GetObjectByID(2L).ToggleFavourite();
            Authentication.Sync().Wait();
            long deleted = Authentication.CurrentAccount.Favourites.GetAllObjects().Single().ID;

            TestDevice.SwitchPhone("first", "second");
            AppModel.UpdateModel().Wait();
            Authentication.SignIn("alice@example.com", "alice-pass").Wait();
            var guide = App.model.Tiles.GetObjectByID(2L);
            Assert.True(guide.IsFavourite);
            guide.ToggleFavourite();
            Authentication.Sync().Wait();

            // The first phone starts again and syncs: the favourite is gone, and its ID is not
            // given again.
            TestDevice.SwitchPhone("second", "first");
            // There is no SignIn here: the test expects the first phone's stored session to still
            // hold after switching back.
            AppModel.UpdateModel().Wait();
            Assert.Empty(Authentication.CurrentAccount.Favourites.GetAllObjects());
            App.model.Tiles.GetObjectByID(3L).ToggleFavourite();
            Authentication.Sync().Wait();
            // The > comparison expects the server to hand out IDs above the deleted one, not
            // merely different ones.
            Assert.True(Authentication.CurrentAccount.Favourites.GetAllObjects().Single().ID > deleted);
        }

        [Fact]
        public void EntitledTileOpensOnlyForTheEntitledUser()
        {
            TestServer.SetEntitlements("alice@example.com", "sample.premium");
            var premium = App.model.Tiles.GetObjectByID(5L);
            // Before any sign-in the premium tile is visible to everyone, but it is opened only
            // through an entitlement tied to a signed-in user.
            Assert.True(premium.IsEntitledForVisibility);
            Assert.False(premium.IsEntitledForAccess);

            Authentication.SignIn("bob@example.com", "bob-pass").Wait();
            Assert.False(premium.IsEntitledForAccess);
            Authentication.SignOut().Wait();

            Authentication.SignIn("alice@example.com", "alice-pass").Wait();
            Assert.True(premium.IsEntitledForAccess);
            var resource = premium.LinkedContent.BlobResource;
            // Wait with a timeout returns false instead of blocking forever, so a stalled download
            // fails this assert after 30 seconds.
            Assert.True(resource.DownloadResources(true).Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(FileDownloadStatus.Completed, resource.FileDownloadStatus);

            Authentication.SignOut().Wait();
            Assert.False(premium.IsEntitledForAccess);
        }

        [Fact]
        public void WithdrawnEntitlementClosesTheTileAgain()
        {
            TestServer.SetEntitlements("alice@example.com", "sample.premium");
            Authentication.SignIn("alice@example.com", "alice-pass").Wait();
            var premium = App.model.Tiles.GetObjectByID(5L);
            Assert.True(premium.IsEntitledForAccess);

            // Passing no products withdraws alice's entitlements; the next Sync must close the
            // tile without a sign-out.
            TestServer.SetEntitlements("alice@example.com");
            Authentication.Sync().Wait();
            Assert.False(premium.IsEntitledForAccess);
        }

        [Fact]
        public void AnalyticsQueueDispatchesAtTheThresholdDropsOldEventsAndStopsWhenTrackingIsOff()
        {
            string events = Path.Combine(TestServer.Data, "state", "events.xml");
            // Both counters treat a missing file as zero events; events.xml holds what the test
            // server has received.
            int Sent() => File.Exists(events) ? XElement.Load(events).Elements("event").Count() : 0;
            int Queued() => File.Exists(AppSettings.analyticsQueueFilePath) ? XElement.Load(AppSettings.analyticsQueueFilePath).Elements("event").Count() : 0;
            var guide = App.model.Tiles.GetObjectByID(2L);
            int before = Sent();

            // The queue is seeded with one event that is 20 days old. After one more event is
            // tracked, the count is 1 rather than 2, so the old event was dropped.
            File.WriteAllText(AppSettings.analyticsQueueFilePath, $"<events><event><eventType>Opened</eventType><eventTimestamp>{DateUtil.ToSqlDateString(DateTime.UtcNow.AddDays(-20))}</eventTimestamp></event></events>");
            AnalyticsService.TrackEvent(EventCategory.TileNavigation, guide).Wait();
            Assert.Equal(1, Queued());

            // The loop adds threshold minus 1 events, which brings the queue to the threshold.
            // With a threshold of 10, the queue goes from 1 + 9 = 10, it dispatches, it empties,
            // and the server gains 10 events.
            for (int i = 1; i < AppSettings.AnalyticsDispatchThreshold; i++)
                AnalyticsService.TrackEvent(EventCategory.TileNavigation, guide).Wait();
            Assert.Equal(0, Queued());
            Assert.Equal(before + AppSettings.AnalyticsDispatchThreshold, Sent());
            var last = XElement.Load(events).Elements("event").Last();
            Assert.Equal("TileNavigation", (string)last.Element("eventType"));
            // The tileID matches the guide's ID, 2L, so each sent event records which tile it came
            // from.
            Assert.Equal("2", (string)last.Element("tileID"));
            Assert.NotEmpty((string)last.Element("eventTimestamp"));

            UserSettings.AllowTracking = false;
            AnalyticsService.TrackEvent(EventCategory.TileNavigation, guide).Wait();
            // With tracking off, the tracked event is neither queued nor sent, so the queue stays
            // empty after the dispatch above.
            Assert.Equal(0, Queued());
        }
    }
}
