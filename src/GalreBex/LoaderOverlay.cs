/*
 * Lays a centred spinner over its content through a control template, a Grid in which the
 * ContentPresenter and the spinner share one cell. IsLoading shows and runs the spinner together,
 * and a new overlay starts in the loading state until IsLoading is cleared.
 */
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// Shows its content with a spinner laid over it while IsLoading is set.
    /// </summary>
    public class LoaderOverlay : Xamarin.Forms.ContentView
    {
        private readonly ActivityIndicator Spinner;

        public bool IsLoading
        {
            get => Spinner.IsRunning;
            set
            {
                Spinner.IsRunning = value;
                Spinner.IsVisible = value;
            }
        }

        public LoaderOverlay()
        {
            Spinner = new ActivityIndicator
            {
                Color = App.model.Colors.RefreshSpinner,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            ControlTemplate = new ControlTemplate(() => new Grid { Children = { new ContentPresenter(), Spinner } });
            IsLoading = true;
        }
    }
}
