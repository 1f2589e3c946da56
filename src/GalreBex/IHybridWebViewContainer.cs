/*
 * Lets any view holding a HybridWebView expose it through one property.
 */
namespace GalreBex
{
    public interface IHybridWebViewContainer
    {
        HybridWebView WebView { get; }
    }
}
