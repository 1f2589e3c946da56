/*
 * Event data holding the new navigation bar background and text colours; neither can change after
 * construction.
 */
using Xamarin.Forms;

namespace GalreBex
{
    public class NavBarColorsChangedEventArgs
    {
        public Color Background { get; private set; }
        public Color Text { get; private set; }

        public NavBarColorsChangedEventArgs(Color newBg, Color newText)
        {
            Background = newBg;
            Text = newText;
        }
    }
}
