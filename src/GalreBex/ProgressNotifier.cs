using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GalreBex
{
    /// <summary>
    /// Downloads the resources under some roots, level by level as TreeUtil splits the tree at each
    /// tile, up to AppSettings.PreloadedLevels levels, and reports the progress of them all. It can
    /// be awaited; it completes when every download has ended, failed ones included.
    /// </summary>
    public class ProgressNotifier
    {
        private readonly TaskCompletionSource<bool> Completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly IEnumerable<IDownloadable>[] Roots;
        private List<Resource> Resources = new List<Resource>();

        public event EventHandler ProgressChanged;

        /// <summary>
        /// The tile whose content is downloaded, if any.
        /// </summary>
        public Tile Tile { get; }

        public bool IsCompleted => Completion.Task.IsCompleted;

        /// <summary>
        /// From 0 to 1, by bytes where the sizes are known and by files otherwise.
        /// </summary>
        public double DownloadPercentage
        {
            get
            {
                if (IsCompleted || Resources.Count == 0)
                    return 1.0;
                long total = Resources.Sum(r => r.bites);
                if (total <= 0)
                    return (double)Resources.Count(r => r.FileDownloadStatus == FileDownloadStatus.Completed) / Resources.Count;
                return (double)Resources.Sum(r => Math.Min(r.TotalBitesDownloaded, r.bites)) / total;
            }
        }

        public IEnumerable<Resource> FailedResources => Resources.Where(r => r.FileDownloadStatus == FileDownloadStatus.Failed
            || r.FileDownloadStatus == FileDownloadStatus.Forbidden
            || r.FileDownloadStatus == FileDownloadStatus.Cancelled).ToList();

        /// <summary>
        /// Nothing to download: complete once started.
        /// </summary>
        public ProgressNotifier()
        {
            Roots = new IEnumerable<IDownloadable>[0];
        }

        public ProgressNotifier(bool start, Tile tile, IEnumerable<IDownloadable>[] roots)
        {
            Tile = tile;
            Roots = roots;
            if (start)
                Start();
        }

        public void Start()
        {
            var levels = TreeUtil.GetDownloadLevels(Roots.SelectMany(r => r)).Take(AppSettings.PreloadedLevels).ToList();
            Resources = levels.SelectMany(level => level).Distinct().ToList();
            foreach (var resource in Resources)
            {
                resource.ProgressChanged += OnProgress;
                resource.StatusChanged += OnProgress;
            }
            _ = Download(levels);
        }

        private async Task Download(List<List<Resource>> levels)
        {
            try
            {
                foreach (var level in levels)
                    await Task.WhenAll(level.Select(resource => resource.DownloadResources(true)));
            }
            catch (Exception e)
            {
                Logger.Error(e, "ProgressNotifier: a download ended with an error.");
            }
            finally
            {
                foreach (var resource in Resources)
                {
                    resource.ProgressChanged -= OnProgress;
                    resource.StatusChanged -= OnProgress;
                }
                Completion.TrySetResult(true);
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnProgress(object sender, EventArgs e)
        {
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        public TaskAwaiter GetAwaiter()
        {
            return ((Task)Completion.Task).GetAwaiter();
        }
    }
}
