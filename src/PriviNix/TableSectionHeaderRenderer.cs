/*
 * Text cell renderer that collapses cells whose text is null or empty, and returns cells with text
 * unchanged.
 */
using System;

using Android.Content;
using Android.Views;

using static Android.Views.View;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace PriviNix
{
    public class TableSectionHeaderRenderer : TextCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var view = base.GetCellCore(item, convertView, parent, context) as ViewGroup;

            if (String.IsNullOrEmpty((item as TextCell).Text))
            {
                // Gone views take no layout space. The children are also removed and the minimum
                // height zeroed, leaving only 15 px of top padding.
                view.Visibility = ViewStates.Gone;

                while (view.ChildCount > 0)
                    view.RemoveViewAt(0);

                view.SetMinimumHeight(0);
                view.SetPadding(0, 15, 0, 0);
                
            }
            return view;
        }
    }
}
