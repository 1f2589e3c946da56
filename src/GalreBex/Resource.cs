/*
 * Models a downloadable file record that is stored in the database and in XML. It fetches the file
 * from the content server as a zip, unpacks it into a folder named by its UUID, and reports status
 * and byte progress through events. DownloadResources builds a canceller, a download task and an
 * unzip task as one pair and hands the download task to PriorityTaskQueue. DownloadResource
 * retries the HTTP fetch and its finally block starts the paired unzip task, and UnzipResource
 * then either unpacks the zip or settles a cancelled state before the pair is cleared. Resources
 * made with the file-name constructor are local and are written through Write and Append, which
 * refuse any other resource. Paths, status and the error list are filled lazily and reset by
 * MergeUpdate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace GalreBex
{
    [DBTableSchema("resource")]
    [XmlRoot("resource")]
    public class Resource : DBObject, IDownloadable
    {
        /// <summary>
        /// Maximum number of fetch attempts per download in DownloadResource.
        /// </summary>
        private const int RETRY_TIMES = 3;

        /// <summary>
        /// While this holds the enum's default value, the getter derives a status from the disk.
        /// </summary>
        private FileDownloadStatus _FileDownloadStatus;
        /// <summary>
        /// Byte count at the last ProgressChanged event; the TotalBitesDownloaded setter measures
        /// its throttle from this value.
        /// </summary>
        private long LastReportedBites;
        private long _TotalBitesDownloaded;
        private string _FolderPath;
        private string _FilePath;
        private string _ZipPath;
        /// <summary>
        /// DownloadCanceller, UnzipTask and DownloadTask are created together in DownloadResources
        /// and cleared together by RemoveDownloadTasks; the canceller identifies which download
        /// pair is current.
        /// </summary>
        private CancellationTokenSource DownloadCanceller;
        private Task UnzipTask;
        private Task DownloadTask;
        /// <summary>
        /// Collects fetch, unzip and zip-deletion failures across downloads until MergeUpdate
        /// discards the list; the Errors property creates it on first use.
        /// </summary>
        private List<Exception> _Errors;

        public event EventHandler<DownloadStatusEventArgs> StatusChanged;
        public event EventHandler<DownloadPercentageEventArgs> ProgressChanged;

        [DBColumnSchema(true)]
        [XmlElement("resourceID")]
        public long resourceID { get; set; }

        [DBColumnSchema]
        [XmlElement("resourceUUID")]
        public string resourceUUID { get; set; }

        [DBColumnSchema]
        [XmlIgnore]
        public bool localResource { get; set; }

        [DBColumnSchema]
        [XmlElement("fileName")]
        public string fileName { get; set; }

        [DBColumnSchema]
        [XmlElement("required")]
        public bool required { get; set; }

        [DBColumnSchema]
        [XmlElement("bites")]
        public long bites { get; set; }

        [XmlIgnore]
        public FileDownloadStatus FileDownloadStatus
        {
            get
            {
                // Until a status has been set, the file on disk decides it: Completed when
                // IsDownloaded holds, otherwise Available. The result is stored, so the disk check
                // runs only once.
                if (_FileDownloadStatus == default(FileDownloadStatus))
                {
                    _FileDownloadStatus = IsDownloaded ? FileDownloadStatus.Completed : FileDownloadStatus.Available;
                }
                return _FileDownloadStatus;
            }
            set
            {
                FileDownloadStatus oldStatus = _FileDownloadStatus;
                _FileDownloadStatus = value;
                // Fires on every assignment, even when the new value equals the old one, and
                // carries both values.
                StatusChanged?.Invoke(this, new DownloadStatusEventArgs(oldStatus, value));
            }
        }

        [XmlIgnore]
        public long TotalBitesDownloaded
        {
            get
            {
                // Once the file is fetched or unpacking, the count reads as the declared size,
                // whatever was last reported.
                if (FileDownloadStatus == FileDownloadStatus.Completed || FileDownloadStatus == FileDownloadStatus.Unzipping)
                {
                    _TotalBitesDownloaded = bites;
                }
                return _TotalBitesDownloaded;
            }
            set
            {
                _TotalBitesDownloaded = value;
                // ProgressChanged is throttled. It fires when the size is unknown (bites of zero
                // or less), when the change since the last report is at least EventThreshold
                // percent of bites, or when the count reaches the size. With bites 1000 and
                // EventThreshold 10, a move from a last report of 200 to 290 gives 90*100/1000 = 9
                // and stays silent, while a move to 300 gives 10 and fires. Integer division
                // truncates the percentage, and a drop back to 0 counts by its absolute size.
                if (bites <= 0L || Math.Abs((value - LastReportedBites) * 100L / bites) >= EventThreshold || value >= bites)
                {
                    ProgressChanged?.Invoke(this, new DownloadPercentageEventArgs(LastReportedBites, value));
                    LastReportedBites = value;
                }
            }
        }

        [XmlIgnore]
        public double DownloadPercentage
        {
            // Returns a fraction from 0 to 1, not a percentage: 250 of 1000 bytes gives 0.25.
            get { return (double)TotalBitesDownloaded / bites; }
        }

        [XmlIgnore]
        public string FileExtension
        {
            // Returns only the last extension, without its dot: "a.tar.gz" gives "gz", and a name
            // with no extension gives an empty string.
            get { return Path.GetExtension(fileName).TrimStart('.'); }
        }

        [XmlIgnore]
        public override long ID
        {
            get { return resourceID; }
        }

        [XmlIgnore]
        public bool IsDownloaded
        {
            get
            {
                // The primary file must exist, and every shared resource listed for this resource
                // must report downloaded.
                if (File.Exists(FilePath))
                {
                    return !RequiredResources.Any(r => !r.downloaded);
                }
                return false;
            }
        }

        [XmlIgnore]
        public bool IsDownloading
        {
            get
            {
                // True only while the unzip task exists and has not finished, its canceller has
                // not been cancelled and the task has not faulted. A queued pair whose unzip task
                // has not started yet also counts.
                if (UnzipTask != null && !UnzipTask.IsCompleted)
                {
                    if (!DownloadCanceller.Token.IsCancellationRequested)
                    {
                        return !UnzipTask.IsFaulted;
                    }
                }
                return false;
            }
        }

        [XmlIgnore]
        public string FolderPath
        {
            get
            {
                // Cached after the first read; MergeUpdate clears it because the folder depends on
                // resourceUUID.
                if (_FolderPath == null)
                {
                    _FolderPath = CombineWithinFolder(AppSettings.ResourceLibraryPath, resourceUUID);
                }
                return _FolderPath;
            }
        }

        [XmlIgnore]
        public string FilePath
        {
            get
            {
                if (_FilePath == null)
                {
                    // The file sits directly inside the UUID folder, and fileName may not lead out
                    // of that folder.
                    _FilePath = CombineWithinFolder(FolderPath, fileName);
                }
                return _FilePath;
            }
        }

        [XmlIgnore]
        public string ZipPath
        {
            get
            {
                if (_ZipPath == null)
                {
                    // The zip sits beside the UUID folder, not inside it, so deleting or
                    // re-extracting the folder leaves the zip alone. Every download pair for the
                    // same UUID shares this path.
                    _ZipPath = CombineWithinFolder(AppSettings.ResourceLibraryPath, resourceUUID + ".zip");
                }
                return _ZipPath;
            }
        }

        /// <summary>
        /// Joins name onto folder and throws unless the full result lies strictly beneath the
        /// folder. The folder's full path gets one trailing separator before an ordinal prefix
        /// test. With folder /lib, the name ../x resolves to /x and throws. A rooted name replaces
        /// the folder in Path.Combine and is caught the same way. An empty name yields /lib itself,
        /// which lacks the separator and also throws. An empty folder is checked against the
        /// current directory.
        /// </summary>
        private static string CombineWithinFolder(string folder, string name)
        {
            string combined = Path.Combine(folder, name);
            string folderFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string combinedFull = Path.GetFullPath(combined);
            if (!combinedFull.StartsWith(folderFull, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("Resource path is outside of its folder: " + name);
            }
            return combined;
        }

        /// <summary>
        /// Shared resources that App.model lists as children of this resourceID; IsDownloaded and
        /// GetChildren query them again on every call.
        /// </summary>
        [XmlIgnore]
        private IEnumerable<SharedResource> RequiredResources
        {
            get { return App.model.SharedResources.GetChildResources(resourceID); }
        }

        [XmlIgnore]
        public List<Exception> Errors
        {
            get
            {
                if (_Errors == null)
                {
                    _Errors = new List<Exception>();
                }
                return _Errors;
            }
        }

        [XmlIgnore]
        public string ErrorMessages
        {
            get
            {
                // Each error becomes " - " plus its message plus a newline; an empty list gives an
                // empty string.
                string messages = "";
                foreach (Exception e in Errors)
                {
                    messages = messages + " - " + e.Message + "\n";
                }
                return messages;
            }
        }

        /// <summary>
        /// The progress step, in percent of bites, that must pass before ProgressChanged fires
        /// again. At the default of 100, a move must span the whole size, so partial progress
        /// between reports is not announced.
        /// </summary>
        public double EventThreshold = 100d;

        public Resource()
        {
        }

        /// <summary>
        /// Creates a locally owned resource. The ID is hashed from the file name, a fresh GUID
        /// names its folder, the creation and modification stamps are equal, and the folder is made
        /// before any contents are written. Empty or null contents create no file.
        /// </summary>
        public Resource(string fileName, string fileContents = "")
        {
            resourceID = HashingUtil.HashToLong(fileName, 1000000000L, 0L);
            this.fileName = fileName;
            resourceUUID = Guid.NewGuid().ToString();
            localResource = true;
            dateTimeCreated = DateUtil.ServerNowString;
            dateTimeModified = dateTimeCreated;
            Directory.CreateDirectory(FolderPath);
            if (!string.IsNullOrEmpty(fileContents))
            {
                Write(fileContents);
            }
        }

        public void Write(string contents)
        {
            WriteFileContents(contents, true);
        }

        public void Append(string contents)
        {
            WriteFileContents(contents, false);
        }

        /// <summary>
        /// Only local resources may be written; any other resource throws. Appending to a missing
        /// file creates it. After either kind of write, bites is set to the file's length on disk
        /// and the modification stamp is refreshed.
        /// </summary>
        private void WriteFileContents(string contents, bool overwrite)
        {
            if (localResource)
            {
                if (!Directory.Exists(FolderPath))
                {
                    Directory.CreateDirectory(FolderPath);
                }
                if (overwrite || !File.Exists(FilePath))
                {
                    File.WriteAllText(FilePath, contents);
                }
                else
                {
                    File.AppendAllText(FilePath, contents);
                }
                dateTimeModified = DateUtil.ServerNowString;
                bites = new FileInfo(FilePath).Length;
                return;
            }
            throw new InvalidOperationException("This operation can only be performed on a locally saved resource.");
        }

        /// <summary>
        /// Forgets the current pair without cancelling it. A later DownloadResources call builds a
        /// fresh pair, and an unzip task still holding the old canceller then sees that it is no
        /// longer current.
        /// </summary>
        private void RemoveDownloadTasks()
        {
            DownloadTask = null;
            UnzipTask = null;
            DownloadCanceller = null;
        }

        public override void MergeUpdate(DBObject newObject)
        {
            Resource newResource = newObject as Resource;
            if (newResource != null)
            {
                // The old folder is deleted before the path caches are cleared, while FolderPath
                // still points at the old UUID; in the reverse order the old folder would stay on
                // disk.
                DeleteResource();
                RemoveDownloadTasks();
                base.MergeUpdate(newResource);
                fileName = newResource.fileName;
                resourceUUID = newResource.resourceUUID;
                required = newResource.required;
                bites = newResource.bites;
                // Setting the status raises StatusChanged, while the byte count is zeroed through
                // the field, so no ProgressChanged fires.
                FileDownloadStatus = FileDownloadStatus.Available;
                _TotalBitesDownloaded = 0L;
                _FolderPath = null;
                _FilePath = null;
                _ZipPath = null;
                _Errors = null;
            }
        }

        public void DeleteResource()
        {
            // Marks Removed only when a folder was actually deleted; a missing folder leaves the
            // status unchanged.
            if (!string.IsNullOrEmpty(FolderPath) && Directory.Exists(FolderPath))
            {
                Directory.Delete(FolderPath, true);
                FileDownloadStatus = FileDownloadStatus.Removed;
            }
        }

        public async Task<byte[]> AsBinaryArray()
        {
            // Requests real-time priority and waits for the paired unzip task, or continues at
            // once when the status is already Completed. The read then throws if the file never
            // arrived.
            await DownloadResources(true);
            return File.ReadAllBytes(FilePath);
        }

        public async Task<string> AsBase64()
        {
            return Convert.ToBase64String(await AsBinaryArray());
        }

        public async Task<string> AsString()
        {
            await DownloadResources(true);
            try
            {
                return File.ReadAllText(FilePath);
            }
            catch (Exception)
            {
                // Any read failure is replaced by one of two messages, chosen by whether the
                // server refused access.
                if (FileDownloadStatus == FileDownloadStatus.Forbidden)
                {
                    throw new Exception("ERROR: Current user does not have access to this file...");
                }
                throw new Exception("ERROR: File is unavailable from the server...");
            }
        }

        public override Task DownloadResources(bool realTime = false)
        {
            // A Completed resource gets a finished task, and nothing is queued.
            if (FileDownloadStatus != FileDownloadStatus.Completed)
            {
                // A new pair is built only when none exists or the current one was cancelled;
                // otherwise the existing DownloadTask is handed to the queue again with the new
                // priority flag. Both lambdas capture the local canceller and unzip task rather
                // than the fields, so each download starts and disposes its own pair even after
                // the fields change.
                if (UnzipTask == null || DownloadCanceller.IsCancellationRequested)
                {
                    CancellationTokenSource newCanceller = new CancellationTokenSource();
                    Task newUnzipTask = new Task(() => UnzipResource(newCanceller));
                    DownloadCanceller = newCanceller;
                    // The async fetch is run synchronously through Wait, so the queued task holds
                    // its thread until the fetch and its finally block are done.
                    DownloadTask = new Task(() => DownloadResource(newCanceller, newUnzipTask).Wait());
                    UnzipTask = newUnzipTask;
                    SetDownloadStatus(FileDownloadStatus.Queued);
                }
                // Callers get UnzipTask, not DownloadTask, so awaiting the result covers both the
                // fetch and the unpacking.
                PriorityTaskQueue.Enqueue(DownloadTask, realTime);
                return UnzipTask;
            }
            return Task.CompletedTask;
        }

        private void SetDownloadStatus(FileDownloadStatus status)
        {
            // Reset and terminal states zero the byte count through the property, which may raise
            // ProgressChanged; Paused and every other status keep the count.
            switch (status)
            {
                case FileDownloadStatus.Available:
                case FileDownloadStatus.Cancelled:
                case FileDownloadStatus.Removed:
                case FileDownloadStatus.Failed:
                case FileDownloadStatus.Forbidden:
                    TotalBitesDownloaded = 0L;
                    break;
                case FileDownloadStatus.Paused:
                    break;
            }
            FileDownloadStatus = status;
        }

        public void CancelDownload()
        {
            // Only a pair whose download has not finished is cancelled, including one still
            // waiting in the queue. When the queued download runs, it throws at the token check
            // and starts the unzip task, which keeps Cancelled and deletes the zip.
            if (DownloadTask != null && !DownloadTask.IsCompleted)
            {
                DownloadCanceller.Cancel();
                SetDownloadStatus(FileDownloadStatus.Cancelled);
            }
        }

        private async Task DownloadResource(CancellationTokenSource canceller, Task unzipTask)
        {
            // Statuses that mean the fetch is done or under way skip the whole body, so in those
            // states this call neither fetches nor starts unzipTask.
            if (FileDownloadStatus != FileDownloadStatus.Completed
                && FileDownloadStatus != FileDownloadStatus.Downloading
                && FileDownloadStatus != FileDownloadStatus.Unzipping
                && FileDownloadStatus != FileDownloadStatus.Paused)
            {
                try
                {
                    int attemptCount = 0;
                    canceller.Token.ThrowIfCancellationRequested();
                    SetDownloadStatus(FileDownloadStatus.Downloading);
                    // The subscriber's credentials are sent as XML in the request body.
                    string credentials = XMLUtil.SerializeObject<GalreBex.Utilities.Authentication.Credentials>(Authentication.Subscriber);
                    HttpRequest request = new HttpRequest
                    {
                        UriString = Path.Combine(AppSettings.CONTENT_API_BASE_URL, AppSettings.GET_RESOURCE_ENDPOINT, resourceUUID),
                        PostData = credentials,
                        SendingSensitiveData = false
                    };
                    // Allows up to RETRY_TIMES attempts. The post-increment makes the checks
                    // compare 0, 1 and 2, so after the third failure attemptCount equals 3 and the
                    // loop gives up.
                    while (attemptCount++ < RETRY_TIMES)
                    {
                        try
                        {
                            await request.DownloadResource(this, ZipPath, canceller.Token);
                            return;
                        }
                        catch (Exception ex)
                        {
                            Errors.Add(ex);
                            CommunicationErrorException communicationError = ex as CommunicationErrorException;
                            // A refusal is rethrown at once, without a retry and without deleting
                            // the zip.
                            if (communicationError != null && communicationError.ErrorCode == HttpStatusCode.Forbidden)
                            {
                                throw;
                            }
                            // A partial zip is removed so that the next attempt starts from
                            // nothing.
                            DeleteZip();
                            if (attemptCount == RETRY_TIMES)
                            {
                                // The aggregate carries the whole Errors list, which may also hold
                                // failures from earlier downloads of this resource.
                                throw new AggregateException("Error downloading resource with ID - " + resourceID.ToString() + " (UUID: " + resourceUUID + ")", Errors);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Cancelling makes UnzipResource skip the unzip and keep the Failed or
                    // Forbidden mark. A download that was already cancelled is neither recorded nor
                    // logged again, and an AggregateException's inner errors are already in
                    // Errors.
                    if (!canceller.IsCancellationRequested)
                    {
                        if (FileDownloadStatus != FileDownloadStatus.Forbidden)
                            SetDownloadStatus(FileDownloadStatus.Failed);
                        canceller.Cancel();
                        if (!(ex is AggregateException))
                        {
                            Errors.Add(ex);
                        }
                        Logger.Error(ex, "Error downloading resource with ID - " + resourceID.ToString() + " (UUID: " + resourceUUID + ")");
                    }
                }
                finally
                {
                    // The pair's own unzip task is always started, so callers awaiting the task
                    // from DownloadResources finish even after a failure.
                    unzipTask.Start();
                }
            }
        }

        private void UnzipResource(CancellationTokenSource canceller)
        {
            try
            {
                // Only the current pair acts on the outcome; a pair whose canceller has been
                // replaced is stale.
                if (canceller == DownloadCanceller)
                {
                    if (canceller.IsCancellationRequested)
                    {
                        // A download that failed or that the server refused stays Failed or
                        // Forbidden rather than Cancelled.
                        if (FileDownloadStatus != FileDownloadStatus.Forbidden && FileDownloadStatus != FileDownloadStatus.Failed)
                            SetDownloadStatus(FileDownloadStatus.Cancelled);
                    }
                    else
                    {
                        Unzip();
                    }
                    // Clearing the pair lets the next DownloadResources call build a new one.
                    RemoveDownloadTasks();
                }
                else if (DownloadTask == null)
                {
                    // When the pair is stale and no current pair exists, the resource is marked
                    // Cancelled and the zip is deleted below.
                    SetDownloadStatus(FileDownloadStatus.Cancelled);
                }
                else if (DownloadTask.Status != TaskStatus.Created)
                {
                    // A stale pair returns without touching the zip when a newer download has
                    // already started, since both use the same ZipPath. If the newer download is
                    // still only queued, the zip is deleted below.
                    return;
                }
                DeleteZip();
            }
            finally
            {
                // The canceller is disposed on every path, including the early return.
                canceller?.Dispose();
            }
        }

        private void Unzip()
        {
            try
            {
                // Any earlier copy is deleted first, so old and new files are never mixed. The
                // status briefly becomes Removed when a folder existed.
                DeleteResource();
                // While the status is Unzipping, TotalBitesDownloaded reads as bites.
                SetDownloadStatus(FileDownloadStatus.Unzipping);
                if (Directory.Exists(FolderPath))
                {
                    Directory.Delete(FolderPath, true);
                }
                // Entry names are decoded as UTF-8.
                ZipFile.ExtractToDirectory(ZipPath, FolderPath, Encoding.UTF8);
                // The archive must place fileName at the top level of the folder; any other layout
                // counts as a failure.
                if (File.Exists(FilePath))
                {
                    SetDownloadStatus(FileDownloadStatus.Completed);
                }
                else
                {
                    SetDownloadStatus(FileDownloadStatus.Failed);
                    throw new DownloadException("Primary file missing!!!");
                }
            }
            catch (Exception ex)
            {
                // Failures are recorded, the partial folder is deleted and the error is logged,
                // but nothing is rethrown. The unzip task therefore ends normally, and callers
                // awaiting it learn the outcome from FileDownloadStatus or Errors.
                Errors.Add(ex);
                DeleteResource();
                SetDownloadStatus(FileDownloadStatus.Failed);
                Logger.Error(ex, "Resource -> Unzip(): Failed to unzip resource with ID: " + ID.ToString() + " and UUID: " + resourceUUID + "...");
            }
        }

        private void DeleteZip()
        {
            // A zip that cannot be deleted is only recorded and logged, and the caller carries on.
            try
            {
                if (File.Exists(ZipPath))
                {
                    File.Delete(ZipPath);
                }
            }
            catch (Exception ex)
            {
                Errors.Add(ex);
                Logger.Error(ex, "Could not delete zip file (ID " + resourceID.ToString() + ")");
            }
        }

        public override IEnumerable<DBObject> GetChildren()
        {
            // The dependents are the required shared resources.
            return RequiredResources;
        }
    }
}
