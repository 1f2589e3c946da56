using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// A tile row that also shows when the tile was last opened.
    /// </summary>
    public class RecentListViewCell : ListViewCell
    {
        public RecentListViewCell()
        {
            var accessed = new Label { FontSize = 11, TextColor = ColorManager.MultiplyColor(App.model.Colors.ListPageText, 0.5) };
            accessed.SetBinding(Label.TextProperty, "dateTimeAccessed", stringFormat: "Opened {0}");
            TextStack.Children.Add(accessed);
        }
    }
}
