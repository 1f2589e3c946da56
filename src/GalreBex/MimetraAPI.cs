namespace GalreBex
{
    /// <summary>
    /// The bridge object of one HybridWebView; API handlers use it to find the calling page.
    /// </summary>
    public class MimetraAPI
    {
        public HybridWebView BoundWebView { get; }

        public MimetraAPI(HybridWebView boundWebView)
        {
            BoundWebView = boundWebView;
        }
    }
}
