using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// The splash bar. Once started it crawls on its own towards the crawl limit, unless paused,
    /// so the user sees movement before real progress arrives; ProgressTo moves it to real progress.
    /// Task completes when the bar reaches 1.
    /// </summary>
    public class ExtendedProgressBar : ProgressBar
    {
        private readonly double CrawlLimit;
        private readonly TaskCompletionSource<bool> Finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private bool Crawling;
        private bool Paused;

        public Task Task => Finished.Task;

        /// <param name="crawlPercent">How far, in percent, the bar may crawl on its own.</param>
        public ExtendedProgressBar(int crawlPercent)
        {
            CrawlLimit = crawlPercent / 100.0;
        }

        public void Start()
        {
            if (Crawling)
                return;
            Crawling = true;
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (!Paused && Progress < CrawlLimit)
                    Progress = Math.Min(CrawlLimit, Progress + (CrawlLimit - Progress) * 0.02);
                return !Task.IsCompleted;
            });
        }

        public void Pause()
        {
            Paused = true;
        }

        public void Play()
        {
            Paused = false;
        }

        public async Task ProgressTo(double value)
        {
            if (value > Progress)
                await ProgressTo(value, 250, Easing.Linear);
            if (value >= 1.0)
                Finished.TrySetResult(true);
        }
    }
}
