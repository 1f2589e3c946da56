/*
 * Extension helpers on Xamarin.Forms Color: hex formatting, multiplication delegated to
 * ColorManager, and mirroring of luminosity.
 */
using Xamarin.Forms;

namespace GalreBex
{
    public static class ColorExtensions
    {
        public static string ToHex(this Color color)
        {
            // Channels are 0–1 doubles and the cast truncates, so 0.5 gives 127 (7F); alpha is
            // left out of the hex string.
            int r = (int)(color.R * 255);
            int g = (int)(color.G * 255);
            int b = (int)(color.B * 255);
            return string.Format( "#{0:X2}{1:X2}{2:X2}", r, g, b );
        }

        public static Color MultiplyColor(this Color color, double multiplier)
        {
            return ColorManager.MultiplyColor(color, multiplier);
        }

        public static Color InvertLuminosity(this Color color)
        {
            // Mirrors luminosity around 0.5: luminosity 0.2 gives a delta of 0.6 and a result of
            // 0.8, while 0.5 stays unchanged.
            var lumReverse = -(color.Luminosity * 2 - 1);
            return color.AddLuminosity(lumReverse);
        }
    }
}
