using System.Collections.Generic;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// The tiles the user's store purchases open, under the menu entry's title.
    /// </summary>
    public sealed class PurchasesListPage : ListPage<Tile>
    {
        public PurchasesListPage(string title) : base(title, 80)
        {
            dataTemplate = new DataTemplate(typeof(GalreBex.ListViewCell));
            TileNavigator = tile => tile;
            SearchableField = tile => tile.SearchString;
            InitializeView("Search " + title, true);
        }

        protected override IEnumerable<Tile> GetRefreshContent()
        {
            return App.model.Tiles.GetPurchasedTiles();
        }
    }
}
