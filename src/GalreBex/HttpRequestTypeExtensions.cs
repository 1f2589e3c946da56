using System.Net.Http;

namespace GalreBex
{
    internal static class HttpRequestTypeExtensions
    {
        public static HttpMethod ToHttpMethod(this HttpRequestType s1)
        {
            // The enum name is used as the method text, so each member name must match an HTTP
            // verb, for example Get gives "Get".
            return new System.Net.Http.HttpMethod(s1.ToString());
        }
    }

}
