using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace GalreBex.Tests
{
    public class DataLayerTests
    {
        public DataLayerTests()
        {
            TestDevice.NewDatabase();
        }

        /// <summary>
        /// modified defaults to a fixed date, so an XML update carrying the same date counts as
        /// unchanged.
        /// </summary>
        private static Tile NewTile(long id, string uuid, string modified = "2024-01-01 00:00:00") => new Tile
        {
            tileID = id,
            uuid = uuid,
            title = "Tile " + id,
            tileAction = "LINKTOSTAGE",
            accessType = TileAccessType.VISIBLE_LOCKED_UNTIL_SIGNIN,
            enableNavBar = true,
            dateTimeCreated = "2024-01-01 00:00:00",
            dateTimeModified = modified
        };

        private static List<string> Columns(string table)
        {
            var names = new List<string>();
            foreach (SqliteDataReader reader in Database.ExecuteQuery($"PRAGMA table_info({table})"))
                names.Add(reader.GetString(reader.GetOrdinal("name")));
            return names;
        }

        [Fact]
        public void TableIsCreatedFromItsClassAndRowsRoundTrip()
        {
            Assert.Contains("uuid", Columns("tile"));
            Assert.Contains("dateTimeModified", Columns("tile"));

            new TileManager().SaveRecord(NewTile(7, "tile-7"));
            var tiles = new TileManager();
            // A second manager, so the row is read back from the database and not taken from the
            // instance that saved it.
            var loaded = tiles.GetObjectByID(7L);

            Assert.Equal("tile-7", loaded.uuid);
            Assert.Equal(TileAccessType.VISIBLE_LOCKED_UNTIL_SIGNIN, loaded.accessType);
            Assert.True(loaded.enableNavBar);
            // A lookup by uuid must return the same instance as the lookup by id within one
            // manager.
            Assert.Same(loaded, tiles.GetObjectByID("tile-7"));
        }

        [Fact]
        public void MergeFromXmlAddsUpdatesOnlyChangedRowsDeletesAndAddsColumns()
        {
            var tiles = new TileManager();
            tiles.SaveRecord(NewTile(1, "one"));
            tiles.SaveRecord(NewTile(2, "two"));
            tiles.SaveRecord(NewTile(3, "three"));

            // Tile 1 keeps its modified date, so its stored title "Tile 1" stays despite the XML.
            // Tile 2 has a later date and is updated. Tile 4 is new, tile 3 is deleted, and the
            // undeclared colour and shade elements become columns.
            var update = XMLUtil.DeserializeObject<TileManager>(@"<tileList>
  <tile><tileID>1</tileID><uuid>one</uuid><tileAction>LINKTOSTAGE</tileAction><accessType>1</accessType><title>Same date</title>
    <dateTimeCreated>2024-01-01 00:00:00</dateTimeCreated><dateTimeModified>2024-01-01 00:00:00</dateTimeModified></tile>
  <tile><tileID>2</tileID><uuid>two</uuid><tileAction>LINKTOSTAGE</tileAction><accessType>1</accessType><title>Changed</title>
    <dateTimeCreated>2024-01-01 00:00:00</dateTimeCreated><dateTimeModified>2024-02-01 00:00:00</dateTimeModified><colour>red</colour></tile>
  <tile><tileID>4</tileID><uuid>four</uuid><tileAction>NOTHING</tileAction><accessType>1</accessType><title>New</title>
    <dateTimeCreated>2024-01-01 00:00:00</dateTimeCreated><dateTimeModified>2024-01-01 00:00:00</dateTimeModified><shade>dark</shade></tile>
  <tileIDToDelete>3</tileIDToDelete>
</tileList>");
            tiles.MergeUpdate(update);

            var stored = new TileManager();
            Assert.Equal("Tile 1", stored.GetObjectByID(1L).title);
            Assert.Equal("Changed", stored.GetObjectByID(2L).title);
            Assert.Equal("New", stored.GetObjectByID(4L).title);
            Assert.Null(stored.GetObjectByID(3L, true));
            Assert.Contains("colour", Columns("tile"));
            Assert.Contains("shade", Columns("tile"));
            // The undeclared element's value must be stored in its new column, not only create it.
            var colour = Database.ExecuteQuery("SELECT colour FROM tile WHERE tileID = 2").Select(r => r.GetString(0)).Single();
            Assert.Equal("red", colour);

            // A failed merge reports itself, also with no XML attached to its error.
            var clash = XMLUtil.DeserializeObject<TileManager>(@"<tileList><tile><tileID>9</tileID><uuid>one</uuid><tileAction>NOTHING</tileAction><accessType>1</accessType>
    <dateTimeCreated>2024-01-01 00:00:00</dateTimeCreated><dateTimeModified>2024-01-01 00:00:00</dateTimeModified></tile></tileList>");
            Assert.Contains("Merge Errors", Record.Exception(() => stored.MergeUpdate(clash)).ToString());
        }

        [Fact]
        public void ColourUpdateWithoutAValueMergesAndFallsBack()
        {
            var colours = new ColorManager();
            colours.SaveRecord(new MimetraColor { colorID = 5, name = "Text", hexValue = "#112233", dateTimeCreated = "2024-01-01 00:00:00", dateTimeModified = "2024-01-01 00:00:00" });

            // The newer colour has no hexValue; it still merges, and GetColor then returns the
            // fallback passed to it, here red.
            colours.MergeUpdate(XMLUtil.DeserializeObject<ColorManager>(@"<colorList><color><colorID>5</colorID><name>Body text</name>
  <dateTimeCreated>2024-01-01 00:00:00</dateTimeCreated><dateTimeModified>2024-02-01 00:00:00</dateTimeModified></color></colorList>"));

            Assert.Equal(Xamarin.Forms.Color.Red, colours.GetColor((AppColor)5, Xamarin.Forms.Color.Red));
        }

        [Fact]
        public void SingleRecordTableMergesSavesAndLoads()
        {
            // theme is not a declared property, so the first merge adds it as a column of
            // appDefault.
            string xml = @"<AppDefaults><applicationName>Sample</applicationName><defaultTileStyleID>3</defaultTileStyleID>
  <openMenuWithSwipe>true</openMenuWithSwipe><dateTimeModified>2024-01-01 00:00:00</dateTimeModified><theme>light</theme></AppDefaults>";
            var defaults = new AppDefaults();
            defaults.MergeUpdate(XMLUtil.DeserializeObject<AppDefaults>(xml));
            // The column exists now; a second merge with the same element must still be saved.
            defaults.MergeUpdate(XMLUtil.DeserializeObject<AppDefaults>(xml.Replace("Sample", "Renamed")));

            var loaded = new AppDefaults();
            // LoadFromDB reads the stored single row back into a new instance.
            loaded.LoadFromDB();
            Assert.Equal("Renamed", loaded.applicationName);
            Assert.Equal(3, loaded.defaultTileStyleID);
            Assert.True(loaded.openMenuWithSwipe);
            Assert.Contains("theme", Columns("appDefault"));
        }

        [Fact]
        public void MutableCollectionReportsUnsyncedAndDeletedAndSoftDeletesServerRows()
        {
            var favourites = new FavouritesManager();
            var server = new Favourite { favouriteID = 11, tileUUID = "one", dateTimeCreated = "2024-01-01 00:00:00", dateTimeModified = "2024-01-01 00:00:00" };
            // synced is set after the object is built, which marks the row as one the server
            // already holds.
            server.synced = true;
            favourites.SaveRecord(server);
            // Adding a tile creates a local, unsynced favourite that holds the tile's uuid.
            favourites.Add(NewTile(2, "two"));

            var loaded = new FavouritesManager();
            Assert.Equal(new[] { "two" }, loaded.GetUnsyncedObjects().Select(f => f.tileUUID));
            var serverRow = loaded.GetObjectByID(11L);
            var localRow = loaded.GetUnsyncedObjects().Single();

            // The server row is soft-deleted so its id can still be reported, the local row is
            // removed outright, and the null call must be ignored without error.
            loaded.DeleteObject(serverRow);
            loaded.DeleteObject(localRow);
            loaded.DeleteObject(null);

            var after = new FavouritesManager();
            // Only id 11 is reported as deleted, and neither row shows up in GetAllObjects.
            Assert.Equal(new long[] { 11 }, after.GetDeletedObjectIDs());
            Assert.Empty(after.GetAllObjects());
            Assert.Null(after.GetObjectByID(localRow.ID, true));
            Assert.False(after.IsFavourite(NewTile(1, "one")));
        }

        [Fact]
        public void MutatedRecordIsSaved()
        {
            var entitlements = new EntitlementManager();
            entitlements.GrantEntitlement("sample.pro", EntitlementSource.GoogleInAppPurchase, "t1", null, "2030-01-01 00:00:00");
            var granted = new EntitlementManager().GetEntitlementFromSku("sample.pro");

            // Setting the property alone must write through to the database, since a fresh manager
            // reads the new expiry.
            granted.expiryDate = "2031-01-01 00:00:00";

            Assert.Equal("2031-01-01 00:00:00", new EntitlementManager().GetEntitlementFromSku("sample.pro").expiryDate);
            // The SKU "Bad SKU" is refused with a JSException.
            Assert.Throws<JSException>(() => entitlements.GrantEntitlement("Bad SKU", EntitlementSource.ServerGranted));
        }

        [Fact]
        public void SchemaChangeMarksTablesNotUpToDateAndEmptyingKeepsFixedTables()
        {
            // A separate file, deleted first, so initialisation starts with no tables at all.
            string path = Path.Combine(AppSettings.AppDirectory, "schema.sqlite");
            File.Delete(path);
            Database.InitializeNewDatabase(path);
            Assert.True(DBTableSchema.AllTablesUpToDate);
            new TileManager().SaveRecord(NewTile(5, "five"));

            // Recording a different schema for tile makes the next initialisation treat it as out
            // of date, which also sets NeedsDataReset.
            Database.VersionControl.SetVersion("tile", "tileID INTEGER PRIMARY KEY");
            Database.InitializeNewDatabase(path);
            Assert.False(DBTableSchema.AllTablesUpToDate);
            Assert.True(VersionUtil.NeedsDataReset);

            // Emptying clears the tile rows but keeps the version records, so tile's recorded
            // version is still present.
            Database.EmptyNonFixedTables();
            Assert.Empty(Database.ExecuteQuery("SELECT * FROM tile").Select(r => r.GetInt64(0)).ToList());
            Assert.NotNull(Database.VersionControl.GetVersion("tile"));

            // After the tables are emptied, a further initialisation brings every table up to date
            // again.
            Database.InitializeNewDatabase(path);
            Assert.True(DBTableSchema.AllTablesUpToDate);
        }

        [Fact]
        public void DefaultRecordSurvivesEmptyTableAndNeedsNoUuid()
        {
            var tiles = new TileManager();
            // Record 0, "No Tile", exists on a fresh table and must survive EmptyTable both in a
            // new manager and in the manager that emptied it.
            Assert.Equal("No Tile", tiles.GetObjectByID(0L).title);

            tiles.EmptyTable();

            Assert.Equal("No Tile", new TileManager().GetObjectByID(0L)?.title);
            Assert.Equal("No Tile", tiles.GetObjectByID(0L).title);
        }

        [Fact]
        public void UnknownElementsOnlyBecomeColumnsWithSafeNames()
        {
            var styles = XMLUtil.DeserializeObject<StageStyleManager>(@"<stageStyleList><stageStyle><stageStyleID>2</stageStyleID>
  <dateTimeModified>2024-01-01 00:00:00</dateTimeModified><bad-name>x</bad-name></stageStyle></stageStyleList>");
            new StageStyleManager().MergeUpdate(styles);

            // "bad-name" is not a plain identifier, so it must not become a column, while the row
            // itself still merges.
            Assert.DoesNotContain("bad-name", Columns("stageStyle"));
            Assert.NotNull(new StageStyleManager().GetObjectByID(2L, true));
        }

        [Fact]
        public void ParametersAndSettingsPersistWithDefaults()
        {
            // A stored version that differs from AppSettings.MimetraVersion calls for a data
            // reset; storing the current version clears that.
            Parameters.SaveParameter(Parameter.LastKnownVersion, "0.6.5");
            Assert.Equal("0.6.5", Parameters.GetParameter(Parameter.LastKnownVersion));
            Assert.True(VersionUtil.NeedsDataReset);
            Parameters.SaveParameter(Parameter.LastKnownVersion, AppSettings.MimetraVersion);
            Assert.False(VersionUtil.NeedsDataReset);

            // With the stored value null, the setting falls back to the AppSettings default.
            Parameters.SaveParameter(Setting.AllowHistory, null);
            Assert.Equal(AppSettings.AllowHistory, UserSettings.AllowHistory);
            UserSettings.AllowHistory = false;
            Assert.False(UserSettings.AllowHistory);
            UserSettings.AllowHistory = true;
        }
    }
}
