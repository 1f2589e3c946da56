/*
 * Tests how the content model is fetched from the test server, merged into the database, and
 * turned into tiles, stages, colours, menus, resources and home-tile choices. Each test first
 * resets the server's sample content and the database. AppModel.UpdateModel then fetches and
 * merges the model and sets App.model. EditSample rewrites the server's model XML before an
 * update, so a test can change or delete items, and Item finds one item in a list by its id
 * element. Download progress is watched through ProgressNotifier, which can be awaited and reports
 * a percentage and the resources that failed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace GalreBex.Tests
{
    public class ContentModelTests
    {
        public ContentModelTests()
        {
            TestServer.ResetData();
            TestDevice.NewDatabase();
        }

        /// <summary>
        /// One minute ahead, in the database's date format, so an edited item is newer than the
        /// stored copy and the merge takes it.
        /// </summary>
        internal static string Later => DateUtil.ToSqlDateString(DateTime.UtcNow.AddMinutes(1));

        internal static void EditSample(Action<XElement> edit)
        {
            // The edit works on the server's file itself, so the next UpdateModel fetch returns
            // the changed content.
            var model = XDocument.Load(TestServer.AppFile);
            edit(model.Root);
            model.Save(TestServer.AppFile);
        }

        /// <summary>
        /// Ids are compared as text, so id 2 matches the element value "2"; Single throws if the id
        /// is missing or repeated, which keeps an edit from landing on the wrong item.
        /// </summary>
        internal static XElement Item(XElement model, string list, string idName, int id) =>
            model.Element(list).Elements().Single(e => (string)e.Element(idName) == id.ToString());

        [Fact]
        public void FirstUpdateFillsEveryListAndTheDefaults()
        {
            // This is the first update on an empty database, so every list is filled from the
            // sample content.
            var model = AppModel.UpdateModel().Result;

            Assert.Same(model, App.model);
            Assert.Equal("Sample Guidelines", model.Defaults.applicationName);
            Assert.Equal(8, model.Tiles.GetAllObjects().Count());
            Assert.Equal(Xamarin.Forms.Color.FromHex("#97172F"), model.Colors.ActionBarBackground);
            // The assertion checks the exact sequence, so stage 1's children must come back in
            // this order.
            Assert.Equal(new long[] { 2, 3, 4, 5, 9 }, model.Stages.GetObjectByID(1L).ChildTiles.Select(t => t.ID));
            Assert.Equal("Quick Guide", model.Tiles.GetObjectByID(2L).LinkedContent.title);
            Assert.Equal(13, model.SideMenuItems.GetAllObjects().Count());
            Assert.Equal(new[] { "sample.premium" }, model.ProductTiles.GetSkusForTile(5));
            Assert.Single(model.SharedResources.GetChildResources(101));
            Assert.Equal("Sample Guidelines", model.GetHomeTile().title);
            // A successful update records its time as the DateTimeModelUpdated parameter.
            Assert.NotEmpty(Parameters.GetParameter(Parameter.DateTimeModelUpdated));
        }

        [Fact]
        public void LaterUpdateChangesOnlyWhatChangedAndDeletes()
        {
            AppModel.UpdateModel().Wait();
            // Captured once, so the tile's new modified date and both deletions share the same
            // time.
            string later = Later;
            EditSample(model =>
            {
                var guide = Item(model, "tileList", "tileID", 2);
                guide.SetElementValue("title", "Quick Guide, Second Edition");
                guide.SetElementValue("dateTimeModified", later);
                // Deletions arrive as extra elements in the same list, each holding the id and a
                // deleted time.
                model.Element("tileList").Add(new XElement("tileIDToDelete", new XAttribute("deleted", later), 4));
                // Together with the tile deletion, this must remove tile 4 from storage and from
                // stage 1's children.
                model.Element("stageTileList").Add(new XElement("stageTileIDToDelete", new XAttribute("deleted", later), 3));
            });

            var updated = AppModel.UpdateModel().Result;

            Assert.Equal("Quick Guide, Second Edition", updated.Tiles.GetObjectByID(2L).title);
            Assert.Null(updated.Tiles.GetObjectByID(4L, true));
            Assert.DoesNotContain(4L, updated.Stages.GetObjectByID(1L).ChildTiles.Select(t => t.ID));
        }

        [Fact]
        public void RequiredAndContentResourcesDownloadAndUnzip()
        {
            ProgressNotifier splashBar = null;
            // The handler captures the notifier that the splash screen uses for required
            // resources; it is detached right after the update so later updates cannot replace it.
            EventHandler<DownloadBarEventArgs> onBar = (sender, e) => splashBar = e.Notifier;
            SplashLoader.LoadBarReady += onBar;
            var model = AppModel.UpdateModel().Result;
            SplashLoader.LoadBarReady -= onBar;

            // The notifier may already be complete; otherwise Wait gives it up to 30 seconds.
            Assert.True(splashBar.GetAwaiter().IsCompleted || Wait(splashBar));
            Assert.Equal(1.0, splashBar.DownloadPercentage);
            Assert.True(File.Exists(Path.Combine(AppSettings.ResourceLibraryPath, "res-style", "app.css")));

            var guide = model.Tiles.GetObjectByID(2L);
            // A new notifier over the guide's content downloadables drives that download, which
            // must finish with no failed resources and leave the unzipped file readable.
            var notifier = new ProgressNotifier(true, guide, new[] { guide.GetContentDownloadables() });
            Assert.True(Wait(notifier));
            Assert.Equal(1.0, notifier.DownloadPercentage);
            Assert.Empty(notifier.FailedResources);
            Assert.True(guide.LinkedContent.BlobResource.IsDownloaded);
            Assert.Contains("Minor Burns", File.ReadAllText(guide.LinkedContent.FilePath));
        }

        [Fact]
        public void ForbiddenResourceEndsForbiddenWithoutRetries()
        {
            // Tile 5 is the tile linked to sample.premium; the test server refuses its resource.
            var premium = AppModel.UpdateModel().Result.Tiles.GetObjectByID(5L).LinkedContent.BlobResource;

            // The wait must succeed, which means a forbidden answer ends the download instead of
            // retrying until the timeout; exactly one distinct error is recorded and no file is
            // written.
            Assert.True(premium.DownloadResources(true).Wait(TimeSpan.FromSeconds(30)));

            Assert.Equal(FileDownloadStatus.Forbidden, premium.FileDownloadStatus);
            Assert.Single(premium.Errors.Distinct());
            Assert.False(File.Exists(premium.FilePath));
            Assert.ThrowsAny<Exception>(() => premium.AsString().Result);
        }

        [Fact]
        public void PausedQueueStartsNothingUntilThePauseEndsAlsoWhileItsWorkerIdles()
        {
            // A queue with one worker, so a single idle worker is the case under test.
            var queue = new TaskQueue(1, "Test");
            var first = new Task(() => { });
            queue.Enqueue(first);
            // The first task finishing means the worker has already run and gone idle before the
            // pause is set.
            Assert.True(first.Wait(TimeSpan.FromSeconds(10)));

            var pause = new TaskCompletionSource<bool>();
            queue.Pause(pause.Task);
            var second = new Task(() => { });
            queue.Enqueue(second);

            // Not starting within 300 ms shows the pause holds even though the worker is idle;
            // completing the pause source must then let the queued task run.
            Assert.False(second.Wait(300));
            pause.SetResult(true);
            Assert.True(second.Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void StageRendersATileWithAMissingStyleAndFractionalSpacingInAnyCulture()
        {
            EditSample(model =>
            {
                // Style 999 for the tile and 998 as the default; rendering must still succeed and
                // emit the defaultTileStyle class.
                Item(model, "tileList", "tileID", 2).SetElementValue("tileStyleID", 999);
                model.Element("AppDefaults").SetElementValue("defaultTileStyleID", 998);
                model.Element("stageStyleList").Element("stageStyle").SetElementValue("tileSpacing", "0.5");
            });
            var home = AppModel.UpdateModel().Result.GetHomeTile();
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so culture-sensitive formatting would
            // print "0,5vw"; the view must print "0.5vw".
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string html = new GalreBex.ViewModels.CSHTML.StageView { Model = new RazorModel(home) }.GenerateString();
                Assert.Contains("margin: 0.5vw", html);
                Assert.Contains("defaultTileStyle", html);
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave other tests running
                // under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void HomeTileFollowsEntitlementAndSignInRules()
        {
            // Rule 2 gives tile 9 to holders of sample.premium without sign-in, at priority 5;
            // rule 3 gives tile 2 to signed-in users, at priority 1. So a signed-out user with no
            // entitlement keeps tile 1, a signed-in user gets tile 2, and an entitled signed-out
            // user gets tile 9.
            EditSample(model => model.Element("homeTileList").Add(
                new XElement("homeTile", new XElement("homeTileID", 2), new XElement("tileID", 9), new XElement("sku", "sample.premium"),
                    new XElement("authenticated", false), new XElement("priorityOrder", 5), new XElement("dateTimeModified", "2024-01-01 00:00:00")),
                new XElement("homeTile", new XElement("homeTileID", 3), new XElement("tileID", 2), new XElement("sku", ""),
                    new XElement("authenticated", true), new XElement("priorityOrder", 1), new XElement("dateTimeModified", "2024-01-01 00:00:00"))));
            var model = AppModel.UpdateModel().Result;
            Assert.Equal(1, model.GetHomeTile().ID);

            Authentication.SignIn("bob@example.com", "bob-pass").Wait();
            Assert.Equal(2, model.GetHomeTile().ID);
            Authentication.SignOut().Wait();

            // The entitlement is granted after sign-out, so the premium rule is shown to apply
            // without authentication.
            Authentication.CurrentAccount.Entitlements.GrantEntitlement("sample.premium", EntitlementSource.GoogleInAppPurchase, "order-1");

            Assert.Equal(9, model.GetHomeTile().ID);
        }

        [Fact]
        public void FirstStartWithoutServerHasNoDefaults()
        {
            string url = AppSettings.CONTENT_API_BASE_URL;
            // The content API now points at a path the test server does not serve, so the first
            // fetch fails; with no stored defaults UpdateModel throws NoDefaultsException, yet
            // App.model is still set.
            AppSettings.CONTENT_API_BASE_URL = TestServer.Url + "/unknown.example/";
            try
            {
                Assert.Throws<NoDefaultsException>(() => AppModel.UpdateModel().GetAwaiter().GetResult());
                Assert.NotNull(App.model);
            }
            finally
            {
                // Restored in finally so later tests reach the real sample content.
                AppSettings.CONTENT_API_BASE_URL = url;
            }
        }

        private static bool Wait(ProgressNotifier notifier)
        {
            // Awaiting the notifier inside Task.Run lets a timed Wait apply; the result is false
            // if the notifier is not done within 30 seconds.
            return System.Threading.Tasks.Task.Run(async () => await notifier).Wait(TimeSpan.FromSeconds(30));
        }
    }
}
