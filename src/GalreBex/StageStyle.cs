/*
 * Represents a stage's style record: raw CSS with a placeholder for an optional background image,
 * plus spinner, spacing and orientation settings. The background image is loaded from App.model by
 * backgroundImageID on demand, and ParsedCSS puts that image's local file path into the CSS.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GalreBex
{
    [DBTableSchema("stageStyle")]
    [XmlRoot("stageStyle")]
    public class StageStyle : DBObject, IDownloadable
    {
        private Resource _BackgroundImage;

        [DBColumnSchema(true)]
        [XmlElement("stageStyleID")]
        public long stageStyleID { get; set; }

        [DBColumnSchema]
        [XmlElement("cssBlock")]
        public string cssBlock { get; set; }

        [DBColumnSchema]
        [XmlElement("spinnerBackgroundColour")]
        public string spinnerBackgroundColour { get; set; }

        [DBColumnSchema]
        [XmlElement("tileSpacing")]
        public double tileSpacing { get; set; }

        [DBColumnSchema]
        [XmlElement("stageOrientation")]
        public string stageOrientation { get; set; }

        [DBColumnSchema]
        [XmlElement("backgroundImageID")]
        public long backgroundImageID { get; set; }

        [XmlIgnore]
        public override long ID
        {
            get { return stageStyleID; }
        }

        [XmlIgnore]
        public Resource BackgroundImage
        {
            get
            {
                // An ID of 0 means no image: no lookup is made, and the getter returns whatever
                // was assigned, which is null by default. A lookup result is cached until
                // MergeUpdate clears it.
                if (backgroundImageID != 0L && _BackgroundImage == null)
                {
                    _BackgroundImage = App.model.Resources.GetObjectByID(backgroundImageID, false);
                }
                return _BackgroundImage;
            }
            set { _BackgroundImage = value; }
        }

        public override void MergeUpdate(DBObject newObject)
        {
            StageStyle newStyle = newObject as StageStyle;
            if (newStyle != null)
            {
                base.MergeUpdate(newStyle);
                stageStyleID = newStyle.stageStyleID;
                cssBlock = newStyle.cssBlock;
                spinnerBackgroundColour = newStyle.spinnerBackgroundColour;
                stageOrientation = newStyle.stageOrientation;
                tileSpacing = newStyle.tileSpacing;
                backgroundImageID = newStyle.backgroundImageID;
                // Cleared so that the next read loads the image for the new ID.
                _BackgroundImage = null;
            }
        }

        public string ParsedCSS()
        {
            if (backgroundImageID != 0L)
            {
                // Every occurrence of ${backgroundImagePath} becomes the quoted local file path,
                // with the current UTC tick count as a query, so each call yields a different
                // string. Without an image, the placeholder becomes the empty quoted string ''.
                return cssBlock.Replace("${backgroundImagePath}", "'" + BackgroundImage.FilePath + "?" + DateTime.UtcNow.Ticks.ToString() + "'");
            }
            return cssBlock.Replace("${backgroundImagePath}", "''");
        }

        public override IEnumerable<DBObject> GetChildren()
        {
            // Only an image that exists is listed as a dependent.
            if (BackgroundImage != null)
            {
                yield return BackgroundImage;
            }
        }

        public StageStyle()
        {
        }
    }
}
