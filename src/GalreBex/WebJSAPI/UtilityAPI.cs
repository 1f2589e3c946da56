/*
 * Handles store and settings requests from pages. Store actions go through whichever
 * IAppStoreService is registered with DependencyService.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// Lets pages open the app's store listing, ask for a review and open the app's settings.
    /// </summary>
    public class UtilityAPI : IJSInvokeable
    {
        public async Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            invocationList.TryDequeue(out var invoked);
            switch (invoked)
            {
                case "openListing":
                    // Without an appId argument, this app's own listing is opened through
                    // AppSettings.AppID.
                    await DependencyService.Get<IAppStoreService>().OpenListing(args["appId"] ?? AppSettings.AppID);
                    break;
                case "requestReview":
                    await DependencyService.Get<IAppStoreService>().RequestReview();
                    break;
                case "openAppSettings":
                    Device.OpenAppSettings();
                    break;
                default:
                    throw new MissingMemberException("UtilityAPI does not contain member: " + invoked);
            }
            // Every member completes with a null result, so pages receive no value back.
            return null;
        }
    }
}
