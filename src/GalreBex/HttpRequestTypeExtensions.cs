/*
 * Builds an HttpMethod whose method text is the string that ToString returns for the given request
 * type.
 */
using System.Net.Http;

namespace GalreBex
{
    internal static class HttpRequestTypeExtensions
    {
        public static HttpMethod ToHttpMethod(this HttpRequestType type)
        {
            return new System.Net.Http.HttpMethod(type.ToString());
        }
    }

}
