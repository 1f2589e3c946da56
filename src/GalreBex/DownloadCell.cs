/*
 * Shows one download as a list row: the bound Tile's title, the download status, a percentage and
 * a progress bar, all read from tile.LinkedContent.BlobResource. The first binding that yields a
 * tile fixes it and subscribes the resource's ProgressChanged and StatusChanged events, whose
 * handlers refresh the row. OnDisappearing takes those handlers off again. OnAppearing re-reads
 * the current values and puts the handlers back, so a row that was off screen catches up with
 * progress it missed.
 */
using System;
using Xamarin.Forms;

namespace GalreBex
{
    public class DownloadCell : ViewCell
    {
        public ProgressBar progBar;
        public Label nameLabel;
        public Label percentLabel;
        public Label statusLabel;
        public StackLayout textDetailStack;

        /// <summary>
        /// Set from the binding context in OnBindingContextChanged; once it is non-null it is never
        /// replaced.
        /// </summary>
        public Tile tile;

        public DownloadCell()
        {
            progBar = new ProgressBar();
            nameLabel = new Label()
            {
                FontFamily = AppSettings.defaultFont,
                FontSize = 18,
                TextColor = App.model.Colors.ListPageText
            };
            
            percentLabel = new Label()
            {
                FontFamily = AppSettings.defaultFont,
                FontSize = 10,
                TextColor = App.model.Colors.ListPageText,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End
            };

            statusLabel = new Label()
            {
                FontFamily = AppSettings.defaultFont,
                FontSize = 10,
                TextColor = App.model.Colors.ListPageText,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End
            };

            // One star row and one star column put both labels in the same cell, so status
            // (start-aligned) and percentage (end-aligned) share one line.
            var innerStatGrid = new Grid();
            innerStatGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            innerStatGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            innerStatGrid.Children.Add(statusLabel);
            innerStatGrid.Children.Add(percentLabel);

            textDetailStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(15,0),
                Spacing = 3,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            textDetailStack.Children.Add(nameLabel);
            textDetailStack.Children.Add(innerStatGrid);
            textDetailStack.Children.Add(progBar);
            
            StackLayout cellLayout = new StackLayout()
            {
                BackgroundColor = App.model.Colors.ListPageBackground,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = 
                {
                    textDetailStack
                },
                Padding = new Thickness(10,5,10,5),
                Spacing  = 0
            };


            View = cellLayout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            
            // Only the first binding that yields a tile is handled. A null binding context leaves
            // tile null, the dereference below throws and is logged, and a later binding can still
            // set it.
            if (tile == null)
            {
                tile = (Tile)BindingContext;
                try
                {
                    var perc = tile.LinkedContent.BlobResource.DownloadPercentage;
                    // DownloadPercentage is used as a 0 to 1 fraction, as ProgressBar.Progress
                    // takes it; for example 0.456 times 100 is 45.6, which format f0 rounds to
                    // "46%".
                    var percentString = (perc * 100).ToString("f0") + "%";
                    var status = tile.LinkedContent.BlobResource.FileDownloadStatus.ToString();
                    nameLabel.Text = tile.title;
                    statusLabel.Text = status;
                    progBar.Progress = perc;
                    percentLabel.Text = percentString;

                    tile.LinkedContent.BlobResource.ProgressChanged += UpdateProgress;
                    tile.LinkedContent.BlobResource.StatusChanged += UpdateStatus;
                }
                catch (System.Exception ex)
                {
                    Logger.Debug(ex, "DEBUG");
                }
            }
        }

        private void UpdateStatus(object sender, DownloadStatusEventArgs e)
        {
            // Once the status reaches Completed the cell stops listening for status changes, but
            // this last status is still written to the label.
            if (e.Current == GalreBex.FileDownloadStatus.Completed)
            {
                ((Resource)sender).StatusChanged -= UpdateStatus;
            }

            // The event may be raised off the UI thread, so the label write is posted to the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                statusLabel.Text = e.Current.ToString();
            });

        }

        private void UpdateProgress(object sender, DownloadPercentageEventArgs e)
        {
            Resource linkedContent = (Resource)sender;
            try
            {
                var perc = linkedContent.DownloadPercentage;
                var percentStr = (perc * 100).ToString("f0") + "%";
                // Stops any running animation so the bar moves from where it is now to the new
                // value over 250 ms.
                progBar.CancelAnimations();
                progBar.ProgressTo(perc, 250, Easing.Linear);

                Device.BeginInvokeOnMainThread(() =>
                {
                    percentLabel.Text = percentStr;
                });
            }
            catch (Exception ex)
            {
                // Any exception while reading the percentage or animating is logged at information
                // level and this update is dropped; the next event tries again.
                Logger.Information(ex, "INFORMATION");
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (tile != null)
            {
                // While off screen the resource's events no longer reach this row.
                tile.LinkedContent.BlobResource.ProgressChanged -= UpdateProgress;
                tile.LinkedContent.BlobResource.StatusChanged -= UpdateStatus;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (tile != null)
            {
                // Refreshes from the resource's current values, since changes made while the row
                // was off screen were not received.
                var perc = this.tile.LinkedContent.BlobResource.DownloadPercentage;
                var percentString = (perc * 100).ToString("f0") + "%";
                var status = tile.LinkedContent.BlobResource.FileDownloadStatus.ToString();
                statusLabel.Text = status;
                progBar.Progress = perc;
                percentLabel.Text = percentString;

                // The binding may have subscribed already, so those handlers are taken off first.
                tile.LinkedContent.BlobResource.ProgressChanged -= UpdateProgress;
                tile.LinkedContent.BlobResource.StatusChanged -= UpdateStatus;
                tile.LinkedContent.BlobResource.ProgressChanged += UpdateProgress;
                tile.LinkedContent.BlobResource.StatusChanged += UpdateStatus;
            }
        }
    }
}
