/*
 * Verifies Google Play purchase data for the InAppBilling plugin and updates the current account's
 * entitlements. Only purchaseState 0 is handled. If the signature is valid the entitlement is
 * granted; if it is not, the entitlement is revoked. Any other state returns false and leaves the
 * entitlements untouched. An auto-renewing purchase with no synced entitlement is granted with an
 * expiry two days past server time.
 */
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

using Newtonsoft.Json.Linq;
using GalreBex;


namespace PriviNix
{
    public class ReceiptValidator : IInAppBillingVerifyPurchase
    {
        const int GraceDays = 2;

        public Task<bool> VerifyPurchase(string signedData, string signature, string productID = null, string transactionID = null)
        {
            var o = JObject.Parse(signedData);
            string extendedExpiry = null;
            var sku = (string)o["productId"];
            var transactionId = (string)o["orderId"];
            // The value is true whenever the field exists, whatever the field itself says.
            var autoRenewing = o["autoRenewing"] != null;
            var purchaseState = (int)o["purchaseState"];
            bool success = false;

            if ( purchaseState == 0)
            {
                success = ValidateReceipt(signedData, signature);

                if (success)
                {

                    if (autoRenewing)
                    {
                        var existing = Authentication.CurrentAccount.Entitlements.GetEntitlementFromSku(sku);

                        // Example: with server time 10:00 today, an unsynced subscription gets an
                        // expiry of 10:00 two days later.
                        if (existing == null || !existing.synced)
                        {
                            extendedExpiry = DateUtil.ToSqlDateString(DateUtil.ServerTimeNow.AddDays(GraceDays));
                        }
                    }
                    // extendedExpiry stays null for purchases that do not auto-renew and for
                    // entitlements that are already synced.
                    Authentication.CurrentAccount.Entitlements.GrantEntitlement(sku, EntitlementSource.GoogleInAppPurchase, transactionId, signedData, extendedExpiry);

                }
                else
                {
                    Authentication.CurrentAccount.Entitlements.RevokeEntitlement(sku);
                }
            }
            return Task.FromResult<bool>(success);
        }

        /// <summary>
        /// Returns true when the expiry is before server time plus GraceDays, which includes
        /// expiries already past; an empty expiry returns false.
        /// </summary>
        bool IsInGracePeriod(Entitlement ent)
        {
            if (!string.IsNullOrEmpty(ent.expiryDate))
            {
                return DateUtil.ToDateTime(ent.expiryDate, "yyyy-MM-dd HH:mm:ss") < DateUtil.ServerTimeNow.AddDays(GraceDays);

            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Builds the verification key by joining three transformed segments in the order s4, s3,
        /// s2, then hands the key, the receipt and the signature to the plugin's verifier.
        /// </summary>
        bool ValidateReceipt(string receiptData, string signature)
        {
            var s4 = InAppBillingImplementation.InAppBillingSecurity.TransformString("LHHCHk@OCfjpijhF8v1C@PDG@@NB@P9@LHHCBfJB@PD@r[N5f{enPEls3UPuLomO4[bBJjkBO{HeP1HYoLfNtofh5QSOQ099.5ygK6jnGwMF95IMv.s1yXQv3xnUqpPIR[", 1);
            var s3 = InAppBillingImplementation.InAppBillingSecurity.TransformString("i`pLIG;5MNI3zWjL4vgTEE1QlOTwJsV2-cXs4@O1StnlJ7lmICDiXLQppVMpiPZV1L:kf[EhQ7zlAHMQzJAM[gKhPvtK5)kjwh3DfapEh-DD)a1ekx@GjER22NGvD[VcR`", 2);
            var s2 = InAppBillingImplementation.InAppBillingSecurity.TransformString("5g0GYwTy{I0NipALYY6{TVL6i[UhLT7qMj`5S`S2z5:ba:;7oVVQQIK3l(gpnRF;lTQ:1nJofT5kOhK[1l6gYb:Ebbuuj[S{jU2UL4;emo3;MEn7A2@,sRaPQ73OGtJGBRBA", 3);
            var key = s4 + s3 + s2;
            return InAppBillingImplementation.InAppBillingSecurity.VerifyPurchase(key, receiptData, signature);
            
        }
    }
}
