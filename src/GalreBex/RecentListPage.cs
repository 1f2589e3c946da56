/*
 * Sets up the list page titled Recent. It matches the Newest page except that rows use
 * RecentListViewCell and refreshing loads the model's recent tiles.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalreBex
{
    public sealed class RecentListPage : ListPage<Tile>
    {
        public RecentListPage() : base("Recent", 80)
        {
            dataTemplate = new DataTemplate(typeof(GalreBex.RecentListViewCell));
            TileNavigator = tile => tile;
            SearchableField = tile => tile.SearchString;
            InitializeView("Search Recent", true);
        }

        protected override IEnumerable<Tile> GetRefreshContent()
        {
            return App.model.GetRecentTiles();
        }
    }
}
