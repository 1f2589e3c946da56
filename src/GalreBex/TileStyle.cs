using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;

#if !__MOBILE__
using GalreBexCore;
#endif

namespace GalreBex
{
    [DBTableSchema(CTABLE_NAME)]
    [XmlRootAttribute("tileStyle")]
    public sealed class TileStyle : DBObject, IDownloadable
    {
        public const String CTABLE_NAME = "tileStyle";
        public const String CCOLUMN_TILESTYLEID = "tileStyleID";
        public const String CCOLUMN_CSSBLOCK = "cssBlock";
        public const String CCOLUMN_CSSCLASSNAME = "cssClassName";
        public const String CCOLUMN_TILESTYLERESOURCEID = "tileStyleResourceID";
        public const String CCOLUMN_BACKGROUNDIMAGEID = "backgroundImageID";
        public const String CCOLUMN_TITLEOVERRIDE = "titleOverride";
        public const String CCOLUMN_TITLEIMAGEONLY = "titleImageOnly";
        public const String CCOLUMN_TITLEBACKGROUNDIMAGEID = "titleBackgroundImageID";
        public const String CCOLUMN_DESCRIPTIONOVERRIDE = "descriptionOverride";
        public const String CCOLUMN_DESCRIPTIONIMAGEONLY = "descriptionImageOnly";
        public const String CCOLUMN_DESCRIPTIONBACKGROUNDIMAGEID = "descriptionBackgroundImageID";
        public const String CCOLUMN_COLXS = "col_xs";
        public const String CCOLUMN_COLXSL = "col_xsl";
        public const String CCOLUMN_COLSM = "col_sm";
        public const String CCOLUMN_COLMD = "col_md";

        public TileStyle() : base()
        {
        }

        [DBColumnSchema(true)]
        [XmlElementAttribute(CCOLUMN_TILESTYLEID)]
        public Int64 tileStyleID { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_CSSBLOCK)]
        public String cssBlock { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_CSSCLASSNAME)]
        public String cssClassName { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_TILESTYLERESOURCEID)]
        public Int64 tileStyleResourceID { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_BACKGROUNDIMAGEID)]
        public Int64 backgroundImageID { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_TITLEOVERRIDE)]
        public String titleOverride { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_TITLEIMAGEONLY)]
        public Boolean titleImageOnly { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_TITLEBACKGROUNDIMAGEID)]
        public Int64 titleBackgroundImageID { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_DESCRIPTIONOVERRIDE)]
        public String descriptionOverride { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_DESCRIPTIONIMAGEONLY)]
        public Boolean descriptionImageOnly { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_DESCRIPTIONBACKGROUNDIMAGEID)]
        public Int64 descriptionBackgroundImageID { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_COLXS)]
        public int col_xs { get; set; } = 12; // Maximum 12 per row
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_COLXSL)]
        public int col_xsl { get; set; } = 12; // Maximum 12 per row
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_COLSM)]
        public int col_sm { get; set; } = 12; // Maximum 12 per row
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_COLMD)]
        public int col_md { get; set; } = 12; // Maximum 12 per row
        

        [XmlIgnore]
        public override Int64 ID { get { return tileStyleID; } }

        // These resources are lazy-loaded on first request using the linkedID, then cached for all subsequent uses
        private Resource _TileStyleResource;
        [XmlIgnore]
        public Resource TileStyleResource
        {
            get
            {
                if (tileStyleResourceID != 0 && _TileStyleResource == null)
                {
                    _TileStyleResource = App.model.Resources.GetObjectByID(tileStyleResourceID);
                }
                return _TileStyleResource;
            }
        }

        private Resource _BackgroundImage;
        [XmlIgnore]
        public Resource BackgroundImage
        {
            get
            {
                if (backgroundImageID != 0 && _BackgroundImage == null)
                {
                    _BackgroundImage = App.model.Resources.GetObjectByID(backgroundImageID);
                }
                return _BackgroundImage;
            }
        }

        private Resource _TitleBackgroundImage;
        [XmlIgnore]
        public Resource TitleBackgroundImage
        {
            get
            {
                if (titleBackgroundImageID != 0 && _TitleBackgroundImage == null)
                {
                    _TitleBackgroundImage = App.model.Resources.GetObjectByID(titleBackgroundImageID);
                }
                return _TitleBackgroundImage;
            }
        }

        private Resource _DescriptionBackgroundImage;
        [XmlIgnore]
        public Resource DescriptionBackgroundImage
        {
            get
            {
                if (descriptionBackgroundImageID != 0 && _DescriptionBackgroundImage == null)
                {
                    _DescriptionBackgroundImage = App.model.Resources.GetObjectByID(descriptionBackgroundImageID);
                }
                return _DescriptionBackgroundImage;
            }
        }

        public override void MergeUpdate(DBObject newObject)
        {
            if (newObject is TileStyle)
            {
                var newStyle = newObject as TileStyle;
                base.MergeUpdate(newStyle);
                this.tileStyleID = newStyle.tileStyleID;
                this.cssBlock = newStyle.cssBlock;
                this.cssClassName = newStyle.cssClassName;
                this.backgroundImageID = newStyle.backgroundImageID;
                this.tileStyleResourceID = newStyle.tileStyleResourceID;
                this.titleOverride = newStyle.titleOverride;
                this.titleImageOnly = newStyle.titleImageOnly;
                this.titleBackgroundImageID = newStyle.titleBackgroundImageID;
                this.descriptionOverride = newStyle.descriptionOverride;
                this.descriptionImageOnly = newStyle.descriptionImageOnly;
                this.titleOverride = newStyle.titleOverride;
                this.descriptionBackgroundImageID = newStyle.descriptionBackgroundImageID;
                this.col_xs = newStyle.col_xs;
                this.col_xsl = newStyle.col_xsl;
                this.col_sm = newStyle.col_sm;
                this.col_md = newStyle.col_md;

                _DescriptionBackgroundImage = null;
                _TitleBackgroundImage = null;
                _BackgroundImage = null;
                _TileStyleResource = null;
            }
        }

        public string ParsedCSS(double intendedPadding)
        {
            StringBuilder outputString = new StringBuilder(cssBlock, 10000);
            string bgImagePath = "";

            outputString.Replace("${P}", intendedPadding.ToString(CultureInfo.InvariantCulture));
            if (this.backgroundImageID != 0)
            {
                bgImagePath = $"'{BackgroundImage.FilePath}?{DateTime.UtcNow.Ticks}'";
            }
            outputString.Replace("${backgroundImagePath}", bgImagePath);

            return outputString.ToString();
        }

        public override IEnumerable<DBObject> GetChildren()
        {
            if (TileStyleResource != null)
            {
                yield return TileStyleResource;
            }
            if (this.TitleBackgroundImage != null)
            {
                yield return this.TitleBackgroundImage;
            }
            if (this.DescriptionBackgroundImage != null)
            {
                yield return this.DescriptionBackgroundImage;
            }
            if (this.BackgroundImage != null)
            {
                yield return this.BackgroundImage;
            }
        }
    }
}
