/*
 * Manages resource records and their files under AppSettings.ResourceLibraryPath, which the
 * constructor creates if it is absent. Local resources are found by hashing the file name to an ID
 * and probing upward past IDs held by other names. Files come either from a URL download or from
 * string contents, and each path saves the record with SaveRecord. Deletion removes the file
 * through DeleteResource before the row is dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace GalreBex
{
    [XmlRoot("resourceList")]
    public class ResourceManager : DBCollection<Resource>
    {
        [XmlElement("resource")]
        public override List<Resource> ObjectsToLoad { get; set; }

        [XmlElement("resourceIDToDelete")]
        public override List<long> ObjectIDsToDelete { get; set; }

        public ResourceManager()
        {
            Cache.CreateUniqueCache("resourceUUID");

            if (!Directory.Exists(AppSettings.ResourceLibraryPath))
            {
                Directory.CreateDirectory(AppSettings.ResourceLibraryPath);
            }
        }

        public List<Resource> GetRequiredResources()
        {
            return RunQuery("SELECT * FROM " + TableName + " WHERE required = 1;");
        }

        public Resource GetLocalResource(string fileName, bool ignoreMissingObject = false)
        {
            // Probes IDs starting at the file name's hash. If hash 500 holds a resource with
            // another name, ID 501 is tried next, and so on, until a matching name or a free ID is
            // reached.
            long hash = HashingUtil.HashToLong(fileName);
            Resource resource = App.model.Resources.GetObjectByID(hash, true);
            while (resource != null && resource.fileName != fileName)
            {
                hash += 1;
                resource = App.model.Resources.GetObjectByID(hash, true);
            }

            // By default a missing name is an error; the create and delete callers pass
            // ignoreMissingObject to get null instead.
            if (resource == null && !ignoreMissingObject)
            {
                throw new FileNotFoundException("ERROR: There is no file with the name: " + fileName);
            }

            return resource;
        }

        public async Task<Resource> CreateResourceFromURL(string fileName, string url, bool overwrite)
        {
            Resource resource = GetLocalResource(fileName, ignoreMissingObject: true);

            bool newRes = false;
            if (resource == null)
            {
                resource = new Resource(fileName);
                // Cached before the download, so the same name resolves to this object in the
                // meantime; the catch block removes it again if the download fails.
                CacheObject(resource);
                newRes = true;
            }

            // An already downloaded file is kept unless overwrite is set; in that case the
            // existing record is returned unchanged.
            if (!resource.IsDownloaded || overwrite)
            {
                try
                {
                    string destPath = resource.FilePath;

                    // DownloadData blocks and buffers the whole body in memory. It runs before
                    // FileMode.Create truncates the file, so a failed overwrite keeps the old copy.
                    byte[] body;
                    using (WebClient wc = new WebClient())
                    {
                        body = wc.DownloadData(url);
                    }
                    using (FileStream fileStream = new FileStream(destPath, FileMode.Create,
                    FileAccess.Write, FileShare.None,
                    bufferSize: 16384, useAsync: true))
                    {
                        await new MemoryStream(body).CopyToAsync(fileStream);
                        // The size is taken from the written stream, so bites and
                        // TotalBitesDownloaded equal the byte count on disk.
                        resource.bites = fileStream.Length;
                        resource.TotalBitesDownloaded = resource.bites;
                    }

                    SaveRecord(resource);
                }
                catch (Exception)
                {
                    // Only a resource created by this call is removed from the cache; a
                    // pre-existing one stays. The exception is rethrown either way.
                    if (newRes)
                    {
                        RemoveCachedObject(resource);
                    }
                    throw;
                }
            }

            return resource;
        }

        public void SaveLocalResource(string fileName, string contents, bool overwrite)
        {
            Resource resource = GetLocalResource(fileName, ignoreMissingObject: true);

            if (resource == null)
            {
                Resource newResource = new Resource(fileName, contents);
                // A new resource is saved before it is cached; an existing one is rewritten only
                // when overwrite is set, and otherwise this throws.
                SaveRecord(newResource);
                CacheObject(newResource);
            }
            else
            {
                if (overwrite == true)
                {
                    resource.Write(contents);
                    SaveRecord(resource);
                }
                else
                {
                    throw new Exception("ERROR: The file " + fileName + " is already created. Need to specify overwrite flag.");
                }
            }
        }

        public void DeleteLocalResource(string fileName)
        {
            Resource resource = GetLocalResource(fileName, ignoreMissingObject: true);

            // Only resources flagged as local are deleted; a missing name or a non-local resource
            // is left alone without error.
            if (resource != null && resource.localResource == true)
            {
                DeleteFromTable(resource.ID);
            }
        }

        public void CancelAllDownloads()
        {
            PriorityTaskQueue.CancelAll();
        }

        public override void DeleteFromTable(long rowID)
        {
            Resource resource = GetObjectByID(rowID, true);

            if (resource != null)
            {
                // The file is removed before the row; an ID with no resource skips both steps.
                resource.DeleteResource();
                base.DeleteFromTable(rowID);
            }
        }
    }
}
