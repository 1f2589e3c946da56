using System.Net;
using System.Text;

namespace GalreBex.ViewModels.CSHTML
{
    /// <summary>
    /// What the Razor template preprocessor puts under each template: Execute writes the page and
    /// GenerateString returns it.
    /// </summary>
    public abstract class RazorTemplateBase
    {
        private StringBuilder Output;

        public abstract void Execute();

        public string GenerateString()
        {
            Output = new StringBuilder();
            Execute();
            return Output.ToString();
        }

        public void WriteLiteral(string text)
        {
            Output.Append(text);
        }

        /// <summary>
        /// Writes a value HTML-encoded.
        /// </summary>
        public void Write(object value)
        {
            Output.Append(WebUtility.HtmlEncode(value?.ToString()));
        }
    }
}
