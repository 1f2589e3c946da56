/*
 * Holds tile styles and registers a built-in default named defaultTileStyle. Its CSS sets the
 * tile's height and background, and the placement and type of its heading, description and
 * thumbnail. Lookups by ID fall back to the style configured in Defaults and then to ID 0.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GalreBex
{
    [XmlRoot("tileStyleList")]
    public class TileStyleManager : DBCollection<TileStyle>
    {
        [XmlElement("tileStyle")]
        public override List<TileStyle> ObjectsToLoad { get; set; }

        [XmlElement("tileStyleIDToDelete")]
        public override List<long> ObjectIDsToDelete { get; set; }

        public TileStyleManager()
        {
            // The class name is the one used in every selector of cssBlock. The ${P} tokens stay
            // as literal text here, since nothing in this class replaces them. Font sizes scale
            // with viewport width: the heading gets 0.4vw / 12 * 12 * 11 = 4.4vw and the
            // description 0.4vw * 7 = 2.8vw. Vertically, the heading sits at 5%, the thumbnail
            // spans 25% to 75% (top 25%, height 50%) and the description starts at 76%, so the
            // blocks stack without overlapping. Created and modified times are fixed values.
            SetDefaultRecord(new TileStyle
            {
                cssClassName = "defaultTileStyle",
                cssBlock = ".defaultTileStyle { " +
                            "height: calc((50vw - ${P}vw) + 2 * (${P}vw - ${P}vw));" +
                            "} " +
                            ".defaultTileStyle.tile { " +
                            "background-color: #32D0D1; " +
                            "padding: 1%; " +
                            "} " +
                            ".defaultTileStyle .heading { " +
                            "color: #0D0E1F; " +
                            "font-weight: bold; " +
                            "display: block; " +
                            "font-size: calc((0.4vw / 12 * 12) * 11); " +
                            "top: 5%; " +
                            "left: 5%; " +
                            "font-family: futura, arial; " +
                            "padding: 1%; " +
                            "background-color: transparent; " +
                            "text-align: left; } " +
                            ".defaultTileStyle .description{ " +
                                "color: #000000; " +
                                "font-weight: 100; " +
                                "display: block; " +
                                "font-size: calc((0.4vw / 12 * 12) * 7); " +
                                "top: 76%; " +
                                "left: 5%; " +
                                "font-family: arial; " +
                                "padding: 1%; " +
                                "background-color: transparent; " +
                                "text-align: left; " +
                            "} " +
                            ".defaultTileStyle .thumb{ " +
                            "top: 25%; " +
                            "left: 0; " +
                            "right: 0; " +
                            "display: block; " +
                            "max-width: 100%; " +
                            "height: 50%; " +
                            "padding: 0; " +
                            "box-shadow: none; " +
                            "background-color: transparent; " +
                            "border: none; " +
                            "border-radius: 0px; " +
                            "transition: none; " +
                            "}",
                dateTimeCreated = "1970-01-01 00:00:00",
                dateTimeModified = "1970-01-01 00:00:00"
            });
        }

        /// <summary>
        /// ignoreMissingObject applies only to the first lookup; both fallbacks use the base
        /// default.
        /// </summary>
        public override TileStyle GetObjectByID(object objectID, bool ignoreMissingObject = false)
        {
            // A missing style falls back to the style named in Defaults, and when that is missing
            // too, to the built-in default style 0.
            return base.GetObjectByID(objectID, ignoreMissingObject) ?? base.GetObjectByID(App.model.Defaults.defaultTileStyleID) ?? base.GetObjectByID(0L);
        }
    }
}
