/*
 * A Button subclass that adds no behavior; its constructor is empty.
 */
using Xamarin.Forms;

namespace GalreBex
{
    public class TabButton : Button
    {
        public TabButton()
        {
        }

    }
}
