/*
 * A master-detail page whose side menu is a MenuPage and whose detail is a NavigationPage wrapping
 * the tile page. Initialize builds the detail, applies the model's nav bar colors and publishes
 * the detail's navigation as App.Navigation. It also subscribes Refresh to sign-in changes.
 * Refresh closes and rebuilds the side menu on the main thread. Opening and closing the menu go
 * through a one-slot lock.
 */
using Xamarin.Forms;
using System.IO;
using System.Threading.Tasks;
using System;
using System.Threading;

namespace GalreBex
{
    public class RootPage : Xamarin.Forms.MasterDetailPage
    {
        public MenuPage menuPage;

        public event EventHandler<NavBarColorsChangedEventArgs> NavBarColorsChanged;
        public bool IsCustomNavColor { get; private set; }

        /// <summary>
        /// The one-slot lock lets only one change to IsPresented run at a time. It is released
        /// after that change has run on the main thread.
        /// </summary>
        private readonly SemaphoreSlim MenuLock;

        public Color NavBarBackgroundColor => NavBarContainer.BarBackgroundColor;
        public Color NavBarTextColor => NavBarContainer.BarTextColor;
        /// <summary>
        /// The cast relies on Detail being the NavigationPage that Initialize sets.
        /// </summary>
        public NavigationPage NavBarContainer => (NavigationPage)Detail;

        public RootPage()
        {
            SplashLoader.UpdateText("Opening App");

            MasterBehavior = MasterBehavior.SplitOnPortrait;
            IsGestureEnabled = App.model.Defaults.openMenuWithSwipe;
            MenuLock = new SemaphoreSlim(1);

            menuPage = new MenuPage();
            Master = menuPage;

            Initialize();
        }

        public void Initialize()
        {
            // App.Navigation is cleared while the detail is rebuilt and is then set to the new
            // detail's navigation.
            App.Navigation = null;
            var tilePage = TilePage.Create();
            Detail = new NavigationPage(tilePage);

            ResetNavBarColors();

            NavigationPage.SetHasNavigationBar(Detail, tilePage.DisplayedTile.enableNavBar);
            NavigationPage.SetHasNavigationBar(tilePage, tilePage.DisplayedTile.enableNavBar);

            App.Navigation = Detail.Navigation;

            // Each call to Initialize adds another subscription.
            Authentication.AuthStateChanged += Refresh;
        }

        public void Refresh(bool resetColors)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Task.Run(() => SetSideMenuVisibility(false)); // close the sidemenu if it is currently opened
                IsGestureEnabled = App.model.Defaults.openMenuWithSwipe;
                menuPage.ResetMenu();                         // reload the sidemenu cells

                if (resetColors)
                    ResetNavBarColors();
            });
        }
        /// <summary>
        /// In this event-handler form, the colors are reset only when they were not set by the
        /// user. After SetNavBarColors(…, true), a refresh keeps the custom colors.
        /// </summary>
        public void Refresh(object sender = null, EventArgs e = null)
        {
            Refresh(!IsCustomNavColor);
        }

        public async Task SetSideMenuVisibility(bool shown)
        {
            await MenuLock.WaitAsync();
            // If the menu is already in the requested state, the lock is released at once without
            // going through the main thread.
            if (IsPresented != shown)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsPresented = shown;
                    MenuLock.Release();
                });
            }
            else
            {
                MenuLock.Release();
            }
        }
        public async Task ToggleSideMenu()
        {
            await SetSideMenuVisibility(!IsPresented);
        }

        public void SetNavBarColors(Color? barBackgroundColor, Color? barTextColor, bool userColors = true)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var navCont = (NavigationPage)Detail;

                // A null color leaves that bar color unchanged, but the event still reports both
                // current colors.
                if (barBackgroundColor != null)
                    navCont.BarBackgroundColor = barBackgroundColor.Value;
                if (barTextColor != null)
                    navCont.BarTextColor = barTextColor.Value;

                IsCustomNavColor = userColors;

                NavBarColorsChanged?.Invoke(this, new NavBarColorsChangedEventArgs(navCont.BarBackgroundColor, navCont.BarTextColor));
            });
        }
        public void ResetNavBarColors()
        {
            // It passes userColors as false, so a later Refresh may replace these model colors
            // again.
            SetNavBarColors(App.model.Colors.ActionBarBackground, App.model.Colors.ActionBarText, false);
        }
    }
}
