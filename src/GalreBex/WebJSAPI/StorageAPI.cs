/*
 * Dispatches page storage calls: files and downloaded resources go to App.model.Resources, and
 * notes go to the current account's Annotations. Page files are named by fileName, while
 * downloaded resources are found by resourceUUID.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// Lets pages keep files of their own on the device, read downloaded resources, and keep notes.
    /// </summary>
    public class StorageAPI : IJSInvokeable
    {
        public async Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            invocationList.TryDequeue(out var invoked);
            var resources = App.model.Resources;
            switch (invoked)
            {
                case "saveFile":
                    // Only the exact string "true" overwrites an existing file; "True", "1" or a
                    // missing value all count as false.
                    resources.SaveLocalResource(args["fileName"], args["contents"], args["overwrite"] == "true");
                    return null;
                case "downloadFile":
                    // Uses the same overwrite rule as saveFile, and replies only after the
                    // download has been awaited.
                    await resources.CreateResourceFromURL(args["fileName"], args["url"], args["overwrite"] == "true");
                    return null;
                case "readFile":
                    return (await resources.GetLocalResource(args["fileName"]).AsString()).ToJSResult();
                case "readFileBase64":
                    // The same file as readFile, returned as Base64 rather than as text.
                    return (await resources.GetLocalResource(args["fileName"]).AsBase64()).ToJSResult();
                case "deleteFile":
                    resources.DeleteLocalResource(args["fileName"]);
                    return null;
                case "readResource":
                    return (await resources.GetObjectByID(args["resourceUUID"]).AsString()).ToJSResult();
                case "saveNotes":
                    // The notes are passed on exactly as the page sent them.
                    Authentication.CurrentAccount.Annotations.SaveFromJS(args["notes"]);
                    return null;
                case "getNotes":
                    // Notes are fetched for the tile shown by the calling page; with no caller,
                    // the tile is null.
                    return Authentication.CurrentAccount.Annotations.GetAnnotationInjection(caller?.BoundWebView?.DisplayedTile).ToJSResult();
                default:
                    throw new MissingMemberException("StorageAPI does not contain member: " + invoked);
            }
        }
    }
}
