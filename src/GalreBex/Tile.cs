using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Web;

#if !__MOBILE__
using GalreBexCore;
#endif

namespace GalreBex
{
    [DBTableSchema(CTABLE_NAME)]
    [XmlRootAttribute("tile")]
    public class Tile : DBObject, IDownloadable
    {
        public const String CTABLE_NAME = "tile";
        public const String CCOLUMN_TILEID = "tileID";
        public const String CCOLUMN_TILEACTION = "tileAction";
        public const String CCOLUMN_LINKEDURL = "linkedUrl";
        public const String CCOLUMN_LINKEDSTAGEID = "linkedStageID";
        public const String CCOLUMN_LINKEDRESPONSIVECONTENTID = "linkedResponsiveContentID";
        public const String CCOLUMN_TILESTYLEID = "tileStyleID";
        public const String CCOLUMN_THUMBNAILIMAGEID = "thumbnailImageID";
        public const String CCOLUMN_SMALLTHUMBNAILIMAGEID = "smallThumbnailImageID";
        public const String CCOLUMN_ACCESSTYPE = "accessType";
        public const String CCOLUMN_ABSTRACTTEXT = "abstractText";
        public const String CCOLUMN_SHORTABSTRACTTEXT = "shortAbstractText";
        public const String CCOLUMN_TITLE = "title";
        public const String CCOLUMN_NAME = "name";
        public const String CCOLUMN_UUID = "uuid";
        public const String CCOLUMN_SHORTTITLE = "shortTitle";
        public const String CCOLUMN_AUTHOR = "author";
        public const String CCOLUMN_KEYWORDS = "keywords";
        public const String CCOLUMN_AVAILABLESTARTDATE = "availableStartDate";
        public const String CCOLUMN_AVAILABLEENDDATE = "availableEndDate";
        public const String CCOLUMN_HIDETITLEFROMNAVBAR = "hideTitleFromNavbar";
        public const String CCOLUMN_ENABLEPULLTOREFRESH = "enablePullToRefresh";
        public const String CCOLUMN_ENABLENAVBAR = "enableNavBar";
        public const String CCOLUMN_ENABLEFAVOURITETOOL = "enableFavouriteTool";
        public const String CCOLUMN_ONCLICKBASE64 = "onClickBase64";

        public Tile() : base()
        {
        }

        [DBColumnSchema(true)]
        [XmlElementAttribute(CCOLUMN_TILEID)]
        public Int64 tileID { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_TILEACTION)]
        public String tileAction { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_LINKEDURL)]
        public String linkedUrl { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_LINKEDSTAGEID)]
        public Int64 linkedStageID { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_LINKEDRESPONSIVECONTENTID)]
        public Int64 linkedResponsiveContentID { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_TILESTYLEID)]
        public Int64 tileStyleID { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_THUMBNAILIMAGEID)]
        public Int64 thumbnailImageID { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_SMALLTHUMBNAILIMAGEID)]
        public Int64 smallThumbnailImageID { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_ACCESSTYPE)]
        public TileAccessType accessType { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_ABSTRACTTEXT)]
        public String abstractText { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_SHORTABSTRACTTEXT)]
        public String shortAbstractText { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_TITLE)]
        public String title { get; set; }
        public string titleUrlDecoded
        {
            get
            {
                return HttpUtility.HtmlDecode(title);
            }
        }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_HIDETITLEFROMNAVBAR)]
        public Boolean hideTitleFromNavbar { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_NAME)]
        public String name { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_UUID)]
        public String uuid { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_SHORTTITLE)]
        public String shortTitle { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_AUTHOR)]
        public String author { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_KEYWORDS)]
        public String keywords { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_AVAILABLESTARTDATE)]
        public String availableStartDate { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_AVAILABLEENDDATE)]
        public String availableEndDate { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_ENABLEPULLTOREFRESH)]
        public Boolean enablePullToRefresh { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_ENABLENAVBAR)]
        public Boolean enableNavBar { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_ENABLEFAVOURITETOOL)]
        public Boolean enableFavouriteTool { get; set; }
        [DBColumnSchema]
        [XmlElementAttribute(CCOLUMN_ONCLICKBASE64)]
        public String onClickBase64 { get; set; }
        [DBColumnSchema]
        [XmlIgnore]
        public String dateTimeAccessed { get; set; }

        [XmlIgnore]
        public override Int64 ID { get { return tileID; } }

        [XmlIgnore]
        public string DisplayTitle
        {
            get
            {
                // Check if this is linked to a sub-stage, and use stage title instead, if required
                switch (tileAction)
                {
                    case "LINKTOSTAGE":
                        if (!String.IsNullOrEmpty(LinkedStage?.title))
                            return LinkedStage.title;
                        break;
                    case "LINKTOCONTENT":
                        if (!String.IsNullOrEmpty(LinkedContent?.title))
                            return LinkedContent.title;
                        break;                    
                }
                return titleUrlDecoded;
            }
        }

        private string _OnClick;

        [XmlIgnore]
        public string OnClick
        {
            get
            {
                if (_OnClick == null)
                {                    
                    // Check for direct action overrides (eg. javascript execution)
                    if (tileAction == "APPINSTRUCTION")
                    {
                        // Javascript call
                        if (String.IsNullOrEmpty(onClickBase64))
                        {
                            _OnClick = $"onclick=\"invokeAppInstruction(event, '{linkedUrl}');\"";
                        }
                        else
                        {
                            _OnClick = $"onclick=\"{OnClickFunctionName}(event);\"";
                        }
                    }
                    else
                    {
                        _OnClick = tileAction != "NOTHING" ? $"onclick=\"Mimetra.navigation.navTo({tileID.ToString()});\"" : "";
                    }
                }
                return _OnClick;
            }
        }

        public string OnClickFunctionName
        {
            get
            {
                return $"runTileJS_{ID.ToString()}";
            }
        }

        private String _DecodedOnClickAction;

        [XmlIgnore]
        public string DecodedOnClickAction
        {
            get
            {
                if (_DecodedOnClickAction == null && !String.IsNullOrEmpty(onClickBase64))
                {
                    string decoded = Encoding.UTF8.GetString(Convert.FromBase64String(onClickBase64));
                    _DecodedOnClickAction = JavascriptService.BuildFunction(decoded, OnClickFunctionName);
                }
                return _DecodedOnClickAction;
            }
        }

        [XmlIgnore]
        public HashSet<string> ProductSkus { get => App.model.ProductTiles.GetSkusForTile(tileID); }
        public bool IsFavourite => Authentication.CurrentAccount.Favourites.IsFavourite(this);
        public bool IsNew => App.model.GetNewestTiles().Contains(this) && !App.model.GetRecentTiles().Contains(this);
        public bool IsEntitledForAccess => Authentication.CurrentAccount.Entitlements.IsEntitledForAccess(this);
        public bool IsEntitledForVisibility => Authentication.CurrentAccount.Entitlements.IsEntitledForVisibility(this);
        public bool IsAvailable
        {
            get
            {
                var now = DateUtil.ServerTimeNow;
                if (StartDate != null && !(StartDate < now))
                    return false;
                if (EndDate != null)
                    return !(EndDate <= now);
                return true;
            }
        }

        public string SearchString
        {
            get
            {
                var annotationsColumn = "";
                if (Annotations != null && Annotations.Any())
                {
                    annotationsColumn = string.Join("|", Annotations.Select(x => x.Text));
                }
                return string.Join("|", new[] { title, abstractText, this.keywords, annotationsColumn });
            }
        }

        // These objects are lazy-loaded on first request using the linkedID, then cached for all subsequent uses
        private DateTime? _StartDate;
        [XmlIgnore]
        public DateTime? StartDate
        {
            get
            {
                if (!string.IsNullOrEmpty(availableStartDate) && _StartDate == null)
                {
                    _StartDate = DateUtil.ToDateTime(availableStartDate, DateUtil.SqlDateFormat);
                }
                return _StartDate;
            }
        }

        private DateTime? _EndDate;
        [XmlIgnore]
        public DateTime? EndDate
        {
            get
            {
                if (!string.IsNullOrEmpty(availableEndDate) && _EndDate == null)
                {
                    _EndDate = DateUtil.ToDateTime(availableEndDate, DateUtil.SqlDateFormat);
                }
                return _EndDate;
            }
        }
        private Resource _ThumbnailImage;
        [XmlIgnore]
        public Resource ThumbnailImage
        {
            get
            {
                if (thumbnailImageID != 0 && _ThumbnailImage == null)
                {
                    _ThumbnailImage = App.model.Resources.GetObjectByID(thumbnailImageID);
                }
                return _ThumbnailImage;
            }
        }
        private Resource _SmallThumbnailImage;
        [XmlIgnore]
        public Resource SmallThumbnailImage
        {
            get
            {
                if (smallThumbnailImageID != 0 && _SmallThumbnailImage == null)
                {
                    _SmallThumbnailImage = App.model.Resources.GetObjectByID(smallThumbnailImageID);
                }
                return _SmallThumbnailImage;
            }
        }
        private TileStyle _TileStyle;
        [XmlIgnore]
        public TileStyle TileStyle
        {
            get
            {
                if (_TileStyle == null)
                {
                    _TileStyle = App.model.TileStyles.GetObjectByID(tileStyleID);
                }
                return _TileStyle;
            }
        }
        private Content _LinkedContent;
        [XmlIgnore]
        public Content LinkedContent
        {
            get
            {
                if (linkedResponsiveContentID != 0 && _LinkedContent == null)
                {
                    _LinkedContent = App.model.ContentItems.GetObjectByID(linkedResponsiveContentID);
                }
                return _LinkedContent;
            }
        }
        private Stage _LinkedStage;
        [XmlIgnore]
        public Stage LinkedStage
        {
            get
            {
                if (_LinkedStage == null)
                {
                    _LinkedStage = App.model.Stages.GetObjectByID(linkedStageID);
                }
                return _LinkedStage;
            }
        }
        [XmlIgnore]
        public HashSet<Annotation> Annotations
        {
            get => Authentication.CurrentAccount.Annotations.GetAnnotationsForTile(this);
        }

        public void SetAccessedDate()
        {
            // With history off the cached tile keeps its time too, so Recent stops growing.
            if (ID > 0 && UserSettings.AllowHistory)
            {
                dateTimeAccessed = DateUtil.ToSqlDateString(DateUtil.ServerTimeNow);
                App.model.Tiles.SetAccessed(tileID, dateTimeAccessed);
            }
        }

        public void ToggleFavourite()
        {
            Authentication.CurrentAccount.Favourites.Toggle(this);
        }

        public override void MergeUpdate(DBObject newObject)
        {
            if (newObject is Tile newTile)
            {
                base.MergeUpdate(newTile);
                this.tileID = newTile.tileID;
                this.name = newTile.name;
                this.uuid = newTile.uuid;
                this.tileAction = newTile.tileAction;
                this.linkedUrl = newTile.linkedUrl;
                this.linkedStageID = newTile.linkedStageID;
                this.linkedResponsiveContentID = newTile.linkedResponsiveContentID;
                this.tileStyleID = newTile.tileStyleID;
                this.thumbnailImageID = newTile.thumbnailImageID;
                this.smallThumbnailImageID = newTile.smallThumbnailImageID;
                this.accessType = newTile.accessType;
                this.abstractText = newTile.abstractText;
                this.shortAbstractText = newTile.shortAbstractText;
                this.title = newTile.title;
                this.shortTitle = newTile.shortTitle;
                this.author = newTile.author;
                this.keywords = newTile.keywords;
                this.availableStartDate = newTile.availableStartDate;
                this.availableEndDate = newTile.availableEndDate;
                this.enableNavBar = newTile.enableNavBar;
                this.enableFavouriteTool = newTile.enableFavouriteTool;
                this.enablePullToRefresh = newTile.enablePullToRefresh;
                this.hideTitleFromNavbar = newTile.hideTitleFromNavbar;
                this.onClickBase64 = newTile.onClickBase64;
                this._ThumbnailImage = null;
                this._LinkedStage = null;
                this._LinkedContent = null;
                this._TileStyle = null;
                this._SmallThumbnailImage = null;
                this._StartDate = null;
                this._EndDate = null;
                this._OnClick = null;
                this._DecodedOnClickAction = null;
            }
        }

        public string TileHTML(TileStyle style)
        {
            if (Authentication.CurrentAccount.Entitlements.IsEntitledForVisibility(this))
                return GenerateHTML(style);
            else
                return "";
        }

        private String GenerateHTML(TileStyle style)
        {
            if (IsAvailable)
            {
                style = (style == null) ? TileStyle : style;
                StringBuilder outputString = new StringBuilder("", 10000);

                outputString.AppendFormat("<div class=\"col-md-{0} col-sm-{1} col-xsl-{2} col-xs-{3} cellSpacing {4}\">\n", style.col_md, style.col_sm, style.col_xsl, style.col_xs, style?.cssClassName);

                // Use style override for tile HTML, if supplied
                if (style?.TileStyleResource != null)
                {
                    String resource = style.TileStyleResource.FilePath;
                    if (resource.EndsWith(".html", StringComparison.OrdinalIgnoreCase) || resource.EndsWith(".htm", StringComparison.OrdinalIgnoreCase))
                    {
                        outputString.AppendFormat("        <div class=\"htmlTile\" {0} >\n", OnClick);
                        outputString.AppendFormat("            <iframe scrolling='no' src='{0}'></iframe>\n", GetPlatformResourcePath(style.TileStyleResource));
                        outputString.AppendFormat("        </div>\n");
                    }
                    else if (resource.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase) || resource.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase) || resource.EndsWith(".webm", StringComparison.OrdinalIgnoreCase))
                    {
                        outputString.AppendFormat("        <div class=\"videoTile tile\">\n");
                        outputString.AppendFormat("            <video no-controls playsinline onloadedmetadata=\"resizeVideo(this);\" >\n");
                        outputString.AppendFormat("                <source src='{0}' type='video/{1}'></source>\n", GetPlatformResourcePath(style.TileStyleResource), style.TileStyleResource.FileExtension);
                        outputString.AppendFormat("            </video>\n");
                        outputString.AppendFormat("            <div class=\"videoOverlay\">&nbsp;\n");
                        outputString.AppendFormat("                <div class=\"centerButton play\">\n");
                        outputString.AppendFormat("                    <span class=\"glyphicon glyphicon-play playButton\"></span>\n");
                        outputString.AppendFormat("                    <span class=\"glyphicon glyphicon-repeat replayButton\"></span>\n");
                        outputString.AppendFormat("                </div>\n");
                        outputString.AppendFormat("            </div>\n");
                        outputString.AppendFormat("            <span class=\"glyphicon glyphicon-resize-full fullscreenButton\"></span>");
                        outputString.AppendFormat("        </div>\n");
                    }
                }
                else
                {
                    outputString.AppendFormat("    <div class=\"tile\" {0} >\n", OnClick);
                    outputString.AppendFormat("        <div class=\"contentContainer\">\n");
                    if (!String.IsNullOrEmpty(title))
                    {
                        outputString.AppendFormat("            <span class=\"heading\">{0}</span>\n", title);
                    }
                    if (!String.IsNullOrEmpty(abstractText))
                    {
                        outputString.AppendFormat("            <span class=\"description\">{0}</span>\n", abstractText);
                    }
                    if (thumbnailImageID != 0)
                    {
                        var path = GetPlatformResourcePath(ThumbnailImage);
                        outputString.AppendFormat("            <img class=\"thumb\" src=\"{0}\"/>\n", path);
                    }
                    outputString.AppendFormat("        </div>\n");
                    outputString.AppendFormat("    </div>\n");
                }
                outputString.AppendFormat("</div>\n");

                return outputString.ToString();
            }
            return "";
        }

        private string GetPlatformResourcePath(Resource resource)
        {
            if (resource == null)
                return "";

            return $"{resource.FilePath}?{DateTime.UtcNow.Ticks}";
        }

        public IEnumerable<IDownloadable> GetContentDownloadables()
        {
            if (IsEntitledForAccess)
            {
                // Download associated content, if available
                if (LinkedStage != null)
                {
                    yield return LinkedStage;
                }

                if (LinkedContent != null)
                {
                    yield return LinkedContent;
                }
            }
        }

        public override IEnumerable<DBObject> GetChildren()
        {
            if (IsEntitledForAccess)
            {
                // Download associated content, if available
                if (LinkedStage != null)
                {
                    yield return LinkedStage;
                }

                if (UserSettings.AllowAutoContentDownloads && LinkedContent != null)
                {
                    yield return LinkedContent;
                }
            }

            if (IsEntitledForVisibility)
            {
                if (ThumbnailImage != null)
                {
                    yield return ThumbnailImage;
                }
                if (SmallThumbnailImage != null)
                {
                    yield return SmallThumbnailImage;
                }

                yield return TileStyle;
            }
        }
    }
}
