/*
 * Holds the app's content as one object made of manager lists, and XML serialization uses the same
 * class to read the content server's update reply. UpdateModel builds App.model from the database
 * when there is none. It then posts the subscriber to the updates endpoint with the last update
 * time, merges each list of the reply into the current managers, stores the request time and
 * starts the required downloads. Each list merges on its own, so a MergeException in one list is
 * logged and the others still merge. Lookups such as GetTileByID forward to the managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace GalreBex
{
    /// <summary>
    /// The app's content: every list of the content server and the defaults, backed by the
    /// database. The same class carries an update from the server, holding only what changed.
    /// </summary>
    [XmlRoot("appModel")]
    public class AppModel
    {
        /// <summary>
        /// Each element name maps one list of the server's XML onto its manager; a list missing
        /// from the reply stays null and Merge skips it.
        /// </summary>
        [XmlElement("AppDefaults")]
        public AppDefaults Defaults { get; set; }

        [XmlElement("colorList")]
        public ColorManager Colors { get; set; }

        [XmlElement("resourceList")]
        public ResourceManager Resources { get; set; }

        [XmlElement("sharedResourceList")]
        public SharedResourceManager SharedResources { get; set; }

        [XmlElement("tileStyleList")]
        public TileStyleManager TileStyles { get; set; }

        [XmlElement("stageStyleList")]
        public StageStyleManager StageStyles { get; set; }

        [XmlElement("tileList")]
        public TileManager Tiles { get; set; }

        [XmlElement("stageList")]
        public StageManager Stages { get; set; }

        [XmlElement("stageTileList")]
        public StageTileManager StageTiles { get; set; }

        [XmlElement("contentList")]
        public ContentManager ContentItems { get; set; }

        [XmlElement("productTileList")]
        public ProductTileManager ProductTiles { get; set; }

        [XmlElement("homeTileList")]
        public HomeTileManager HomeTiles { get; set; }

        [XmlElement("sideMenuList")]
        public SideMenuManager SideMenuItems { get; set; }

        /// <summary>
        /// These lookups forward to the managers, so they need a model whose lists are set, as
        /// FromDatabase builds.
        /// </summary>
        public Tile GetHomeTile() => HomeTiles.GetHomeTile();

        public Tile GetTileByID(long tileID) => Tiles.GetObjectByID(tileID);

        public Tile GetTileByUUID(string uuid) => Tiles.GetTileByUUID(uuid);

        public IEnumerable<Tile> GetNewestTiles() => Tiles.GetNewestTiles();

        public IEnumerable<Tile> GetRecentTiles() => Tiles.GetRecentTiles();

        public IEnumerable<Tile> GetSearchableTiles() => Tiles.GetSearchableTiles();

        /// <summary>
        /// Builds the model from the database.
        /// </summary>
        private static AppModel FromDatabase()
        {
            // Every manager is created new, with colours following the current dark-mode setting;
            // only Defaults is loaded explicitly here.
            var model = new AppModel
            {
                Defaults = new AppDefaults(),
                Colors = new ColorManager { InDarkMode = AppSettings.DarkModeEnabled },
                Resources = new ResourceManager(),
                SharedResources = new SharedResourceManager(),
                TileStyles = new TileStyleManager(),
                StageStyles = new StageStyleManager(),
                Tiles = new TileManager(),
                Stages = new StageManager(),
                StageTiles = new StageTileManager(),
                ContentItems = new ContentManager(),
                ProductTiles = new ProductTileManager(),
                HomeTiles = new HomeTileManager(),
                SideMenuItems = new SideMenuManager()
            };
            model.Defaults.LoadFromDB();
            return model;
        }

        /// <summary>
        /// Brings App.model up to date: it is built from the database when there is none, then the
        /// content server's changes since the last update are merged in and the required downloads
        /// start behind the splash bar. Throws NoDefaultsException when there are still no defaults,
        /// as on a first start without the server.
        /// </summary>
        public static async Task<AppModel> UpdateModel()
        {
            // Built once; later calls reuse and update the same instance.
            if (App.model == null)
                App.model = FromDatabase();
            var model = App.model;

            SplashLoader.UpdateText("Checking for updates");
            // Taken before the request is sent, so the next update's since window starts no later
            // than this request.
            string requestTime = DateUtil.ServerNowString;
            try
            {
                string lastUpdate = Parameters.GetParameter(Parameter.DateTimeModelUpdated);
                // With no stored time the since parameter is left out and the whole content is
                // asked for; the time is escaped because its format holds a space and colons.
                string reply = await new HttpRequest
                {
                    UriString = Path.Combine(AppSettings.CONTENT_API_BASE_URL, AppSettings.GET_UPDATES_ENDPOINT)
                        + (string.IsNullOrEmpty(lastUpdate) ? "" : "?since=" + Uri.EscapeDataString(lastUpdate)),
                    PostData = XMLUtil.SerializeObject(Authentication.Subscriber),
                    SendingSensitiveData = true
                }.SendAsync();

                SplashLoader.UpdateText("Updating content");
                model.Merge(XMLUtil.DeserializeObject<AppModel>(reply));
                // Saved only once Merge returns, so a failed request or parse keeps the old time
                // and the next update asks for the same changes again.
                Parameters.SaveParameter(Parameter.DateTimeModelUpdated, requestTime);
            }
            catch (Exception e)
            {
                // The app carries on with the content it already has.
                Logger.Error(e, "AppModel.UpdateModel(): the content server's updates could not be loaded.");
            }

            // Defaults serve as the test for content: with no dateTimeModified from the database
            // or the server there is nothing to show.
            if (string.IsNullOrEmpty(model.Defaults.dateTimeModified))
                throw new NoDefaultsException("There is no content yet, and the content server could not be reached.");

            model.StartRequiredDownloads();
            return model;
        }

        private void Merge(AppModel update)
        {
            // Defaults is a single object, not a DBCollection, so it merges here with its own
            // catch.
            if (update.Defaults != null)
            {
                try
                {
                    Defaults.MergeUpdate(update.Defaults);
                }
                catch (MergeException e)
                {
                    Logger.Error(e, "AppModel.Merge(): the defaults failed to merge.");
                }
            }
            Merge(Colors, update.Colors);
            Merge(Resources, update.Resources);
            Merge(SharedResources, update.SharedResources);
            Merge(TileStyles, update.TileStyles);
            Merge(StageStyles, update.StageStyles);
            Merge(Tiles, update.Tiles);
            Merge(Stages, update.Stages);
            Merge(StageTiles, update.StageTiles);
            Merge(ContentItems, update.ContentItems);
            Merge(ProductTiles, update.ProductTiles);
            Merge(HomeTiles, update.HomeTiles);
            Merge(SideMenuItems, update.SideMenuItems);
            // Runs after every list has merged, so it sees all of them in their merged state.
            Stages.ResetChildLists();
        }

        private static void Merge<T>(DBCollection<T> current, DBCollection<T> update) where T : DBObject, new()
        {
            if (update == null)
                return;
            // Only MergeException is caught here; any other exception leaves Merge, skips the
            // remaining lists and the saved time, and is logged by UpdateModel.
            try
            {
                current.MergeUpdate(update);
            }
            catch (MergeException e)
            {
                // The items that failed stay in the update, so both sides of each failure are kept.
                e.CurrentXML = XMLUtil.SerializeObject(current.GetObjectListByIDs(update.ObjectsToLoad.Select(o => o.ID)));
                e.NewXML = XMLUtil.SerializeObject(update.ObjectsToLoad);
                Logger.Error(e, $"AppModel.Merge(): the {current.TableName} list failed to merge.");
            }
        }

        /// <summary>
        /// Downloads the required resources and the home tile's first levels behind the splash
        /// bar.
        /// </summary>
        private void StartRequiredDownloads()
        {
            Tile home = GetHomeTile();
            // The home tile is passed both as the notifier's tile and as a one-item list of
            // downloadables, next to the required resources.
            var notifier = new ProgressNotifier(true, home, new IEnumerable<IDownloadable>[] { Resources.GetRequiredResources(), home.AsIEnumerable() });
            // When nothing is left to download, the splash is completed at once and no bar is
            // shown.
            if (notifier.IsCompleted)
                SplashLoader.ForceComplete();
            else
                SplashLoader.InjectLoadBar(notifier);
        }
    }
}
