using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex
{
    public class SplashLoader : ContentPage
    {
        /// <summary>
        /// These static events are raised with a null sender, so every splash instance that has
        /// subscribed receives each update.
        /// </summary>
        public static event EventHandler<CurrentWorkTextEventArgs> WorkTextUpdated;
        public static event EventHandler<DownloadBarEventArgs> LoadBarReady;
        public static event EventHandler<EventArgs> LoadPaused;

        private const int COMPLETE_WAIT_TIME = 1000; // in milliseconds

        /// <summary>
        /// Completes after the bar's task finishes and OnComplete has run.
        /// </summary>
        public Task CompletionTask;

        private Label WorkText;

        /// <summary>
        /// Set by UpdateLoadBar and read by UpdateProgress and OnComplete, so a notifier must have
        /// been injected before the bar's task completes.
        /// </summary>
        private ProgressNotifier Notifier;
        private ExtendedProgressBar DownloadBar;
        private Task CurrentAnimation;

        public SplashLoader()
        {
            var layout = new RelativeLayout();
            BackgroundColor = ColorManager.SplashBackground;

            // Logo
            var logo = new Image
            {
                Source = ImageSource.FromFile(AppSettings.AssetPath + "splashscreen_logo.png"),
                HeightRequest = 163,
                WidthRequest = 240,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            layout.Children.Add(logo,
                Constraint.RelativeToParent((parent) => parent.Width / 2 - logo.Width / 2),
                Constraint.RelativeToParent((parent) => parent.Height / 2 - logo.Height / 2));
            UpdateConstraintsBasedOnWidth(layout, logo);

            // Version Label
            var version = new Label
            {
                Text = "Version " + AppSettings.AppVersion + " (" + AppSettings.MimetraVersion + ")",
                FontFamily = AppSettings.defaultFont,
                FontSize = 8,
                TextColor = ColorManager.SplashText
            };
            layout.Children.Add(version,
                Constraint.RelativeToParent((parent) => parent.Width / 2 - version.Width / 2),
                Constraint.RelativeToParent((parent) => parent.Height - version.Height - 20));

            // Platform Label
            var platformLabel = new Label
            {
                Text = AppSettings.COPYRIGHT_TEXT,
                FontFamily = AppSettings.defaultFont,
                FontSize = 12,
                TextColor = ColorManager.SplashText
            };
            layout.Children.Add(platformLabel,
                Constraint.RelativeToParent((parent) => parent.Width / 2 - platformLabel.Width / 2),
                Constraint.RelativeToParent((parent) => version.Y - platformLabel.Height));
            UpdateConstraintsBasedOnWidth(layout, platformLabel);

            // LoadBar Control
            DownloadBar = new ExtendedProgressBar(80);
            layout.Children.Add(DownloadBar,
                Constraint.RelativeToParent((parent) => parent.Width / 2 - DownloadBar.Width / 2),
                Constraint.RelativeToParent(
                    (parent) =>
                    {
                        double yBound = parent.Height / 2 + logo.Height / 2;
                        double yBoundBot = parent.Height - platformLabel.Height - 10;
                        return yBound + (yBoundBot - yBound) * 0.5 - DownloadBar.Height / 2;
                    }),
                Constraint.RelativeToParent((parent) => parent.Width * 0.5),
                null);
            UpdateConstraintsBasedOnWidth(layout, DownloadBar);

            WorkText = new Label
            {
                Text = "Initializing",
                FontFamily = AppSettings.defaultFont,
                FontSize = 12,
                TextColor = ColorManager.SplashText,
                HorizontalTextAlignment = TextAlignment.Center
            };
            layout.Children.Add(
                WorkText, Constraint.RelativeToParent((parent) => parent.Width / 2 - WorkText.Width / 2),
                Constraint.RelativeToParent((parent) => DownloadBar.Y + DownloadBar.Height + 8),
                Constraint.RelativeToParent((parent) => parent.Width));

            // Subscribing to static events ties this page to every later raise until OnComplete
            // unsubscribes it.
            WorkTextUpdated += UpdateWorkText;
            LoadPaused += PauseLoadBar;
            LoadBarReady += UpdateLoadBar;

            // Runs on the thread pool so the blocking Wait calls do not hold the UI thread.
            CompletionTask = Task.Run(
                () =>
                {
                    DownloadBar.Task.Wait();
                    OnComplete().Wait();
                });

            Content = layout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The bar starts only once the page is shown.
            DownloadBar.Start();
        }

        private Task ProgressTo(double value)
        {
            CurrentAnimation = DownloadBar.ProgressTo(value);

            return CurrentAnimation;
        }

        public void PauseLoadBar(object sender, EventArgs eventArgs)
        {
            // Marshals to the main thread because the static event may be raised from any thread.
            Device.BeginInvokeOnMainThread(DownloadBar.Pause);
        }

        public void UpdateWorkText(object sender, CurrentWorkTextEventArgs eventArgs)
        {
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    // Every text update resumes the bar, undoing any earlier Pause.
                    DownloadBar.Play();
                    WorkText.Text = eventArgs.NewWorkText;
                });
        }

        public void UpdateLoadBar(object sender, DownloadBarEventArgs eventArgs)
        {
            Notifier = eventArgs.Notifier;

            // Subscribes only while progress is still running. The immediate UpdateProgress call
            // shows the current percentage either way, so an already completed notifier still
            // moves the bar.
            if (!Notifier.IsCompleted)
            {
                Notifier.ProgressChanged += UpdateProgress;
            }

            UpdateProgress();
        }

        /// <summary>
        /// Create and inject a fake, completed progress notifier, for when the progress bar is not needed.
        /// </summary>
        public static void ForceComplete()
        {
            var progNotifier = new ProgressNotifier();
            progNotifier.Start();

            // Going through InjectLoadBar means every subscribed splash page adopts this notifier.
            InjectLoadBar(progNotifier);
        }

        private void UpdateProgress(object sender = null, EventArgs e = null)
        {
            ProgressTo(Notifier.DownloadPercentage);
        }

        public static void UpdateText(string newText)
        {
            WorkTextUpdated?.Invoke(null, new CurrentWorkTextEventArgs(newText));
        }

        public static void InjectLoadBar(ProgressNotifier progressNotifier)
        {
            LoadBarReady?.Invoke(null, new DownloadBarEventArgs(progressNotifier));
        }

        public static void Pause()
        {
            LoadPaused?.Invoke(null, new EventArgs());
        }

        /// <summary>
        /// Hook into the "PropertyChanged" event for the view, such that it forces a layout redraw when its width changes. This fixes Android text display issues.
        /// </summary>
        public static void UpdateConstraintsBasedOnWidth(RelativeLayout layout, View view)
        {
            // The handler captures layout and is never removed, so the view keeps forcing layout
            // passes for as long as it lives.
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Width" || e.PropertyName == "Height")
                {
                    layout.ForceLayout();
                }
            };
        }

        private async Task OnComplete()
        {
            // From here on, Pause and new notifiers are ignored. WorkTextUpdated stays subscribed
            // until the end so that the "Opening App" text below still reaches the label.
            LoadPaused -= PauseLoadBar;
            LoadBarReady -= UpdateLoadBar;

            UpdateText("Opening App");

            // Any failed resource replaces the short delay with a blocking alert, so the splash
            // stays up until the user dismisses it.
            if (Notifier.FailedResources.Any())
            {
                await NavHelper.DisplayBlockingAlert("Warning",
                    "Not all required files were downloaded, the page may not displayed correctly.\n\nPlease try again shortly.", "OK");
            }
            else
            {
                // Holds the final text on screen for COMPLETE_WAIT_TIME, 1000 ms, before
                // CompletionTask finishes.
                await Task.Delay(COMPLETE_WAIT_TIME);
            }

            WorkTextUpdated -= UpdateWorkText;
        }

        public TaskAwaiter GetAwaiter()
        {
            return CompletionTask.GetAwaiter();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the user cannot leave the splash
            // page with the back button.
            return true;
        }
    }
}
