/*
 * Lists every content tile that has a blob resource, under a header row with the total progress.
 * Each resource's ProgressChanged is subscribed on appearing and unsubscribed on disappearing, so
 * the resources do not keep updating or holding a hidden page. Every progress event recomputes the
 * total over all listed resources.
 */
using System.Linq;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// The content tiles and their downloads, under the total progress and device storage. Tapping
    /// a row cancels its download, or downloads it when it is not on the device.
    /// </summary>
    public class DownloadListPage : ContentPage
    {
        private readonly TotalDownloadStatusCell TotalStatus;
        private readonly ListView List;

        public DownloadListPage()
        {
            Title = "Downloads";
            BackgroundColor = App.model.Colors.ListPageBackground;
            TotalStatus = new TotalDownloadStatusCell(120);
            List = new ListView
            {
                HasUnevenRows = true,
                BackgroundColor = Color.Transparent,
                ItemTemplate = new DataTemplate(typeof(DownloadCell))
            };
            List.ItemTapped += (sender, e) =>
            {
                // Clearing the selection removes the highlight and lets the same row be tapped
                // again.
                List.SelectedItem = null;
                var resource = ((Tile)e.Item).LinkedContent.BlobResource;
                if (resource.IsDownloading)
                    resource.CancelDownload();
                else if (!resource.IsDownloaded)
                    resource.DownloadResources(true);
            };
            Content = new StackLayout { Spacing = 0, Children = { TotalStatus, List } };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The list is rebuilt each time the page appears, so tiles added by an update show up.
            var tiles = App.model.Tiles.GetContentTiles().Where(t => t.LinkedContent?.BlobResource != null).ToList();
            List.ItemsSource = tiles;
            foreach (var tile in tiles)
                tile.LinkedContent.BlobResource.ProgressChanged += ShowTotal;
            ShowTotal();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            foreach (Tile tile in List.ItemsSource)
                tile.LinkedContent.BlobResource.ProgressChanged -= ShowTotal;
        }

        private void ShowTotal(object sender = null, DownloadPercentageEventArgs e = null)
        {
            var resources = ((System.Collections.Generic.IEnumerable<Tile>)List.ItemsSource).Select(t => t.LinkedContent.BlobResource).ToList();
            long total = resources.Sum(r => r.bites);
            long done = resources.Sum(r => r.TotalBitesDownloaded);
            // Example: 30 of 120 bites gives 0.25; when there is nothing to download the total is
            // 0 and the progress shows as complete.
            TotalStatus.UpdatePercentage(total > 0 ? (double)done / total : 1.0, total);
        }
    }
}
