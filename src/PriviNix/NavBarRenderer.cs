/*
 * Android renderer for a Xamarin.Forms NavigationPage that tints the native toolbar to match the
 * page's bar colours. The toolbar is looked up lazily and then cached. It is first looked up by a
 * fixed view id, and otherwise by a scan below the activity's content parent. Property changes on
 * the NavigationPage and layout passes call UpdateBarTextColor, which recolours the toolbar's
 * icons and title text. It then calls UpdateToolbarItems, which tints menu item icons from a
 * background task once those items appear. While the current page is a TilePage, a handler on it
 * reruns the menu tinting whenever its ToolbarButtons change.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Util.Concurrent;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.ComponentModel;

using AToolbar = AndroidX.AppCompat.Widget.Toolbar;
using GalreBex;

namespace PriviNix
{
    public class NavBarRenderer : NavigationRenderer
    {
        /// <summary>
        /// Page whose PropertyChanged carries OnCurrentPagePropertyChanged, kept so the handler can
        /// be detached before another page is bound.
        /// </summary>
        GalreBex.TilePage LastBoundTilePage;
        Android.Content.Context LocalContext;
        /// <summary>
        /// View id tried first when locating the toolbar; FindToolbar is the fallback when no
        /// Toolbar has it.
        /// </summary>
        const int ToolbarId = 16908729;
        /// <summary>
        /// The context is kept for ActionBar and FindToolbar, which cast it to Activity.
        /// </summary>
        public NavBarRenderer(Android.Content.Context context) : base(context)
        {
            LocalContext = context;
        }

        Toolbar _ActionBar;
        /// <summary>
        /// Lookups repeat on each access while the cache is null, so an early access can return
        /// null and a later one find the toolbar.
        /// </summary>
        Toolbar ActionBar
        {
            get
            {
                if (_ActionBar == null)
                {
                    var toolbar = ((Activity)LocalContext).FindViewById(ToolbarId) as Toolbar;
                    if (toolbar != null)
                        _ActionBar = toolbar;
                    if (_ActionBar == null)
                        _ActionBar = FindToolbar();
                }
                return _ActionBar;
            }
        }

        /// <summary>
        /// Returns the first Toolbar among the grandchildren of the content view's parent, scanning
        /// each child group in order, or null. Only that depth is searched, so a Toolbar nested
        /// deeper or sitting directly under the parent is not found.
        /// </summary>
        public Toolbar FindToolbar()
        {
            int i = 0;
            int j = 0;

            var activity = (Activity)LocalContext;
            var viewGroup = activity.Window.DecorView.FindViewById(Android.Resource.Id.Content).Parent as ViewGroup;

            // GetChildAt returns null past the last index, which ends both loops.
            while (viewGroup.GetChildAt(i) != null)
            {

                var child = viewGroup.GetChildAt(i) as ViewGroup;
                if (child != null)
                {
                    while (child.GetChildAt(j) != null)
                    {
                        if (child.GetChildAt(j) is Toolbar)
                        {
                            return child.GetChildAt(j) as Toolbar;
                        }
                        j++;
                    }
                }
                // Reset so the next group's children are scanned from index zero.
                j = 0;
                i++;
            }

            return null;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            
            switch (e.PropertyName)
            {
                // Moves the handler from the previous TilePage to the new current page, so at most
                // one page is listened to; a page of another type leaves none attached.
                case nameof(NavigationPage.CurrentPage):
                    {
                        if (LastBoundTilePage != null)
                        {
                            LastBoundTilePage.PropertyChanged -= OnCurrentPagePropertyChanged;
                            LastBoundTilePage = null;
                        }

                        if (Element.CurrentPage is GalreBex.TilePage tilePage)
                        {
                            LastBoundTilePage = tilePage;
                            UpdateBarTextColor();
                            LastBoundTilePage.PropertyChanged += OnCurrentPagePropertyChanged;
                        }

                        break;
                    }
                case nameof(NavigationPage.BarTextColor):
                    {
                        UpdateBarTextColor();
                        break;
                    }
                case nameof(NavigationPage.BarBackgroundColor):
                    UpdateToolbarBackgroundColor();
                    break;
            }
        }

        protected void OnCurrentPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TilePage.ToolbarButtons))
            {
                UpdateToolbarItems();
            }
        }

        /// <summary>
        /// Tints the icons of menu items whose titles match the current page's ToolbarItems. It
        /// runs as a background task that polls the toolbar menu until every title has been
        /// matched, pausing 10 ms after each non-matching item and after running off the end.
        /// Example: titles A and B with a menu holding B then A match at indices 0 and 1, and the
        /// loop ends.
        /// </summary>
        void UpdateToolbarItems()
        {
            Task.Run(async () =>
            {
                List<string> itemsToFind = Element.CurrentPage.ToolbarItems.Select(o => o.Text).ToList();

                while (itemsToFind.Any())
                {
                    try
                    {
                        // Every menu item is looked at in turn, so other items and any order are
                        // passed over; past the last one the scan starts again.
                        for (int i = 0; itemsToFind.Any(); i++)
                        {
                            var item = ActionBar.Menu.GetItem(i);
                            // Remove drops one occurrence, so a title listed twice needs two
                            // matching menu items.
                            if (itemsToFind.Remove(item.TitleFormatted.ToString()))
                            {
                                // Icon changes are posted to the main thread because this loop
                                // runs off it.
                                GalreBex.Device.BeginInvokeOnMainThread(() =>
                                    item?.Icon?.SetColorFilter(Element.BarTextColor.ToAndroid(), PorterDuff.Mode.SrcAtop)
                                );
                            }
                            else
                                await Task.Delay(10);

                        }
                    }
                    catch (Java.Lang.IndexOutOfBoundsException e)
                    {
                        // GetItem past the last item throws. After the pause, the outer loop
                        // restarts the scan at index zero.
                        await Task.Delay(10);
                    }
                }

            });
        }

        void UpdateToolbarBackgroundColor()
        {           
            ActionBar?.SetBackgroundColor(Element.BarBackgroundColor.ToAndroid());
        }

        /// <summary>
        /// Only direct toolbar children are handled. Image buttons and image views get a
        /// source-atop filter in the bar text colour. Text views get that colour and the bold font,
        /// and other views are left as they are. Menu items are then tinted separately.
        /// </summary>
        void UpdateBarTextColor()
        {
            if (ActionBar is null) return;
            var textColor = Element.BarTextColor.ToAndroid();
            var filter = new PorterDuffColorFilter(Element.BarTextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
            for (int i = 0; i < ActionBar.ChildCount; i++)
            {
                var actionButton = ActionBar.GetChildAt(i) as Android.Widget.ImageButton;
                if (actionButton != null)
                {
                    actionButton.SetColorFilter(filter);
                }
                else
                {
                    var imageView = ActionBar.GetChildAt(i) as ImageView;
                    if (imageView != null)
                    {
                        imageView.SetColorFilter(filter);
                    }
                    else
                    {
                        var text = ActionBar.GetChildAt(i) as TextView;
                        if (text != null)
                        {

                            // Only the part before the first '#' is used as the asset path; for
                            // example "a.ttf#Bold" gives "a.ttf".
                            var font = AppSettings.defaultBoldFont.Split('#')[0];

                            var typeface = Typeface.CreateFromAsset(LocalContext.Assets, font);
                            text.SetTextColor(textColor);
                            text.Typeface = typeface;
                        }
                    }
                }
            }
            UpdateToolbarItems();
        }

        /// <summary>
        /// Set once a layout reports a change; after that, OnLayout stops rebinding and
        /// recolouring.
        /// </summary>
        bool LayoutComplete = false;

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // Repeats until a layout reports a change; the handler is moved to the current page
            // each time, so it stays attached once.
            if (Element != null && NavigationPage.GetHasNavigationBar(Element.CurrentPage) && !LayoutComplete)
            {
                if (changed)
                {
                    LayoutComplete = true;
                }

                if (Element.CurrentPage is GalreBex.TilePage tilePage)
                {
                    if (LastBoundTilePage != null)
                        LastBoundTilePage.PropertyChanged -= OnCurrentPagePropertyChanged;
                    LastBoundTilePage = tilePage;
                    LastBoundTilePage.PropertyChanged += OnCurrentPagePropertyChanged;
                }

                UpdateBarTextColor();

            }
        }
    }
}
