/*
 * Links a tile into a stage at a sort position and can override the tile's style. The tile and the
 * effective style are resolved through App.model on first access and cached until MergeUpdate. The
 * same effective style drives TileHTML and is listed by GetChildren together with the tile and its
 * thumbnails.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GalreBex
{
    [DBTableSchema("stageTile")]
    [XmlRoot("stageTile")]
    public class StageTile : DBObject, IDownloadable
    {
        /// <summary>
        /// Caches for the linked tile and the effective style; MergeUpdate resets them so they
        /// reload for the new IDs.
        /// </summary>
        private Tile _Tile;
        private TileStyle _TileStyle;

        [DBColumnSchema(true)]
        [XmlElement("stageTileID")]
        public long stageTileID { get; set; }

        [DBColumnSchema]
        [XmlElement("parentStageID")]
        public long parentStageID { get; set; }

        [DBColumnSchema]
        [XmlElement("childTileID")]
        public long childTileID { get; set; }

        [DBColumnSchema]
        [XmlElement("sortOrder")]
        public int sortOrder { get; set; }

        [DBColumnSchema]
        [XmlElement("overrideTileStyleID")]
        public long overrideTileStyleID { get; set; }

        [XmlIgnore]
        public override long ID
        {
            get { return stageTileID; }
        }

        [XmlIgnore]
        public Tile Tile
        {
            get
            {
                if (_Tile == null)
                {
                    _Tile = App.model.Tiles.GetObjectByID(childTileID, false);
                }
                return _Tile;
            }
            set { _Tile = value; }
        }

        [XmlIgnore]
        public TileStyle TileStyle
        {
            get
            {
                if (_TileStyle == null)
                {
                    // An override ID above 0 wins. An ID of 0 or below falls back to the tile's
                    // own style, which loads the tile first. For example, overrideTileStyleID 7
                    // fetches TileStyle 7, while 0 uses Tile.TileStyle.
                    if (overrideTileStyleID > 0L)
                    {
                        _TileStyle = App.model.TileStyles.GetObjectByID(overrideTileStyleID, false);
                    }
                    else
                    {
                        _TileStyle = Tile.TileStyle;
                    }
                }
                return _TileStyle;
            }
            set { _TileStyle = value; }
        }

        public override void MergeUpdate(DBObject newObject)
        {
            StageTile newStageTile = newObject as StageTile;
            if (newStageTile != null)
            {
                base.MergeUpdate(newStageTile);
                stageTileID = newStageTile.stageTileID;
                parentStageID = newStageTile.parentStageID;
                childTileID = newStageTile.childTileID;
                sortOrder = newStageTile.sortOrder;
                overrideTileStyleID = newStageTile.overrideTileStyleID;
                _Tile = null;
                _TileStyle = null;
            }
        }

        public string TileHTML()
        {
            // The tile is rendered with the effective style, which is the override rather than the
            // tile's own style when an override is set.
            return Tile.TileHTML(TileStyle);
        }

        public override IEnumerable<DBObject> GetChildren()
        {
            // A tile the user may not see contributes nothing, not even itself. Otherwise, missing
            // thumbnails are skipped, and the style is listed before the tile.
            if (Tile.IsEntitledForVisibility)
            {
                if (Tile.ThumbnailImage != null)
                {
                    yield return Tile.ThumbnailImage;
                }
                if (Tile.SmallThumbnailImage != null)
                {
                    yield return Tile.SmallThumbnailImage;
                }
                yield return TileStyle;
                yield return Tile;
            }
        }

        public StageTile()
        {
        }
    }
}
