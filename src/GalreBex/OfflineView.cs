using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// Shown instead of a tile that cannot be shown yet: no content has arrived or the tile's file
    /// is not downloaded. Pulling down refreshes the app.
    /// </summary>
    public class OfflineView : StackLayout, ITileView
    {
        public string TileAction => "OFFLINE";

        public Task LoadTask => Task.CompletedTask;

        public string DisplayTitle => DisplayedTile?.DisplayTitle ?? "";

        public bool ShowFavouriteTool => false;

        public bool ShowNavBar => true;

        public bool RefreshEnabled => true;

        public Tile DisplayedTile { get; set; }

        public OfflineView()
        {
            BackgroundColor = App.model.Colors.DefaultBackground;
            VerticalOptions = LayoutOptions.FillAndExpand;
            Padding = new Thickness(20);
            Children.Add(new Label
            {
                Text = "This content is not available yet.\nPlease check your connection and pull down to try again.",
                TextColor = App.model.Colors.DefaultText,
                FontFamily = AppSettings.defaultTextFont,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
        }

        public Task Refresh(Tile newTile)
        {
            DisplayedTile = newTile;
            return Task.CompletedTask;
        }
    }
}
