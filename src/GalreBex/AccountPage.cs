/*
 * Builds the account screen as a table of five buttons, each opening a list page filled from one
 * of the current account's collections. The list pages are built only when a button is tapped, so
 * each tap reads the account data again and shows its current contents. The page title uses the
 * subscriber's username, and this page and every list page it opens take their background from the
 * app's color model.
 */
using System.Linq;
using Xamarin.Forms;

namespace GalreBex
{
    public class AccountPage : ContentPage
    {
        public AccountPage()
        {
            // The username is read once, at construction, so the title stays fixed for the
            // lifetime of this page.
            Title = $"{Authentication.Subscriber.Username}'s Account";
            BackgroundColor = App.model.Colors.ListPageBackground;

            // Each lambda calls its Get...Page method at tap time rather than now, so each tap
            // creates a new GenericListPage with data read at that moment.
            var section = new TableSection
            {
                new ButtonCell(() => NavHelper.NavTo(GetEntitlementPage())) {Name = "Entitlements"},
                new ButtonCell(() => NavHelper.NavTo(GetPurchasesPage())) {Name = "Purchases"},
                new ButtonCell(() => NavHelper.NavTo(GetPoliciesPage())) {Name = "Accepted Policies"},
                new ButtonCell(() => NavHelper.NavTo(GetFavouritesPage())) {Name = "Favourites"},
                new ButtonCell(() => NavHelper.NavTo(GetAnnotationsPage())) {Name = "Annotations"}
            };

            // A transparent background lets the page's ListPageBackground show through, and
            // HasUnevenRows lets each cell size to its content.
            var table = new TableView()
            {
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                Root = new TableRoot() {section}
            };

            Content = table;
        }


        private GenericListPage<Entitlement> GetEntitlementPage()
        {
            // Shows every entitlement unfiltered; the Purchases page shows a subset of this same
            // collection.
            return new GenericListPage<Entitlement>
            {
                Title = "Entitlements",
                DataSource = Authentication.CurrentAccount.Entitlements.GetAllObjects(),
            };
        }
        /// <summary>
        /// Filters the entitlements to store purchases only, Google or Apple in-app.
        /// </summary>
        private GenericListPage<Entitlement> GetPurchasesPage()
        {
            // Where is deferred, so the source filter runs each time the list view enumerates
            // DataSource, not when the page is built; entitlements whose source is neither of the
            // two in-app purchase values are left out.
            return new GenericListPage<Entitlement>
            {
                Title = "Purchases",
                DataSource = Authentication.CurrentAccount.Entitlements.GetAllObjects().Where(e => e.source == EntitlementSource.GoogleInAppPurchase || 
                                                   e.source == EntitlementSource.AppleInAppPurchase)
            };
        }
        /// <summary>
        /// The policy, favourites and annotations pages follow one pattern: take every object from
        /// the matching account collection and give it to a titled GenericListPage.
        /// </summary>
        private GenericListPage<PolicyAcceptance> GetPoliciesPage()
        {
            var acceptedPolicies = Authentication.CurrentAccount.AcceptedPolicies.GetAllObjects();

            return new GenericListPage<PolicyAcceptance>
            {
                Title = "Accepted Policies",
                DataSource = acceptedPolicies
            };
        }
        private GenericListPage<Favourite> GetFavouritesPage()
        {
            var favourites = Authentication.CurrentAccount.Favourites.GetAllObjects();

            return new GenericListPage<Favourite>
            {
                Title = "Favourites",
                DataSource = favourites
            };
        }
        private GenericListPage<Annotation> GetAnnotationsPage()
        {
            return new GenericListPage<Annotation>
            {
                Title = "Annotations",
                DataSource = Authentication.CurrentAccount.Annotations.GetAllObjects()
            };
        }
    }
}
