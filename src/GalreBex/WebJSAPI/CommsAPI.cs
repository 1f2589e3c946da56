using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// Tells pages whether the device has a network.
    /// </summary>
    public class CommsAPI : IJSInvokeable
    {
        /// <summary>
        /// True when a network interface other than loopback is up.
        /// </summary>
        public bool IsInternetConnected => NetworkInterface.GetAllNetworkInterfaces()
            .Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        public Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            invocationList.TryDequeue(out var invoked);
            switch (invoked)
            {
                case "isInternetConnected":
                    return Task.FromResult(IsInternetConnected.ToJSResult());
                default:
                    throw new MissingMemberException("CommsAPI does not contain member: " + invoked);
            }
        }
    }
}
