using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// A searchable list of items that each open a tile. The search bar filters on SearchableField;
    /// pulling down or coming back to the page reloads the items.
    /// </summary>
    public abstract class ListPage<T> : ListPage
    {
        protected DataTemplate dataTemplate;
        protected Func<T, Tile> TileNavigator;
        protected Func<T, string> SearchableField;
        protected ResultListView<T> listView;
        protected SearchBar searchBar;

        private List<T> AllItems = new List<T>();
        private bool ShowAllWithoutFilter;
        private readonly int RowHeight;

        /// <summary>
        /// The items shown, which rows may remove themselves from.
        /// </summary>
        public ObservableCollection<T> ListCollection { get; private set; } = new ObservableCollection<T>();

        protected ListPage(string title, int rowHeight)
        {
            Title = title;
            RowHeight = rowHeight;
            BackgroundColor = App.model.Colors.ListPageBackground;
        }

        /// <param name="showAllWithoutFilter">Whether every item shows while the search is empty.</param>
        protected void InitializeView(string searchPlaceholder, bool showAllWithoutFilter)
        {
            ShowAllWithoutFilter = showAllWithoutFilter;
            searchBar = new SearchBar
            {
                Placeholder = searchPlaceholder,
                TextColor = App.model.Colors.TextEntry,
                PlaceholderColor = App.model.Colors.TextEntryPlaceholder
            };
            searchBar.TextChanged += (sender, e) => FilterLocations(e.NewTextValue);

            listView = new ResultListView<T>(this)
            {
                ItemTemplate = dataTemplate,
                RowHeight = RowHeight,
                BackgroundColor = Color.Transparent,
                IsPullToRefreshEnabled = true
            };
            // Starting a refresh runs this command, so filtering may start one too.
            listView.RefreshCommand = new Command(Reload);
            listView.ItemTapped += (sender, e) =>
            {
                listView.SelectedItem = null;
                var tile = TileNavigator((T)e.Item);
                if (tile != null)
                    NavHelper.NavTo(tile);
            };

            Content = new StackLayout { Children = { searchBar, listView } };
        }

        protected abstract IEnumerable<T> GetRefreshContent();

        public virtual void FilterLocations(string filter)
        {
            listView.BeginRefresh();
            FilterList(filter);
            listView.EndRefresh();
        }

        /// <summary>
        /// Shows the items whose searchable text contains the filter, ignoring case.
        /// </summary>
        protected void FilterList(string filter)
        {
            IEnumerable<T> items = string.IsNullOrWhiteSpace(filter)
                ? (ShowAllWithoutFilter ? AllItems : Enumerable.Empty<T>())
                : AllItems.Where(item => SearchableField(item)?.IndexOf(filter.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            ListCollection = new ObservableCollection<T>(items);
            listView.ItemsSource = ListCollection;
        }

        private void Reload()
        {
            AllItems = GetRefreshContent().ToList();
            FilterList(searchBar.Text);
            listView.IsRefreshing = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            listView.BeginRefresh();
        }
    }
}
