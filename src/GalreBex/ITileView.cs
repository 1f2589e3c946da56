using System.Threading.Tasks;

namespace GalreBex
{
    /// <summary>
    /// A view that shows one tile inside a TilePage; implementers are Views.
    /// </summary>
    public interface ITileView
    {
        /// <summary>
        /// The tile action this view shows; TilePage builds a new view when the action changes.
        /// </summary>
        string TileAction { get; }
        Task LoadTask { get; }
        string DisplayTitle { get; }
        bool ShowFavouriteTool { get; }
        bool ShowNavBar { get; }
        bool RefreshEnabled { get; }
        Tile DisplayedTile { get; set; }
        Task Refresh(Tile newTile);
    }
}
