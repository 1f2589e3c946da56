/*
 * Declares a content page subclass with only an empty constructor.
 */
using Xamarin.Forms;

namespace GalreBex
{
    public class ListPage : ContentPage
    {
        public ListPage()
        {
        }
    }
}
