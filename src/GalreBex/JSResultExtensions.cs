/*
 * Wraps any value in a JSResult holding its Json.NET text.
 */
using Newtonsoft.Json;

namespace GalreBex
{
    public static class JSResultExtensions
    {
        public static JSResult ToJSResult<T>(this T value)
        {
            return new JSResult(JsonConvert.SerializeObject(value));
        }
    }
}
