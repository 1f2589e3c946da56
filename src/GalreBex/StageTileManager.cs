/*
 * Holds the links that place tiles on stages, indexed by parentStageID, and loads a stage's
 * children in sort order together with their tiles.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;

namespace GalreBex
{
    [XmlRoot("stageTileList")]
    public class StageTileManager : DBCollection<StageTile>
    {
        [XmlElement("stageTile")]
        public override List<StageTile> ObjectsToLoad { get; set; }

        [XmlElement("stageTileIDToDelete")]
        public override List<long> ObjectIDsToDelete { get; set; }

        public StageTileManager()
        {
            Cache.CreateNonUniqueCache("parentStageID");
        }

        public List<StageTile> GetStageChildren(long stageID)
        {
            var children = RunQuery("SELECT * FROM " + TableName + " WHERE parentStageID = " + stageID + " ORDER BY sortOrder ASC");
            var childTileIDs = children.Select(st => st.childTileID);
            // The return value is discarded; the child tiles are fetched in one call through the
            // tile collection before the list is returned.
            App.model.Tiles.GetObjectListByIDs(childTileIDs);
            return children;
        }

        public override void MergeUpdate(DBCollection<StageTile> UpdatedModel = null)
        {
            // Child lists are reset only when the update deletes stage tiles, and before the base
            // merge runs; when App.model is null the reset is skipped.
            if (UpdatedModel != null && UpdatedModel.ObjectIDsToDelete.Count > 0)
            {
                App.model?.Stages.ResetChildLists();
            }

            base.MergeUpdate(UpdatedModel);
        }
    }
}
