using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// The list of a ListPage; rows reach their page through ParentList.
    /// </summary>
    public class ResultListView<T> : ListView
    {
        public ListPage<T> ParentList { get; }

        public ResultListView(ListPage<T> parentList) : base(ListViewCachingStrategy.RetainElement)
        {
            ParentList = parentList;
        }
    }
}
