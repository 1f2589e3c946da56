/*
 * Sets up the Search page. Rows use ListViewCell and searching matches on each tile's
 * SearchString. Unlike the Newest and Recent pages, it passes false to InitializeView and
 * overrides filtering so that a blank query empties the list.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalreBex
{
    public sealed class SearchListPage : ListPage<Tile>
    {
        public SearchListPage() : base("Search", 80)
        {
            dataTemplate = new DataTemplate(typeof(GalreBex.ListViewCell));
            TileNavigator = tile => tile;
            SearchableField = tile => tile.SearchString;
            InitializeView("Search Content", false);
        }

        public override void FilterLocations(string filter)
        {
            listView.BeginRefresh();

            // A null, empty or whitespace-only filter sets ItemsSource to null, so the list shows
            // no rows.
            if (string.IsNullOrWhiteSpace(filter))
            {
                listView.ItemsSource = null;
            }
            else
            {

                    FilterList(filter);
            }
            listView.EndRefresh();
        }

        protected override IEnumerable<Tile> GetRefreshContent()
        {
            return App.model.GetSearchableTiles();
        }
    }
}
