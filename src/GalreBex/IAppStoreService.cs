using System.Threading.Tasks;

namespace GalreBex
{
    /// <summary>
    /// The platform's app store: purchases, the app's listing and the review prompt.
    /// </summary>
    public interface IAppStoreService
    {
        Task RestorePurchases();
        Task OpenListing(string appId);
        Task RequestReview();
        Task<bool> ValidateReceipt(string productId, string transactionId);
    }
}
