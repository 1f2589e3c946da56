/*
 * Declares a ListView subclass that adds only an empty constructor.
 */
using Xamarin.Forms;

namespace GalreBex
{
    public class ResultListView : ListView
    {
        public ResultListView()
        {
        }
    }
}
