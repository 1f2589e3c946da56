/*
 * Keeps a per-page record of navigation bar and display settings, registered in a static cache on
 * construction so it can be found again from the page.
 */
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalreBex.Utilities.ViewStateCache
{
    internal class ViewState
    {
        private Color _NavBarBackgroundColor;
        private Color _NavBarTextColor;
        private string _Title;
        private bool _NavBarShown;
        private bool _HasFavouriteTool;
        private bool _PullToRefreshEnabled;
        private bool _IsFullScreen;
        private bool _IsSleepAllowed;
        public TilePage Page { get; private set; }
        public Color NavBarBackgroundColor { get; set; }
        public Color NavBarTextColor { get; set; }
        public string Title { get; set; }
        public bool NavBarShown { get; set; }
        public bool HasFavouriteTool { get; set; }
        public bool PullToRefreshEnabled { get; set; }
        public bool IsFullScreen { get; set; }
        public bool IsSleepAllowed { get; set; }

        /// <summary>
        /// Shared by all instances and keyed by page reference.
        /// </summary>
        private static Dictionary<TilePage, ViewState> StateCache { get; set; } = new Dictionary<TilePage, ViewState>();
        public ViewState(TilePage page)
        {
            this.Page = page;
            // TryAdd keeps the first state for a page: a second ViewState for the same page is
            // still created, but TryGetViewState keeps returning the first.
            StateCache.TryAdd(this.Page, this);
        }

        public static bool TryGetViewState(TilePage page, out ViewState state)
        {
            return StateCache.TryGetValue(page, out state);
        }
    }
}
