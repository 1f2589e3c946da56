/*
 * Lets pages show, hide and toggle the nav bar and set or reset its colours. Member names are
 * lowercased before matching, and the colour calls go to App.RootPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// Lets pages show, hide and toggle the nav bar and set or reset its colours.
    /// </summary>
    public class NavBarAPI : IJSInvokeable
    {
        public void Toggle()
        {
            NavHelper.ToggleNavBar();
        }

        public void Show()
        {
            NavHelper.ShowNavBar();
        }

        public void Hide()
        {
            NavHelper.HideNavBar();
        }

        public Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            invocationList.TryDequeue(out var invoked);
            // Member names are taken in either case, as the deprecation hints spell them
            // "Toggle()".
            switch (invoked?.ToLowerInvariant())
            {
                case "toggle":
                    Toggle();
                    break;
                case "show":
                    Show();
                    break;
                case "hide":
                    Hide();
                    break;
                case "setcolors":
                    App.RootPage.SetNavBarColors(ToColor(args["backgroundColor"]), ToColor(args["textColor"]));
                    break;
                case "resetcolors":
                    App.RootPage.ResetNavBarColors();
                    break;
                default:
                    // The error message reports the name as the page sent it, not the lowercased
                    // form.
                    throw new MissingMemberException("NavBarAPI does not contain member: " + invoked);
            }
            return Task.FromResult<JSResult>(null);
        }

        /// <summary>
        /// An empty or missing argument gives null. For example, a setColors call with only
        /// textColor passes null for the background.
        /// </summary>
        private static Color? ToColor(string hex)
        {
            return string.IsNullOrEmpty(hex) ? (Color?)null : Color.FromHex(hex);
        }
    }
}
