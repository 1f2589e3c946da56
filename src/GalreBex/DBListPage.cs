/*
 * Shows a sequence of any DBObject subtype as a list whose rows are laid out by reflection over
 * the item type's properties. GenericListPage owns the ListView and exposes its ItemsSource as
 * DataSource. For each cell the DataTemplate creates a GenericDataTemplate<T>, which builds a
 * two-column grid with one name/value row per property and binds each value label to the item by
 * property name. Properties that pass the DBObject type check get no row and are only logged.
 */
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;

namespace GalreBex
{
	public class GenericListPage<T> : ContentPage where T: DBObject
    {
        ListView MainView { get; set; }

        public IEnumerable<T> DataSource
        {
            // Cast<T> wraps whatever ItemsSource holds; if nothing has been set, ItemsSource is
            // null and Cast throws.
            get => MainView.ItemsSource.Cast<T>();
            // The enumerable is stored as given, so a deferred query such as the Purchases filter
            // is run again whenever the ListView enumerates it.
            set => MainView.ItemsSource = value;
        }

        public GenericListPage()
        {
            BackgroundColor = App.model.Colors.ListPageBackground;

            // ItemTemplate is built from a type, so a new GenericDataTemplate<T> is constructed
            // for each cell and its reflection runs for each cell.
            MainView = new ListView
            {
                HasUnevenRows = true,
                BackgroundColor = Color.Transparent,

                ItemTemplate = new DataTemplate(typeof(GenericDataTemplate<T>))
            };

            Content = MainView;
        }
    }

    public class GenericDataTemplate<T> : ViewCell where T : DBObject
    {
        public GenericDataTemplate()
        {
            var mainColor = App.model.Colors.ListPageText;
            // Key and value labels use the main list text color at half intensity, through
            // ColorManager.
            var textColor = mainColor.MultiplyColor(0.5);

            var idLabel = new Label {FontSize = 16, TextColor = mainColor};
            idLabel.SetBinding(Label.TextProperty, nameof(DBObject.ID), stringFormat: "ID: {0}");

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 20,
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 5,
                RowSpacing = 5,
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            // row advances only when a row is added, so skipped properties leave no gaps: three
            // plain properties and one DBObject property fill rows 0 to 2.
            var properties = typeof(T).GetProperties();
            var row = 0;

            foreach (var property in properties)
            {
                // Properties whose type passes this DBObject check get no row and are only written
                // to the debug log.
                if (!property.PropertyType.IsAssignableToType(typeof(DBObject)))
                {
                    var keyLabel = new Label {FontSize = 14, TextColor = textColor, Text = property.Name};
                    var valueLabel = new Label {FontSize = 14, TextColor = textColor, LineBreakMode = LineBreakMode.NoWrap};
                    // The binding path is the property name, resolved against the cell's
                    // BindingContext, which the ListView sets to the item.
                    valueLabel.SetBinding(Label.TextProperty, property.Name);

                    // Auto height sizes each row to its tallest label.
                    grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});

                    grid.Children.Add(keyLabel,0,row);
                    grid.Children.Add(valueLabel,1, row);
                    Logger.Information(property.Name);
                    row += 1;
                }
                else
                {
                    Logger.Debug(property.Name);
                }
            }

            View = grid;
        }
    }
}
