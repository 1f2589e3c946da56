/*
 * Builds a tile row whose thumbnail, title and abstract are bound by property path, so each item
 * needs ThumbnailImage.FilePath, titleUrlDecoded and shortAbstractText. TextStack is open to
 * derived cells, which can add views under the description.
 */
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// A tile row: thumbnail, title and short abstract.
    /// </summary>
    public class ListViewCell : ViewCell
    {
        protected StackLayout TextStack;

        public ListViewCell()
        {
            var thumbnail = new Image { WidthRequest = 70, Aspect = Aspect.AspectFit };
            thumbnail.SetBinding(Image.SourceProperty, "ThumbnailImage.FilePath");

            var title = new Label { FontFamily = AppSettings.defaultFont, FontSize = 16, TextColor = App.model.Colors.ListPageText };
            title.SetBinding(Label.TextProperty, "titleUrlDecoded");

            // Half the list text colour, and at most two lines.
            var description = new LineLimitedLabel(2) { FontFamily = AppSettings.defaultTextFont, FontSize = 13, TextColor = ColorManager.MultiplyColor(App.model.Colors.ListPageText, 0.5) };
            description.SetBinding(Label.TextProperty, "shortAbstractText");

            TextStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 3, Children = { title, description } };
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5),
                Spacing = 10,
                Children = { thumbnail, TextStack }
            };
        }
    }
}
