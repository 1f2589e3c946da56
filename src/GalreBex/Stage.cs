/*
 * Represents a stage record that groups tiles under a stage style and builds the CSS and
 * click-action script used to display the stage. Its style and its tile links are looked up
 * through App.model on first access and cached until MergeUpdate clears them, and GetChildren
 * exposes both for download.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace GalreBex
{
    [DBTableSchema("stage")]
    [XmlRoot("stage")]
    public class Stage : DBObject, IDownloadable
    {
        /// <summary>
        /// Caches filled lazily from stageStyleID and stageID; MergeUpdate resets both so that the
        /// next read loads the records for the new IDs.
        /// </summary>
        private StageStyle _StageStyle;
        private List<StageTile> _Children;

        [DBColumnSchema(true)]
        [XmlElement("stageID")]
        public long stageID { get; set; }

        [DBColumnSchema]
        [XmlElement("stageStyleID")]
        public long stageStyleID { get; set; }

        [DBColumnSchema]
        [XmlElement("title")]
        public string title { get; set; }

        [DBColumnSchema]
        [XmlElement("openTo")]
        public string openTo { get; set; }

        [XmlIgnore]
        public override long ID
        {
            get { return stageID; }
        }

        [XmlIgnore]
        public StageStyle StageStyle
        {
            get
            {
                if (_StageStyle == null)
                {
                    _StageStyle = App.model.StageStyles.GetObjectByID(stageStyleID, false);
                }
                return _StageStyle;
            }
            set { _StageStyle = value; }
        }

        [XmlIgnore]
        public List<StageTile> Children
        {
            get
            {
                if (_Children == null)
                {
                    _Children = App.model.StageTiles.GetStageChildren(stageID);
                }
                return _Children;
            }
            set { _Children = value; }
        }

        [XmlIgnore]
        public IEnumerable<Tile> ChildTiles
        {
            // Each link yields its tile, so two links to the same tile produce that tile twice.
            get { return Children.Select(stageTile => stageTile.Tile); }
        }

        public override void MergeUpdate(DBObject newObject)
        {
            Stage newStage = newObject as Stage;
            if (newStage != null)
            {
                base.MergeUpdate(newStage);
                stageID = newStage.stageID;
                stageStyleID = newStage.stageStyleID;
                title = newStage.title;
                openTo = newStage.openTo;
                _Children = null;
                _StageStyle = null;
            }
        }

        public string ParsedStyles()
        {
            // The stage's own CSS comes first, followed by one block per distinct tile style among
            // the links, each using the stage's tileSpacing. A style shared by several tiles is
            // emitted only once. 10000 is only the builder's starting capacity.
            StringBuilder styles = new StringBuilder(StageStyle.ParsedCSS(), 10000);
            foreach (StageTile stageTile in IEnumerableExtensions.DistinctBy(Children, o => o.TileStyle))
            {
                styles.AppendLine();
                styles.Append(stageTile.TileStyle.ParsedCSS(StageStyle.tileSpacing));
            }
            styles.AppendLine();
            return styles.ToString();
        }

        public string ParsedActions()
        {
            StringBuilder actions = new StringBuilder("", 10000);
            // Tiles whose decoded click action is null or empty are skipped, and each remaining
            // action is followed by a line break. With no actions the result is an empty string.
            foreach (Tile tile in Children.Where(ts => !string.IsNullOrEmpty(ts.Tile.DecodedOnClickAction)).Select(ts => ts.Tile))
            {
                actions.Append(tile.DecodedOnClickAction);
                actions.AppendLine();
            }
            return actions.ToString();
        }

        public override IEnumerable<DBObject> GetChildren()
        {
            // Tile links come first and the stage style last.
            foreach (StageTile stageTile in Children)
            {
                yield return stageTile;
            }
            yield return StageStyle;
        }

        public Stage()
        {
        }
    }
}
