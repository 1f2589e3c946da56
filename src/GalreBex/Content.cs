/*
 * Maps a content row to a database table and XML element, and links it to one blob resource by
 * blobResourceID. The resource is fetched from the app model's resource collection on first read
 * and cached in _BlobResource. MergeUpdate copies a newer row's fields over this one and drops
 * that cache, so the next read follows the new ID. GetChildren exposes the resource as this
 * object's only child.
 */
using Serilog;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GalreBex
{
    [DBTableSchema("content")]
    [XmlRoot("content")]
    public class Content : DBObject, IDownloadable
    {
        [DBColumnSchema(isPrimaryID: true)]
        [XmlElement("contentID")]
        public long contentID { get; set; }

        [DBColumnSchema]
        [XmlElement("title")]
        public string title { get; set; }

        [DBColumnSchema]
        [XmlElement("blobResourceID")]
        public long blobResourceID { get; set; }

        [DBColumnSchema]
        [XmlElement("uuid")]
        public string uuid { get; set; }

        /// <summary>
        /// Cache for BlobResource; null means either not loaded yet or no resource at all.
        /// </summary>
        private Resource _BlobResource;

        [XmlIgnore]
        public override long ID => contentID;

        /// <summary>
        /// Read this only when a blob resource exists: with blobResourceID 0 and nothing assigned,
        /// BlobResource is null here.
        /// </summary>
        [XmlIgnore]
        public string FilePath => BlobResource.FilePath;

        [XmlIgnore]
        public Resource BlobResource
        {
            get
            {
                // An ID of 0 means no resource, so no lookup is made and null is returned.
                if (blobResourceID != 0 && _BlobResource == null)
                {
                    _BlobResource = App.model.Resources.GetObjectByID(blobResourceID);
                }
                return _BlobResource;
            }
            set
            {
                _BlobResource = value;
            }
        }

        public override void MergeUpdate(DBObject newObject)
        {
            // A newObject of any other type is ignored and nothing changes.
            if (newObject is Content newContent)
            {
                base.MergeUpdate(newContent);

                contentID = newContent.contentID;
                blobResourceID = newContent.blobResourceID;
                title = newContent.title;
                uuid = newContent.uuid;

                _BlobResource = null;
            }
        }

        public override IEnumerable<DBObject> GetChildren()
        {
            // Yields zero or one child, because a null resource is skipped.
            if (BlobResource != null)
            {
                yield return BlobResource;
            }
        }
    }
}
