namespace GalreBex
{
    /// <summary>
    /// HTTP methods; the member name is the method sent.
    /// </summary>
    public enum HttpRequestType
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}
