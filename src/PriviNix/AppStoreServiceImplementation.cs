/*
 * Checks Google Play purchase data against its signature, then grants or revokes the matching
 * entitlement on the current account. It also queries subscription purchases inside an app store
 * session and opens the store listing or review page. Review prompting asks the user through an
 * action sheet and can push the next allowed request far into the future. VerifyPurchase relies on
 * the private ValidateReceipt, while the interface's product-and-transaction receipt check throws.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using static Plugin.InAppBilling.InAppBillingImplementation;
using GalreBex;
using GalreBex.Utilities;
using PriviNix.Utilities;
using Newtonsoft.Json.Linq;
using Plugin.StoreReview;
using Plugin.StoreReview.Abstractions;

namespace PriviNix
{
    public class AppStoreServiceImplementation : IAppStoreService, IInAppBillingVerifyPurchase
    {
        /// <summary>
        /// Taken once from CrossStoreReview in the constructor and shared by OpenListing and
        /// RequestReview.
        /// </summary>
        private readonly IStoreReview ReviewService;

        public AppStoreServiceImplementation()
        {
            ReviewService = CrossStoreReview.Current;
        }

		public async Task RestorePurchases()
		{
			await using var session = await GalreBex.Utilities.AppStoreService.AppStoreSession.Start();
			var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
		}

		/// <summary>
		/// Reads productId, orderId, autoRenewing and purchaseState from the signed JSON; the
		/// productId and transactionId arguments are not read. Only purchaseState 0 leads to a
		/// signature check, so any other state returns false and leaves entitlements untouched.
		/// </summary>
		public Task<bool> VerifyPurchase(string signedData, string signature, string productId =  null, string transactionId = null)
		{
			var json = JObject.Parse (signedData);

			var expirationDate = (string)null;
			var productIdLocal = (string)json ["productId"];
			var transId = (string)json ["orderId"];
			// A purchase counts as a subscription when the autoRenewing key is present at all,
			// whatever its value.
			var isSubscription = json ["autoRenewing"] != null;
			var purchaseState = (int)json ["purchaseState"];

			var success = false;
			if (purchaseState == 0) {
				success = ValidateReceipt (signedData, signature);
				if (success) {
					if (isSubscription) {
						var ent = Authentication.CurrentAccount.Entitlements.GetEntitlementFromSku (productIdLocal);
						// A subscription with no entitlement, or one not yet synced, gets a
						// provisional expiry GraceDays (2) days past server time. Otherwise
						// expirationDate stays null and is passed on as null.
						if (ent == null || !ent.synced) {
							expirationDate = DateUtil.ToSqlDateString (DateUtil.ServerTimeNow.AddDays (GraceDays));
						}
					}

					// Google doesn't provide a completion callback like iOS/Mac does, so we just need to ensure that the subscription is enabled on the server
					Authentication.CurrentAccount.Entitlements.GrantEntitlement (productIdLocal, EntitlementSource.GoogleInAppPurchase, transId,
						signedData, expirationDate);
				} else {
					// A failed signature check on a purchased item revokes any entitlement for
					// that product.
					Authentication.CurrentAccount.Entitlements.RevokeEntitlement (productIdLocal, EntitlementSource.GoogleInAppPurchase);
				}
			}
			return Task.FromResult<bool> (success);
		}

        /// <summary>
        /// The public key is rebuilt from three transformed parts joined in the order 1, 2, 3. It
        /// is then handed to the library verifier together with the raw JSON and the signature.
        /// </summary>
        bool ValidateReceipt(string receiptData, string signature)
        {
            string key1 = InAppBillingSecurity.TransformString("", 1);
            string key2 = InAppBillingSecurity.TransformString("", 2);
            string key3 = InAppBillingSecurity.TransformString("", 3);
            string base64key = key1 + key2 + key3;

            var verified = InAppBillingSecurity.VerifyPurchase(base64key, receiptData, signature);
            return verified;
        }



        /// <summary>
        /// Runs the store-listing call through Device.RunExternalTask, with 5000 passed alongside
        /// as on the review path.
        /// </summary>
        public Task OpenListing(string appId)
		{
			//https://plugins.xamarin.com/StoreReview
			return Device.RunExternalTask(() =>
			{
				ReviewService.OpenStoreListing(appId);
			}, 5000);

		}

		public async Task RequestReview()
		{
			//https://plugins.xamarin.com/StoreReview
			var page = NavHelper.CurrentDisplayedPage(); //this will only work on the main thread so we have to capture this before calling other thread requests
			// The returned string is matched against the same constants used as button labels, so
			// renaming one changes both the button and its case.
			var result = await Device.GetResultFromMainThread(() => page.DisplayActionSheet($"Enjoying {AppSettings.AppName}?", null, null, Rate, Later, Never));
			switch (result)
			{
				case Rate:
					//update the app store
					await Device.RunExternalTask(() => 
					ReviewService.OpenStoreReviewPage(AppSettings.AppID), 5000);
					break;
				// Later, or a dismissed sheet, matches no case and saves nothing, so a later
				// prompt stays possible.
				case Never:
					var nextAllowReviewRequest = DateTime.UtcNow.AddYears(1000);
					Parameters.SaveParameter(Parameter.NextReviewRequestAllowed, DateUtil.ToSqlDateString(nextAllowReviewRequest));
					break;
			}
		}

		const string Rate = "Rate Us";
		const string Later = "Later";
		const string Never = "Never";
		const int GraceDays = 2;

		/// <summary>
		/// Explicit implementation, so callers going through IAppStoreService get
		/// NotSupportedException; the private ValidateReceipt that takes a signature is a separate
		/// method.
		/// </summary>
		Task<bool> IAppStoreService.ValidateReceipt(string productId, string transactionId)
		{
			throw new NotSupportedException();
		}
	}
}
