/*
 * Runs script text in the web view of the current page and lets the caller await the page's
 * answer. RunScript stores a TaskCompletionSource under a new GUID and wraps the script so that
 * the page calls instructionComplete with that GUID, plus the error text if the script threw.
 * InstructionComplete then removes the entry and completes or fails the task. A task whose page
 * never reports back stays pending.
 */
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// Runs app instructions written in JavaScript in the current page. A script's task completes
    /// when the page reports back through instructionComplete, and fails with the page's error.
    /// </summary>
    public static class JavascriptService
    {
        /// <summary>
        /// Takes the name of a function declared at the very start of the script; for example,
        /// "function onTap(e) {" gives onTap.
        /// </summary>
        private static readonly Regex FunctionName = new Regex(@"^\s*function\s+([A-Za-z_$][\w$]*)\s*\(");
        private static readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> Pending = new ConcurrentDictionary<string, TaskCompletionSource<bool>>();

        public static string BuildFunction(string body, string functionName)
        {
            return $"function {functionName}(event){{\n{body}\n}}";
        }

        /// <summary>
        /// A function definition, such as a tile's click action, is defined and then called.
        /// </summary>
        public static Task RunScript(string script)
        {
            // Three layouts are tried in turn: a TilePage's web view, a web view that is the
            // content of a NavigationPage's current page, or one that is the page's own content.
            var webView = (NavHelper.CurrentDisplayedPage() as TilePage)?.WebView
                ?? ((NavHelper.CurrentDisplayedPage() as NavigationPage)?.CurrentPage as ContentPage)?.Content as HybridWebView
                ?? (NavHelper.CurrentDisplayedPage() as ContentPage)?.Content as HybridWebView;
            if (webView == null)
                throw new InvalidOperationException("JavascriptService.RunScript(): no page can run the script.");

            string uuid = Guid.NewGuid().ToString();
            // Continuations run asynchronously, so code awaiting the task does not run inside
            // InstructionComplete.
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Pending[uuid] = completion;

            var definedFunction = FunctionName.Match(script);
            // A leading function definition is also called, with null as its event; other scripts
            // run as written.
            string call = definedFunction.Success ? $"\n{definedFunction.Groups[1].Value}(null);" : "";
            string wrapped = "(function(){ try {\n" + script + call
                + $"\nMimetra.instructionComplete('{uuid}'); }} catch (e) {{ Mimetra.instructionComplete('{uuid}', String(e)); }} }})();";
            // Started on the main thread and not awaited here; the task completes only through
            // InstructionComplete.
            Device.BeginInvokeOnMainThread(() => webView.EvaluateJavaScriptAsync(wrapped));
            return completion.Task;
        }

        public static void InstructionComplete(string uuid, string error)
        {
            // Unknown or repeated IDs are ignored, so each task completes only once.
            if (uuid != null && Pending.TryRemove(uuid, out var completion))
            {
                if (string.IsNullOrEmpty(error))
                    completion.TrySetResult(true);
                else
                    completion.TrySetException(new Exception(error));
            }
        }
    }
}
