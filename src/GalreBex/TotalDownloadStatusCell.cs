/*
 * Draws a download summary bar: a progress ring with a centred percentage, storage use on the
 * left, and the downloaded amount on the right. The constructor sizes every part from the
 * requested height and positions the parts relative to the parent's width, so each side label
 * takes half of the width the ring leaves free. UpdatePercentage records the fraction and an
 * optional total size, formats the texts, and posts the label changes to the main thread. It
 * animates the ring and refreshes the storage figures only when the whole-number percentage text
 * changes.
 */
using System;
using ProgressRingControl.Forms.Plugin;
using Xamarin.Forms;

namespace GalreBex
{
	public class TotalDownloadStatusCell : RelativeLayout
	{
        ProgressRing ProgRing;
        Label PercentLabel;
        Label DownloadedLabel;
        Label StorageUsedLabel;

        int ViewHeight;

        /// <summary>
        /// This is the total size used to turn the fraction into a downloaded amount; it is kept
        /// between calls, so a caller may pass it once and then omit it.
        /// </summary>
        public long TotalBites { get; set; }
        double CurrentPercentage;

		public TotalDownloadStatusCell(int size)
		{
            ViewHeight = size;

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            BackgroundColor = App.model.Colors.ActionBarBackground;

            HeightRequest = ViewHeight;

            ProgRing = new ProgressRing(){
                Progress = 0,
                HeightRequest = ViewHeight * 0.9,
                WidthRequest = ViewHeight,
                RingThickness = 3,
                RingBaseColor = App.model.Colors.DefaultInactive,
                RingProgressColor = App.model.Colors.DefaultActive,
                IsEnabled = true,
                IsVisible = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The percentage text sits over the ring and is sized from 90% of the height; a height
            // of 70 gives a label 63 wide with font size 9.
            PercentLabel = new Label(){
                Text = "Calculating...",
                TextColor = App.model.Colors.ActionBarText,
                FontSize = ViewHeight * 0.9 / 7,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = ViewHeight * 0.9,
                FontFamily = AppSettings.defaultFont,
                BackgroundColor = Color.Transparent
            };

            // ViewHeight/10 and ViewHeight/15 are integer divisions, so a height of 70 gives font
            // size 7 and a margin of 4.
            DownloadedLabel = new Label(){
                Text = "Downloaded\nCalculating...",
                TextColor = App.model.Colors.ActionBarText,
                FontSize = ViewHeight/10,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(ViewHeight/15),
                FontFamily = AppSettings.defaultFont,
                BackgroundColor = Color.Transparent
            };

            StorageUsedLabel = new Label(){
                Text = "Device Storage\nCalculating",
                TextColor = App.model.Colors.ActionBarText,
                FontSize = ViewHeight/10,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center, 
                Margin = new Thickness(ViewHeight/15),
                FontFamily = AppSettings.defaultFont,
                BackgroundColor = Color.Transparent
            };

            // The null width and height let the ring keep its own requested size, while its
            // position is centred using its measured size.
            Children.Add(
                ProgRing,
                Constraint.RelativeToParent(parent => parent.Width / 2 - ProgRing.Width / 2),
                Constraint.RelativeToParent(parent => parent.Height / 2 - ProgRing.Height / 2),
                null,
                null
            );

            Children.Add(
                PercentLabel,
                Constraint.RelativeToParent(parent => parent.Width / 2 - PercentLabel.Width / 2),
                Constraint.RelativeToParent(parent => parent.Height / 2 - PercentLabel.Height / 2),
                null,
                null
            );

            // The left column starts at x=0 and spans half of the width the ring leaves free; a
            // parent 400 wide with a ring 70 wide gives a column 165 wide.
            Children.Add(
                StorageUsedLabel,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => (parent.Width - ProgRing.Width) / 2),
                Constraint.RelativeToParent(parent => parent.Height)
            );

            // The right column starts at the ring's right edge and mirrors the left one; with a
            // parent of 400 and a ring of 70 it sits at x=235 and is 165 wide.
            Children.Add(
                DownloadedLabel,
                Constraint.RelativeToParent(parent => parent.Width / 2 + ProgRing.Width / 2),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => (parent.Width - ProgRing.Width) / 2),
                Constraint.RelativeToParent(parent => parent.Height)
            );

            // Forces a relayout whenever the cell resizes, so the parent-relative constraints are
            // recalculated.
            SizeChanged += (sender, e) => {
                ForceLayout();
            };
        }


        /// <summary>
        /// percentage is a fraction, since it is multiplied by 100 for display and passed straight
        /// to the ring; passing a total of 0 keeps the previous TotalBites.
        /// </summary>
        public void UpdatePercentage(double percentage, long totalBitesToDownload = 0){
            CurrentPercentage = percentage;
            if (totalBitesToDownload != 0)
            {
                TotalBites = totalBitesToDownload;
            }

            // f0 rounds to a whole number, so 0.456 is shown as 46%.
            String percentString = (percentage * 100).ToString("f0") + "%";
            // The downloaded amount is estimated from the fraction: 0.25 of a total of 2,000,000
            // passes 500,000 to the formatter.
            String downloadedString = StorageService.ConvertBitesToHumanReadable((long)(CurrentPercentage * TotalBites));
            String totalString = StorageService.ConvertBitesToHumanReadable(TotalBites);
            String labelStr = "Downloaded\n" + downloadedString + "/\n" + totalString;


            // Because this compares against the label's current text, repeated calls at the same
            // whole percent update only the downloaded text and skip both the ring animation and
            // the storage query.
            if (percentString != PercentLabel.Text) {
                Device.BeginInvokeOnMainThread(() =>
                {
                    StorageUsedLabel.Text = "Device Storage\n" + GetFreeSpaceString();
                    PercentLabel.Text = percentString;
                    DownloadedLabel.Text = labelStr;
                });
                ProgRing.ProgressTo(percentage, 1000, Easing.Linear);
            }
            else {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DownloadedLabel.Text = labelStr;
                });
            }
        }

        private string GetFreeSpaceString() {
            // If no storage service is registered, both sizes fall back to 0.
            var totalSpace = DependencyService.Get<IStorageService>()?.GetTotalSpace() ?? 0;
            var freeSpace = DependencyService.Get<IStorageService>()?.GetFreeSpace() ?? 0;
            var usedString = StorageService.ConvertBitesToHumanReadable(totalSpace - freeSpace);
            var totalString = StorageService.ConvertBitesToHumanReadable(totalSpace);
            return usedString + "/\n" + totalString;
        }
	}
}
