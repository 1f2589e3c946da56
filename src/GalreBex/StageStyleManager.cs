/*
 * Holds stage styles, with a built-in default that sets a white background and 0.5vw spacing.
 * Missing style IDs resolve to the default stage style ID taken from the app model's Defaults.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GalreBex
{
    [XmlRoot("stageStyleList")]
    public class StageStyleManager : DBCollection<StageStyle>
    {
        [XmlElement("stageStyle")]
        public override List<StageStyle> ObjectsToLoad { get; set; }

        [XmlElement("stageStyleIDToDelete")]
        public override List<long> ObjectIDsToDelete { get; set; }

        public StageStyleManager()
        {
            SetDefaultRecord(new StageStyle
            {
                cssBlock = "body { background-color: #FFFFFF; } .cellSpacing { padding: 0.5vw; } .container { padding: 0.5vw; }",
                tileSpacing = 0.5,
                stageOrientation = "BOTH",
                spinnerBackgroundColour = "#FFFFFF",
                dateTimeCreated = "1970-01-01 00:00:00",
                dateTimeModified = "1970-01-01 00:00:00"
            });
        }

        public override StageStyle GetObjectByID(object objectID, bool ignoreMissingObject = false)
        {
            // The fallback lookup passes no ignoreMissingObject, so it uses the base default of
            // false; TileStyleManager, by contrast, adds a further fallback to ID 0.
            return base.GetObjectByID(objectID, ignoreMissingObject) ?? base.GetObjectByID(App.model.Defaults.defaultStageStyleID);
        }
    }
}
