/*
 * Settings row that replaces the description text with a progress bar and a row of current and
 * maximum value labels. The bar holds a fraction of the fixed maximum given at construction, and
 * CurrentValue converts between that fraction and the caller's scale.
 */
using System;
using Xamarin.Forms;

namespace GalreBex
{
    public class ProgressCell : SettingCell
    {
        public string MaxValueString { get { return MaxLabel.Text; } set { MaxLabel.Text = value; } }

        public string CurrentValueString { get { return CurrentLabel.Text; } set { CurrentLabel.Text = value; } }

        public double CurrentValue
        {
            get
            {
                // Reads the bar's live fraction, so during an animation this returns an in-between
                // value; with Max 50 and Progress 0.4 it gives 20.
                return Control.Progress * MaxValue;
            }
            set
            {
                // Posted to the UI thread; setting 25 with Max 50 eases the bar to 0.5 over 200
                // ms.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Control.ProgressTo(value / MaxValue, 200, Easing.CubicInOut);
                });
            }
        }

        private readonly double MaxValue;
        protected Label CurrentLabel;
        protected Label MaxLabel;
        protected StackLayout ValueTextLayout;
        protected ProgressBar Control;

        public ProgressCell(double Max)
        {
            Control = new ProgressBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.LightGray,
                HeightRequest = 4,
                ScaleY = 1.5,
            };
            MaxValue = Max;

            CurrentLabel = new Label
            {
                FontSize = 14,
                TextColor = DescriptionColor,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            MaxLabel = new Label
            {
                FontSize = 14,
                TextColor = DescriptionColor,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            ValueTextLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    CurrentLabel,
                    MaxLabel
                }
            };
            // The description label is dropped, then the bar and the value row are appended below
            // the name, in that order.
            TextLayout.Children.Remove(DescriptionLabel);
            TextLayout.Children.Add(Control);
            TextLayout.Children.Add(ValueTextLayout);

            // Called last so the base class assigns View and the margin only after the layout is
            // complete.
            Initialize();
        }
    }
}
