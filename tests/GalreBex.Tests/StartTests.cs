/*
 * Starts the app the way Android does and checks its first screen, the data reset after a table
 * layout change, and the navigation stack's rules. It also holds the helpers ScreenTests imports
 * statically. Looper runs a read on the main looper and returns its value, and WaitFor polls a
 * condition through Looper until a deadline. ShowsHome tells when the home tile page is alone on
 * the stack and fully loaded, and StartApp launches MainActivity and waits for that state.
 */
using System;
using System.Linq;
using System.Threading;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GalreBex.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Each test gets reset server data and a new database; unlike ScreenTests, the app is
        /// started only inside the tests that need it.
        /// </summary>
        public StartTests()
        {
            TestServer.ResetData();
            TestDevice.NewDatabase();
        }

        /// <summary>
        /// Waits for a condition the app reaches on its own threads.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            // The condition is checked before the deadline, so it runs at least once. It is then
            // polled every 50 ms, about 600 checks in the default 30 seconds.
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!Looper(condition))
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        internal static T Looper<T>(Func<T> read)
        {
            T value = default;
            // read runs on the main looper so UI objects are used on their own thread. Its result
            // is carried out through the captured value, which stays default if read never runs.
            Android.OS.Looper.MainLooper.Run(() => value = read());
            return value;
        }

        /// <summary>
        /// True only when the root page is the platform's top page, exactly one page is on the
        /// stack, and that tile page's web view has a rendered document and has finished loading.
        /// </summary>
        internal static bool ShowsHome() => HeadlessPlatform.TopPage() == App.RootPage && App.RootPage != null
            && NavHelper.NavigationStack.Count == 1 && NavHelper.NavigationStack[0] is TilePage page
            && page.WebView != null && WebViewRenderer.For(page.WebView)?.Document != null && !page.IsLoading;

        /// <summary>
        /// Starts the app as Android does and waits for its home page.
        /// </summary>
        internal static TilePage StartApp()
        {
            // Clearing RootPage first stops ShowsHome from matching the previous start's home
            // page.
            App.RootPage = null;
            new PriviNix.MainActivity().PerformCreate(null);
            WaitFor(ShowsHome, "the home page");
            // The cast holds because ShowsHome has already required a TilePage.
            return (TilePage)NavHelper.NavigationStack[0];
        }

        [Fact]
        public void StartsFromMainActivityToTheHomeStage()
        {
            var home = StartApp();

            Assert.Equal(1, home.DisplayedTile.ID);
            string page = WebViewRenderer.For(home.WebView).Document.Body.TextContent;
            Assert.Contains("Quick Guide", page);
            Assert.Contains("Premium Protocols", page);
            // A start also stores the app's version as the last known version.
            Assert.Equal(AppSettings.MimetraVersion, Parameters.GetParameter(Parameter.LastKnownVersion));
        }

        [Fact]
        public void ChangedTableLayoutResetsTheDataOnTheNextStart()
        {
            StartApp();
            // Records a different layout for the content table, so the next start sees it as
            // changed.
            Database.VersionControl.SetVersion("content", "contentID INTEGER PRIMARY KEY");
            Database.ExecuteNonQuery("INSERT INTO content (contentID) VALUES (999)");

            // The next start opens the database twice, in MainActivity and in LaunchManager.
            App.model = null;
            StartApp();

            // The inserted row is gone, which shows the data was reset, and every table matches
            // its schema again.
            Assert.Empty(Database.ExecuteQuery("SELECT contentID FROM content WHERE contentID = 999"));
            Assert.True(DBTableSchema.AllTablesUpToDate);
        }

        [Fact]
        public void NavigationKeepsItsStackRules()
        {
            StartApp();
            // Both local functions read their counts on the main looper.
            int Pages() => Looper(() => NavHelper.NavigationStack.Count);
            int Modals() => Looper(() => HeadlessPlatform.App.NavigationProxy.ModalStack.Count);

            NavHelper.NavTo(new NewestListPage());
            WaitFor(() => Pages() == 2, "the newest list");
            // Opening a list while a list is on top replaces it, so the count stays at two.
            NavHelper.NavTo(new SearchListPage());
            WaitFor(() => NavHelper.NavigationStack.Last() is SearchListPage, "the search list");
            Assert.Equal(2, Pages());

            // overwrite replaces the top page as well, again keeping two pages.
            NavHelper.NavTo(App.model.Tiles.GetObjectByID(2L), overwrite: true);
            WaitFor(() => (NavHelper.NavigationStack.Last() as TilePage)?.DisplayedTile.ID == 2, "the guide over the list");
            Assert.Equal(2, Pages());

            NavHelper.NavToModal(3L);
            WaitFor(() => Modals() == 1, "the modal page");
            // With a modal open, overwrite replaces the page inside the modal's NavigationPage
            // rather than a page in the main stack.
            NavHelper.NavTo(App.model.Tiles.GetObjectByID(9L), overwrite: true);
            WaitFor(() => ((HeadlessPlatform.TopPage() as NavigationPage)?.CurrentPage as TilePage)?.DisplayedTile.ID == 9, "the modal page replaced");
            Assert.Equal(1, Modals());

            Android.OS.Looper.MainLooper.Run(HeadlessPlatform.BackButton);
            WaitFor(() => Modals() == 0, "the modal page closed");
            // A null modal page opens nothing and leaves the main stack at two pages.
            NavHelper.NavToModal((Page)null);
            Assert.Equal(2, Pages());
        }
    }
}
