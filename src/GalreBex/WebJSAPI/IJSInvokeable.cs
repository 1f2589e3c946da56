using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// Implementation of this interface provides support for JS to call back the caller.
    /// </summary>
    public interface IJSInvokeable
    {
        /// <summary>
        /// The invocation list is a queue, so each handler can dequeue its own name segment and
        /// pass the rest on; caller is optional.
        /// </summary>
        Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null);
    }
}
