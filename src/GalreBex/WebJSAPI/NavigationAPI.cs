using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// Lets pages open tiles by ID or UUID, open addresses, go back, go home and open the sign-in
    /// page.
    /// </summary>
    public class NavigationAPI : IJSInvokeable
    {
        /// <summary>
        /// Opens the sign-in page over the current one; an instruction tile runs instead.
        /// </summary>
        public async Task NavToSignIn()
        {
            NavHelper.NavToModal(await WebLoginPage.Create());
        }

        public async Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            invocationList.TryDequeue(out var invoked);
            switch (invoked)
            {
                case "navTo":
                    if (args["url"] != null)
                        NavHelper.NavTo(args["url"]);
                    else
                        NavHelper.NavTo(TileID(args), args["overwrite"] == "true");
                    break;
                case "navToModal":
                    if (args["url"] != null)
                        NavHelper.NavToModal(args["url"]);
                    else
                        NavHelper.NavToModal(TileID(args));
                    break;
                case "goBack":
                    NavHelper.GoBack();
                    break;
                case "home":
                    await NavHelper.NavigateHome();
                    break;
                case "signIn":
                    await NavToSignIn();
                    break;
                default:
                    throw new MissingMemberException("NavigationAPI does not contain member: " + invoked);
            }
            return null;
        }

        /// <summary>
        /// A numeric tileID finds the tile by ID, a tileUUID by UUID.
        /// </summary>
        private static object TileID(NameValueCollection args)
        {
            if (long.TryParse(args["tileID"], out long id))
                return id;
            return args["tileUUID"] ?? args["tileID"];
        }
    }
}
