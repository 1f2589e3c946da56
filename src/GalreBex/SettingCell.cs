/*
 * Base for settings rows: it builds a name label and a description label, stacked inside a padded
 * horizontal row, coloured from the app's current list-page text colour. Subclasses rearrange
 * these layouts in their constructor and then call Initialize, which puts the row into the cell
 * and sets its bottom spacing. Text, margin and colour changes are posted to the main thread, and
 * disabling dims both labels.
 */
using Xamarin.Forms;

namespace GalreBex
{
    public abstract class SettingCell : ViewCell
    {
        public bool IsEnabled
        {
            get { return base.IsEnabled; }
            set
            {
                // The hooks run only on an actual change, so setting the same value again leaves
                // the colours untouched.
                if (base.IsEnabled != value)
                {
                    base.IsEnabled = value;
                    if (value)
                        SetEnabled();
                    else
                        SetDisabled();
                }
            }
        }


        /// <summary>
        /// These setters post to the main thread, so a read right after a set may still return the
        /// earlier value.
        /// </summary>
        public string Name { get { return NameLabel.Text; } set { Device.BeginInvokeOnMainThread(() => { NameLabel.Text = value; }); } }

        public string Description { get { return DescriptionLabel.Text; } set { Device.BeginInvokeOnMainThread(() => { DescriptionLabel.Text = value; }); } }

        /// <summary>
        /// Reads and writes View, so Initialize must run before this is used.
        /// </summary>
        public Thickness Margin { get { return View.Margin; } set { Device.BeginInvokeOnMainThread(() => { View.Margin = value; }); } }

        protected Label NameLabel;
        protected Label DescriptionLabel;
        protected StackLayout TextLayout;
        protected StackLayout CellLayout;

        /// <summary>
        /// Read from the app model on each access, so labels take whatever colours are current when
        /// they are styled.
        /// </summary>
        protected Color TitleColor { get { return App.model.Colors.ListPageText; } }
        protected Color DescriptionColor { get { return ColorManager.MultiplyColor(TitleColor, 0.5); } }

        protected SettingCell()
        {
            NameLabel = new Label
            {
                FontSize = 16,
                TextColor = TitleColor,
            };

            DescriptionLabel = new Label
            {
                FontSize = 14,
                TextColor = DescriptionColor,
            };

            TextLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    NameLabel,
                    DescriptionLabel
                }
            };

            CellLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(17, 5),
                Children =
                {
                    TextLayout
                }
            };
        }

        protected virtual void Initialize()
        {
            // Keeps any View a subclass has already assigned; otherwise uses the built row.
            View ??= CellLayout;
            Margin = new Thickness(0, 0, 0, 10);
        }

        protected virtual void SetEnabled()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                NameLabel.TextColor = TitleColor;
                DescriptionLabel.TextColor = DescriptionColor;
            });
        }

        protected virtual void SetDisabled()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Multiplies each enabled colour by 0.4, so the description, already derived from
                // the title colour with 0.5, is scaled twice.
                NameLabel.TextColor = ColorManager.MultiplyColor(TitleColor, 0.4);
                DescriptionLabel.TextColor = ColorManager.MultiplyColor(DescriptionColor, 0.4);
            });
        }
    }
}
