/*
 * Routes text instructions from tiles and scripts to the sub-APIs held in static fields.
 * ParseUrlInstruction turns a request string such as "navigation.navTo?tileUUID=x" into an
 * argument collection. Its "method" entry is split on dots into a queue. The queued HandleRequest
 * dequeues the first name and either passes the rest of the queue and the same arguments to the
 * matching sub-API or handles the call itself. Tile actions reach the same path through
 * ExecuteAppInstruction. Unknown names raise MissingMemberException.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using System.Collections.Specialized;
using Xamarin.Essentials;
using System.Collections;
using static GalreBex.StringExtensions;
using System.Linq;
using GalreBex.WebJSAPI;
using static GalreBex.Logger;
using System.Threading.Tasks;

namespace GalreBex
{
    public static class ApplicationAPI
    {

        #region API_Level_Definitions

        /// <summary>
        /// One shared instance of each sub-API is created when the class is first used. The
        /// dispatch switch below forwards to these instances, so replacing one affects every
        /// caller.
        /// </summary>
        public static readonly UtilityAPI Utility = new UtilityAPI();
        public static readonly InterfaceAPI Interface = new InterfaceAPI();
        public static readonly AccountAPI Account = new AccountAPI();
        public static readonly CommsAPI Communication = new CommsAPI();
        public static readonly LoggingAPI Logging = new LoggingAPI();
        public static readonly DeviceAPI Device = new DeviceAPI();
        public static readonly NavigationAPI Navigation = new NavigationAPI();
        public static readonly StorageAPI Storage = new StorageAPI();
        public static readonly AnalyticsAPI Analytics = new AnalyticsAPI();


        #endregion

        public async static Task Refresh()
        {
            await NavHelper.RefreshNavStack(true);
        }

        public static string GetErrorMessage(string code)
        {
            // Takes the first run of digits anywhere in the code and casts it to ErrorType. For
            // example, "E0042", the form GetErrorCode produces, gives value 42. A code with no
            // digits makes int.Parse throw.
            ErrorType errType = (ErrorType)int.Parse(Regex.Match(code, @"\d+").Value);
            return errType.GetDescription();
        }

        public static async Task ExecuteAppInstruction(Tile? actionTile)
        {
            // Only tiles whose action is APPINSTRUCTION are handled; other or null tiles return
            // without effect. An encoded onClick script takes precedence over linkedUrl, and a
            // link is dispatched only when it starts with the web view's scheme.
            if (actionTile != null && actionTile.tileAction == "APPINSTRUCTION")
            {
                if (!String.IsNullOrEmpty(actionTile.onClickBase64))
                {
                    await JavascriptService.RunScript(actionTile.DecodedOnClickAction);
                }
                else if (actionTile.linkedUrl.StartsWith(HybridWebView.Scheme))
                {
                    await HandleRequest(actionTile.linkedUrl);
                }
                else
                {
                    Logger.Error("ApplicationAPI.ExecuteAppInstruction(): No valid instruction found for tile " + actionTile.ID);
                }
            }

        }

        public static async Task ExecuteJavascript(string script)
        {
            await JavascriptService.RunScript(script);
        }

        public static void InstructionComplete(string uuid, string error)
        {
            JavascriptService.InstructionComplete(uuid, error);
        }

        /// <summary>
        /// Handle passed request, requestString is expected to be formated as follows:
        /// scheme:method?arguments
        /// The method is a dot separated invocation list, the arguments are a url query string.
        /// A request without a scheme is treated as "internal:".
        /// </summary>
        public async static Task HandleRequest(string requestString)
        {
            // An empty request is ignored. A string with no colon gets the internal prefix so
            // ParseUrlInstruction can find the method part. The dispatch result is discarded, and
            // no caller is passed.
            if (String.IsNullOrEmpty(requestString)) return;
            if (!requestString.Contains(':')) requestString = "internal:" + requestString;
            NameValueCollection args = ParseUrlInstruction(requestString);
            await HandleRequest(new Queue<string>(args["method"].Split('.')), args);
        }

        ///<summary>
        /// Handles request of Application
        /// </summary>
        /// 
        ///<param name="invocationList">Queue of method instructions. Ex "HandleRequest.NavTo()" would be an invocationList of ["HandleRequest", "NavTo"] </param>
        ///<param name="args">Argument collection for method invocation. NavTo(tile = blah...) would be represented as a "tile" key with the value "blah" </param>
        public async static Task<JSResult?> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI? caller = null)
        {
            JSResult? result = null;
            // TryDequeue leaves call null on an empty queue, which falls to the default case and
            // throws. Each sub-API receives the queue with its own name already removed.
            invocationList.TryDequeue(out var call);
            switch (call)
            {
                case "interface":
                    result = await Interface.HandleRequest(invocationList, args, caller);
                    break;
                case "navigation":
                    result = await Navigation.HandleRequest(invocationList, args, caller);
                    break;
                case "utility":
                    result = await Utility.HandleRequest(invocationList, args, caller);
                    break;
                case "storage":
                    result = await Storage.HandleRequest(invocationList, args, caller);
                    break;
                case "account":
                    result = await Account.HandleRequest(invocationList, args, caller);
                    break;
                case "comms":
                    result = await Communication.HandleRequest(invocationList, args, caller);
                    break;
                case "log":
                    result = await Logging.HandleRequest(invocationList, args, caller);
                    break;
                case "device":
                    result = await Device.HandleRequest(invocationList, args, caller);
                    break;
                case "analytics":
                    result = await Analytics.HandleRequest(invocationList, args, caller);
                    break;
                case "refresh":
                    await Refresh();
                    break;
                case "getErrorMessage":
                    result = GetErrorMessage(args["code"]).ToJSResult();
                    break;
                case "instructionComplete":
                    InstructionComplete(args["uuid"], args["error"]);
                    break;

                // Aliases for commonly used members of the sub APIs

                // Navigation
                case "navto":
                    // Rewrites the alias into the navigation form. With "navto?uuid=x" the queue
                    // becomes ["navTo"] and a tileUUID entry holding x is added, so Navigation
                    // sees the same input as "navigation.navTo?tileUUID=x".
                    invocationList.Enqueue("navTo");
                    args.Add("tileUUID", args["uuid"]);
                    result = await Navigation.HandleRequest(invocationList, args, caller);
                    break;
                case "signIn":
                    await Navigation.NavToSignIn();
                    break;
                // Account
                case "signOut":
                    await Account.SignOut();
                    break;
                default:
                    throw new MissingMemberException("MimetraAPI does not contain member: " + call);
            }
            return result;
        }

        public static NameValueCollection ParseUrlInstruction(string url)
        {
            // Splitting on both ':' and '?' yields scheme, method and query. For example,
            // "internal:log.info?msg=hi" becomes ["internal", "log.info", "msg=hi"]. The scheme is
            // dropped, and only the method and the decoded query pairs are returned. Any other
            // number of parts, or a null url, throws MalformedURIException.
            string[]? parts = url?.Split(new char[] { ':', '?' });
            if (parts != null)
            {
                if (parts.Length == 2 || parts.Length == 3)
                {
                    NameValueCollection queryArgs = new NameValueCollection { { "method", parts[1] } };
                    if (parts.Length == 3)
                    {
                        queryArgs.Add(HttpUtility.ParseQueryString(parts[2]));
                    }
                    return queryArgs;
                }
            }
            throw new MalformedURIException("Error with url: " + url);
        }
    }
}
