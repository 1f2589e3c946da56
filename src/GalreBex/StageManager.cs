/*
 * Holds stages loaded from XML and registers a fallback record titled No Stage that opens to
 * CONTENTVIEW.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GalreBex
{
    [XmlRoot("stageList")]
    public class StageManager : DBCollection<Stage>
    {
        [XmlElement("stage")]
        public override List<Stage> ObjectsToLoad { get; set; }

        [XmlElement("stageIDToDelete")]
        public override List<long> ObjectIDsToDelete { get; set; }

        public StageManager()
        {
            SetDefaultRecord(new Stage
            {
                title = "No Stage",
                openTo = "CONTENTVIEW",
                dateTimeCreated = "1970-01-01 00:00:00",
                dateTimeModified = "1970-01-01 00:00:00"
            });
        }

        public void ResetChildLists()
        {
            // Sets Children to null on every cached stage, dropping its child list;
            // StageTileManager calls this when stage tiles are deleted.
            foreach (Stage stage in Cache.GetCachedObjects())
            {
                stage.Children = null;
            }
        }
    }
}
