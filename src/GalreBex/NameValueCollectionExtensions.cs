/*
 * Yields the values stored under keys "0", "1", "2" and so on, stopping at the first missing key,
 * so keys "0", "1", "3" give two values.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace GalreBex
{
    public static class NameValueCollectionExtensions
    {
        public static IEnumerable<string> GetParamArray(this NameValueCollection collection)
        {
            for (int i = 0; collection[i.ToString()] != null; i++)
            {
                yield return collection[i.ToString()];
            }
        }
    }
}
