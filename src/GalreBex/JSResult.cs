namespace GalreBex
{
    /// <summary>
    /// A value going back to a page, as JSON.
    /// </summary>
    public class JSResult
    {
        public string Json { get; }

        public JSResult(string json)
        {
            Json = json;
        }
    }
}
