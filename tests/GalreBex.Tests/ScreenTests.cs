/*
 * Drives the headless app through its screens the way a user would, and checks what each screen
 * shows and changes. Every test starts from reset server data, a new database and a started app on
 * its home page. Dispose turns the feature switches back off, signs out and turns history and
 * tracking back on, so the next test starts the same way. The private helpers read and act on
 * pages only through Looper, so UI objects are touched on the main looper. Each navigation is
 * paired with a WaitFor on the page it should produce, because the app moves between pages on its
 * own threads.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Linq;
using Serilog.Sinks.Email;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static GalreBex.Tests.StartTests;

namespace GalreBex.Tests
{
    public class ScreenTests : IDisposable
    {
        /// <summary>
        /// Order matters here: the server data and the database are reset before StartApp, so the
        /// app starts from this test's fresh state only.
        /// </summary>
        public ScreenTests()
        {
            TestServer.ResetData();
            TestDevice.NewDatabase();
            StartApp();
        }

        public void Dispose()
        {
            AppSettings.NotesEnabled = false;
            AppSettings.DownloadsEnabled = false;
            AppSettings.PreFlightModeEnabled = false;
            AppSettings.PurchaseEnabled = false;
            // Wait blocks until the sign-out task ends, so no sign-out is still running when the
            // next test's constructor resets the data.
            if (Authentication.Authenticated)
                Authentication.SignOut().Wait();
            UserSettings.AllowHistory = true;
            UserSettings.AllowTracking = true;
        }

        /// <summary>
        /// Reads the last page of the navigation stack on the main looper, so the stack must hold
        /// at least the home page. The as cast gives null when the top page isn't a T, which lets
        /// callers poll with ?. without throwing.
        /// </summary>
        private static T Top<T>() where T : Page => Looper(() => NavHelper.NavigationStack.Last() as T);

        private static T Open<T>(T page) where T : Page
        {
            NavHelper.NavTo(page);
            // Waits for this exact instance, not just any page of type T, so an older page of the
            // same type can't satisfy it; the type name goes into the timeout message.
            WaitFor(() => Top<T>() == page, typeof(T).Name);
            return page;
        }

        private static void OpenTile(long tileID)
        {
            NavHelper.NavTo(tileID);
            // The ?. makes the check false while another kind of page is on top. The second Top
            // call runs only once the ID matches, and the tile must also have finished loading.
            WaitFor(() => Top<TilePage>()?.DisplayedTile.ID == tileID && !Top<TilePage>().IsLoading, "tile " + tileID);
        }

        private static AlertRequest Alert(string title)
        {
            // Polls the platform's pending alerts for the title; when several alerts share it, the
            // first one is returned.
            WaitFor(() => HeadlessPlatform.PendingAlerts.Any(a => a.Title == title), "the alert " + title);
            return HeadlessPlatform.PendingAlerts.First(a => a.Title == title);
        }

        private static Cell Row<T>(ListPage<T> page, int index)
        {
            // Single throws unless the page's StackLayout holds exactly one ResultListView.
            var list = ((StackLayout)page.Content).Children.OfType<ResultListView<T>>().Single();
            // TemplatedItems is read on the main looper, where the cell for that index is made
            // from the list's template.
            return Looper(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems[index]);
        }

        private static void Tap(ContentPage page, string name)
        {
            var table = (TableView)page.Content;
            // Searches every section for the one cell whose switch text or setting name matches.
            // Single throws when there is no match or more than one.
            var cell = table.Root.SelectMany(section => section).Single(c => (c as SwitchCell)?.Text == name || (c as SettingCell)?.Name == name);
            Looper(() =>
            {
                // Switch cells are flipped the way a tap flips them. Other cells go through the
                // table model's RowSelected, the path a real tap takes.
                if (cell is SwitchCell toggle)
                    toggle.On = !toggle.On;
                else
                    ((ITableViewController)table).Model.RowSelected(cell);
                // The value exists only because Looper needs a result.
                return true;
            });
        }

        /// <summary>
        /// Taps the side menu's entry as the owner would, in a menu built with the current
        /// switches.
        /// </summary>
        private static void TapMenu(string entry)
        {
            Looper(() =>
            {
                // A new MenuPage is built on each call, so its entries follow the AppSettings
                // switches as they are right now, for example PURCHASES after PurchaseEnabled is
                // set.
                var table = (TableView)new MenuPage().Content;
                // Entries are matched by their enumText key, not by a display label; Single throws
                // on a missing or duplicate entry.
                var cell = table.Root.SelectMany(section => section).OfType<MenuCell>().Single(c => c.Item.enumText == entry);
                ((ITableViewController)table).Model.RowSelected(cell);
                return true;
            });
        }

        [Fact]
        public void PreviewLoadsAnotherAppAndAWrongNameReturnsToTheBaseApp()
        {
            // The menu used by TapMenu is built after this switch is set; Dispose turns it off
            // again.
            AppSettings.PreFlightModeEnabled = true;
            try
            {
                TapMenu("PREFLIGHT_LOGIN");
                // The first tap asks for an app name, and the answer loads that app, whose home
                // tile has a different UUID from the base app's.
                Alert("Preview App").Respond("preview");
                WaitFor(() => App.InPreflight && ShowsHome(), "the preview's home");
                Assert.Equal("preview-home", App.model.GetHomeTile().uuid);

                // Tapping the same entry while in preflight asks for nothing and returns to the
                // base app.
                TapMenu("PREFLIGHT_LOGIN");
                WaitFor(() => !App.InPreflight && ShowsHome(), "the base app");
                Assert.Equal("tile-home", App.model.GetHomeTile().uuid);

                TapMenu("PREFLIGHT_LOGIN");
                // An unknown name brings up a Sorry alert and leaves the app on the base app.
                Alert("Preview App").Respond("nosuchapp");
                Alert("Sorry").Respond("OK");
                WaitFor(() => !App.InPreflight && ShowsHome(), "the base app again");
                Assert.Equal("tile-home", App.model.GetHomeTile().uuid);
            }
            finally
            {
                // This runs even when an assertion fails, so later tests start pointed at the test
                // server again.
                TestServer.PointAppAtServer();
            }
        }

        [Fact]
        public void PurchasesEntryListsThePurchasedTilesAndOpensOne()
        {
            AppSettings.PurchaseEnabled = true;
            // The entitlement is set on the test server before signing in and is also granted on
            // the account as a store purchase, so the Purchases list has exactly one tile to show.
            TestServer.SetEntitlements("bob@example.com", "sample.premium");
            Authentication.SignIn("bob@example.com", "bob-pass").Wait();
            Authentication.CurrentAccount.Entitlements.GrantEntitlement("sample.premium", EntitlementSource.GoogleInAppPurchase, "order-1");

            TapMenu("PURCHASES");
            WaitFor(() => Top<PurchasesListPage>()?.ListCollection.Count == 1, "the purchased tile");
            var purchases = Top<PurchasesListPage>();
            Assert.Equal("Purchases", purchases.Title);
            Assert.Equal(5, purchases.ListCollection.Single().ID);

            // Taps through the row's parent ListView, as the list does on a real tap.
            Looper(() => { ((ListView)Row(purchases, 0).Parent).NotifyRowTapped(0); return true; });
            // The purchased tile is shown with a ContentView in the WebView slot, and the test
            // ends once it has loaded.
            WaitFor(() => Top<TilePage>() is TilePage page && page.DisplayedTile.ID == 5 && page.WebView is ContentView && !page.IsLoading, "the purchased tile's content");
        }

        [Fact]
        public void FailingInstructionTileLeavesAnErrorReport()
        {
            // Points tile 6 at an instruction call that names no existing member, so running it
            // fails.
            App.model.Tiles.GetObjectByID(6L).linkedUrl = "mimetra-rch-cgp:nosuch.call";

            NavHelper.NavTo(6L);

            // Directory.Exists comes first because GetFiles throws when the outbox folder hasn't
            // been made yet. The report must name both the call and the exception, and the wait is
            // raised to 40 seconds.
            WaitFor(() => Directory.Exists(OutboxSink.OutboxPath) && Directory.GetFiles(OutboxSink.OutboxPath).Select(File.ReadAllText).Any(mail => mail.Contains("nosuch.call") && mail.Contains("MissingMemberException")), "the error report with its exception", 40);
        }

        [Fact]
        public void OpenedPushNotificationSyncsAndRunsItsAction()
        {
            string later = ContentModelTests.Later;
            // Edits the server's sample so tile 2 has a new title and a later modified date, which
            // the notification's lastSyncDate then matches.
            ContentModelTests.EditSample(model =>
            {
                var guide = ContentModelTests.Item(model, "tileList", "tileID", 2);
                guide.SetElementValue("title", "Quick Guide, Second Edition");
                guide.SetElementValue("dateTimeModified", later);
            });

            // Opening the notification must both sync, which brings the new title into the model,
            // and run its action, which navigates to tile 2.
            OneSignalSDK.Xamarin.OneSignal.Default.DeliverOpened(new OneSignalSDK.Xamarin.Core.Notification
            {
                notificationId = "push-1",
                body = "A new edition",
                additionalData = new System.Collections.Generic.Dictionary<string, object> { ["action"] = "navigation.navTo?tileID=2", ["lastSyncDate"] = later }
            });

            WaitFor(() => Top<TilePage>()?.DisplayedTile.ID == 2, "the notification's tile");
            Assert.Equal("Quick Guide, Second Edition", App.model.Tiles.GetObjectByID(2L).title);
        }

        [Fact]
        public void DownloadsListEachContentsStatusAndATapDownloadsIt()
        {
            AppSettings.DownloadsEnabled = true;
            var downloads = Open(new DownloadListPage());
            var list = ((StackLayout)downloads.Content).Children.OfType<ListView>().Single();
            var rows = Looper(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<DownloadCell>().ToList());

            // Each row's label must show the name of its resource's FileDownloadStatus.
            Assert.All(rows, row => Assert.Equal(row.tile.LinkedContent.BlobResource.FileDownloadStatus.ToString(), row.statusLabel.Text));
            // Picks the first row that is not downloaded yet and that the user may access, so
            // tapping it starts a download.
            int index = rows.FindIndex(row => !row.tile.LinkedContent.BlobResource.IsDownloaded && row.tile.IsEntitledForAccess);
            Looper(() => { list.NotifyRowTapped(index); return true; });
            // Waits on the same row object, so its label is seen changing to Completed.
            WaitFor(() => rows[index].statusLabel.Text == FileDownloadStatus.Completed.ToString(), "the tapped download");
            Assert.True(rows[index].tile.LinkedContent.BlobResource.IsDownloaded);

            // The device storage the list shows is read afresh after files are written.
            StorageService.GetFreeSpace();
            string filler = Path.Combine(AppSettings.AppDirectory, "filler");
            // 64 << 20 is 67,108,864 bytes, that is 64 MiB of random data.
            File.WriteAllBytes(filler, RandomNumberGenerator.GetBytes(64 << 20));
            // The reported free space must be within 16 MiB of the drive's own figure. A value
            // read before the 64 MiB write would be off by more than that and fail.
            Assert.InRange(StorageService.GetFreeSpace() - new DriveInfo(AppSettings.AppDirectory).AvailableFreeSpace, -(16 << 20), 16 << 20);
            // The filler is removed so it doesn't reduce free space for later tests.
            File.Delete(filler);
        }

        [Fact]
        public void ContentWhoseFilesAreGoneGoesBackAndStopsLoading()
        {
            var guide = App.model.Tiles.GetObjectByID(2L);
            // Downloads tile 2's files and then deletes the folder they were written to, so the
            // content is missing on disk when its page is created.
            guide.LinkedContent.BlobResource.DownloadResources(true).Wait();
            Directory.Delete(guide.LinkedContent.BlobResource.FolderPath, true);
            OpenTile(9);

            var page = Looper(() => TilePage.Create(guide));

            // Passes only when home tile 1 is back on top and the created page has stopped
            // loading.
            WaitFor(() => Top<TilePage>()?.DisplayedTile.ID == 1 && !page.IsLoading, "the page to go back and stop loading");
        }

        [Fact]
        public void AccountListsTheSignedInUsersEntitlementsAndFavourites()
        {
            TestServer.SetEntitlements("bob@example.com", "sample.premium");
            Authentication.SignIn("bob@example.com", "bob-pass").Wait();
            App.model.Tiles.GetObjectByID(2L).ToggleFavourite();
            var account = Open(new AccountPage());
            // The title is built from the signed-in account's email.
            Assert.Equal("bob@example.com's Account", account.Title);

            // The account page object is still used after other pages have been pushed over it,
            // because Tap acts on its table directly.
            Tap(account, "Entitlements");
            WaitFor(() => Top<GenericListPage<Entitlement>>() != null, "the entitlements");
            Assert.Equal("sample.premium", Top<GenericListPage<Entitlement>>().DataSource.Single().sku);

            Tap(account, "Favourites");
            WaitFor(() => Top<GenericListPage<Favourite>>() != null, "the favourites");
            // The favourite toggled on tile 2 is listed by that tile's UUID.
            Assert.Equal("tile-guide", Top<GenericListPage<Favourite>>().DataSource.Single().tileUUID);
        }

        [Fact]
        public void ListsFilterOnTheirSearchTextAndOpenTheTappedTile()
        {
            var newest = Open(new NewestListPage());
            var searchBar = ((StackLayout)newest.Content).Children.OfType<SearchBar>().Single();
            // Waits for more than three tiles so the filter below has something to remove.
            WaitFor(() => newest.ListCollection.Count > 3, "the newest tiles");

            // Leading and trailing spaces and upper case still match, leaving only tile 2. The
            // assertion runs straight after, so the filtering must happen when the text is set.
            Looper(() => searchBar.Text = "  GUIDE ");
            Assert.Equal(new[] { 2L }, newest.ListCollection.Select(t => t.ID));
            Looper(() => { ((ListView)Row(newest, 0).Parent).NotifyRowTapped(0); return true; });
            WaitFor(() => Top<TilePage>()?.DisplayedTile.ID == 2, "the tapped tile");

            var search = Open(new SearchListPage());
            // Children[1] is taken as the search page's ListView. Once its refresh ends the search
            // has run, and with no search text it lists nothing.
            WaitFor(() => !((ListView)((StackLayout)search.Content).Children[1]).IsRefreshing, "the search list");
            Assert.Empty(search.ListCollection);
        }

        [Fact]
        public void NotesOpenOnlyWhenEnabledAndASwipeDeletesTheNote()
        {
            // With notes off, navigating brings up a Disabled alert instead of opening the page.
            NavHelper.NavTo(new NotesListPage());
            Alert("Disabled").Respond("OK");
            Assert.False(Top<Page>() is NotesListPage);

            AppSettings.NotesEnabled = true;
            // Saves one note, as JSON, on the tile whose UUID is tile-guide, which is tile 2.
            Authentication.CurrentAccount.Annotations.SaveFromJS("{ \"a.1\": { \"annotationID\": 1, \"tileUUID\": \"tile-guide\", \"isDeleted\": false, \"text\": \"Check the dose\", \"quote\": \"Cool the burn\" } }");
            var notes = Open(new NotesListPage());
            WaitFor(() => notes.ListCollection.Count == 1, "the note");
            var cell = (NoteViewCell)Row(notes, 0);
            Assert.Equal(App.model.Tiles.GetObjectByID(2L).title, cell.nameLabel.Text);
            Assert.Equal("Check the dose", cell.noteText.Text);

            // Activates the Delete context action, the action a swipe on the row exposes.
            Looper(() => { ((IMenuItemController)cell.ContextActions.Single(a => a.Text == "Delete")).Activate(); return true; });

            // Both the list and the stored annotations are empty straight after, so the deletion
            // is not deferred.
            Assert.Empty(notes.ListCollection);
            Assert.Empty(Authentication.CurrentAccount.Annotations.GetAllObjects());
        }

        [Fact]
        public void PolicyAcceptsOnceAfterItsEndIsSeenAndThenShowsTheDate()
        {
            // The newest list is opened first so there is a page for the policy to return to once
            // accepted.
            var newest = Open(new NewestListPage());
            OpenTile(4);
            // The policy view is found as the parent of the tile page's web view.
            var policy = (PolicyView)Top<TilePage>().WebView.Parent;
            var accept = policy.Children.OfType<Button>().Single();
            // After an explicit refresh, Accept must still be disabled, because nothing has been
            // scrolled yet.
            policy.Refresh(policy.DisplayedTile).Wait();
            Assert.False(accept.IsEnabled);

            // Scrolling the rendered page to its end is what enables Accept.
            WebViewRenderer.For(policy.WebView).ScrollToEnd();
            WaitFor(() => accept.IsEnabled, "Accept enabled");
            Looper(() => { ((IButtonController)accept).SendClicked(); return true; });

            WaitFor(() => Top<Page>() == newest, "the page before the policy");
            Assert.Single(Authentication.CurrentAccount.AcceptedPolicies.GetAllObjects());
            OpenTile(4);
            var label = ((PolicyView)Top<TilePage>().WebView.Parent).Children.OfType<Label>().Single();
            // On a second visit the Accept button is replaced by a label with the acceptance date.
            Assert.StartsWith("The above policy was accepted on ", label.Text);
        }

        [Fact]
        public void SettingsSwitchHistoryOffAndClearHistory()
        {
            OpenTile(2);
            var settings = Open(new SettingsPage());

            // Turns Keep history off, so tile 9, opened next, isn't added to the recent tiles,
            // which still hold only tile 2.
            Tap(settings, "Keep history");
            OpenTile(9);
            Assert.Equal(new[] { 2L }, App.model.GetRecentTiles().Select(t => t.ID));
            // Clear history is a setting cell, tapped through RowSelected, and it empties the list
            // at once.
            Tap(settings, "Clear history");
            Assert.Empty(App.model.GetRecentTiles());
        }

        [Fact]
        public void ResetFromSettingsShowsTheSplashThenAFreshHome()
        {
            // Keeps the current home page so the rebuilt one can be told apart from it.
            var home = NavHelper.NavigationStack[0];
            App.model.Tiles.GetObjectByID(2L).ToggleFavourite();
            bool splashShown = false;
            // Records whether the splash loader is pushed as a modal at any point during the
            // reset.
            HeadlessPlatform.App.ModalPushed += (sender, e) => splashShown |= e.Modal is SplashLoader;
            var settings = Open(new SettingsPage());
            // History is switched off first so the test can see the reset turn it back on.
            Tap(settings, "Keep history");

            Tap(settings, "Reset app");
            Alert("Reset App").Respond("Reset");
            WaitFor(() => ShowsHome() && NavHelper.NavigationStack[0] != home, "the new home page");

            Assert.True(splashShown);
            Assert.Empty(Authentication.CurrentAccount.Favourites.GetAllObjects());
            // Reads App's private static Resuming event through reflection. Exactly one handler
            // declared in LaunchManager shows that the restart left no second handler subscribed.
            var resuming = (Delegate)typeof(App).GetField("Resuming", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Single(resuming.GetInvocationList(), handler => handler.Method.DeclaringType == typeof(LaunchManager));
            var history = ((TableView)Open(new SettingsPage()).Content).Root.SelectMany(section => section).OfType<SwitchCell>().Single(c => c.Text == "Keep history");
            Assert.True(history.On);
        }
    }
}
