/*
 * Sets up the list page titled Newest. Its rows use ListViewCell, each tile navigates to itself,
 * searching matches on each tile's SearchString, and refreshing loads the model's newest tiles.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalreBex
{
    public sealed class NewestListPage : ListPage<Tile>
    {
        public NewestListPage() : base("Newest", 80)
        {
            dataTemplate = new DataTemplate(typeof(GalreBex.ListViewCell));
            TileNavigator = tile => tile;
            SearchableField = tile => tile.SearchString;
            InitializeView("Search Newest", true);
        }

        protected override IEnumerable<Tile> GetRefreshContent()
        {
            return App.model.GetNewestTiles();
        }
    }
}
