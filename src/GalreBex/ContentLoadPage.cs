/*
 * Stands in for a tile while its content downloads, with a label and a bar that follow a
 * ProgressNotifier. The notifier's ProgressChanged events are passed to the main thread before any
 * view changes, and GetAwaiter forwards to the notifier so the page itself can be awaited until
 * the download ends.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// Shows a tile's download progress until its content is downloaded; awaiting it waits for the
    /// download.
    /// </summary>
    public class ContentLoadPage : StackLayout, ITileView
    {
        private readonly ProgressNotifier Notifier;
        private readonly ProgressBar Bar;
        private readonly Label Status;

        public string TileAction => "CONTENTLOAD";

        /// <summary>
        /// No load work of its own, since progress comes from the notifier.
        /// </summary>
        public Task LoadTask => Task.CompletedTask;

        public string DisplayTitle => DisplayedTile?.DisplayTitle ?? "";

        public bool ShowFavouriteTool => false;

        public bool ShowNavBar => true;

        public bool RefreshEnabled => false;

        public Tile DisplayedTile { get; set; }

        public ContentLoadPage(ProgressNotifier notifier, Tile tile)
        {
            Notifier = notifier;
            DisplayedTile = tile;
            BackgroundColor = App.model.Colors.DefaultBackground;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            Padding = new Thickness(40);

            Status = new Label
            {
                TextColor = App.model.Colors.DefaultText,
                FontFamily = AppSettings.defaultTextFont,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Bar = new ProgressBar { ProgressColor = App.model.Colors.DefaultActive };
            Children.Add(Status);
            Children.Add(Bar);

            // Updates are posted to the main thread because they change views; the direct call
            // shows the starting value straight away.
            Notifier.ProgressChanged += (sender, e) => Device.BeginInvokeOnMainThread(ShowProgress);
            ShowProgress();
        }

        private void ShowProgress()
        {
            Bar.Progress = Notifier.DownloadPercentage;
            // DownloadPercentage is a fraction: 0.42 fills the bar to 0.42 and shows as 42%.
            Status.Text = $"Downloading {DisplayTitle}... {Notifier.DownloadPercentage * 100:f0}%";
        }

        public Task Refresh(Tile newTile)
        {
            // Only the tile changes; the label shows the new title on the next progress update.
            DisplayedTile = newTile;
            return Task.CompletedTask;
        }

        public TaskAwaiter GetAwaiter()
        {
            return Notifier.GetAwaiter();
        }
    }
}
