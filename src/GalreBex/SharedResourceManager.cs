/*
 * Holds rows that link a parent resource to a child resource, read from and written to XML, and
 * groups them by parent so that a resource's children can be listed. The manager registers that
 * grouping when it is built. Each row looks up its child on demand from the app's resource
 * collection and keeps it until a merge changes the row.
 */
using System.Collections.Generic;

namespace GalreBex
{
    [System.Xml.Serialization.XmlRoot("sharedResourceList")]
    public class SharedResourceManager : DBCollection<SharedResource>
    {
        [System.Xml.Serialization.XmlElement("sharedResource")]
        public override List<SharedResource> ObjectsToLoad { get; set; }

        [System.Xml.Serialization.XmlElement("sharedResourceIDToDelete")]
        public override List<long> ObjectIDsToDelete { get; set; }

        public SharedResourceManager() : base()
        {
            // GetChildResources reads the grouping registered here under the same property name,
            // so both calls must keep using the same name.
            Cache.CreateNonUniqueCache(nameof(SharedResource.parentID));
        }

        public IEnumerable<SharedResource> GetChildResources(long resourceID)
        {
            return Cache.GetFilteredCache(nameof(SharedResource.parentID), resourceID);
        }
        public IEnumerable<SharedResource> GetChildResources(Resource resource)
        {
            return GetChildResources(resource.ID);
        }
    }

    [DBTableSchema("sharedResource")]
    [System.Xml.Serialization.XmlRoot("sharedResource")]
    public class SharedResource : DBObject, IDownloadable
    {
        [System.Xml.Serialization.XmlIgnore]
        public override long ID { get { return sharedResourceID; } }

        [System.Xml.Serialization.XmlElement("sharedResourceID"), DBColumnSchema(true)]
        public long sharedResourceID { get; set; }

        [System.Xml.Serialization.XmlElement("parentID"), DBColumnSchema]
        public long parentID { get; set; }

        [System.Xml.Serialization.XmlElement("childID"), DBColumnSchema]
        public long childID { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public Resource Child
        {
            get
            {
                // Looked up on first read and then kept; MergeUpdate clears it so that a changed
                // childID is looked up again.
                if (_Child == null)
                    _Child = App.model.Resources.GetObjectByID(childID, false);

                return _Child;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool downloaded { get { return Child.IsDownloaded; } }

        Resource _Child;

        public override void MergeUpdate(DBObject newObject)
        {
            // Objects of any other type are ignored.
            if (newObject is SharedResource sResource)
            {
                base.MergeUpdate(sResource);

                sharedResourceID = sResource.sharedResourceID;
                parentID = sResource.parentID;
                childID = sResource.childID;
                _Child = null;
            }
        }

        public override IEnumerable<DBObject> GetChildren()
        {
            // A row has exactly one child, the resource its childID points at.
            yield return Child;
        }
    }
}
