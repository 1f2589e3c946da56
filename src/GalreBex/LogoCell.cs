/*
 * Builds a non-selectable list cell that shows a side-menu logo image on a band in the menu-header
 * colour. The constructor creates the image and a stack that holds it, then disables the cell. It
 * calls Layout to set the image margins and the cell height, and only then assigns the stack as
 * the cell's view.
 */
using Xamarin.Forms;

namespace GalreBex
{
    public class LogoCell : ViewCell
    {
        public Image Logo { get; set; }

        StackLayout Section { get; set; }

        int ImageHeight { get; set; }

        public LogoCell()
        {
            ImageHeight = 150;

            Logo = new Image
            {
                Source = ImageSource.FromFile(AppSettings.AssetPath + "sideMenuLogo.png"),
                HeightRequest = ImageHeight,
                BackgroundColor = App.model.Colors.MenuHeader
            };

            Section = new StackLayout
            {
                BackgroundColor = App.model.Colors.MenuHeader,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { Logo }
            };


            // A disabled cell does not respond to selection in the list.
            IsEnabled = false;

            Layout();

            View = Section;
        }

        public void Layout()
        {
            // With the logo at 150 and the band at 200, each margin is (200 - 150) / 2 = 25,
            // centring the image; ImageHeight must stay at or below MenuBannerHeight.
            Logo.Margin = new Thickness(0, (AppSettings.MenuBannerHeight - ImageHeight) / 2, 0, (AppSettings.MenuBannerHeight - ImageHeight) / 2);
            Height = AppSettings.MenuBannerHeight;
        }

        /// <summary>
        /// The base method is not called, so the cell's Tapped event is never raised.
        /// </summary>
        protected override void OnTapped()
        {
        }
    }
}
