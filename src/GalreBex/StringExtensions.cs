/*
 * String helpers: culture-sensitive prefix and suffix checks with an optional case-insensitive
 * mode, checks for whether text parses as JSON or XML, and splitting into fixed-size chunks. The
 * validity checks trim the input first and report any parse exception as false instead of
 * throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace GalreBex
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool StartsWith(this string stringToCheck, string startingString, bool ignoreCase = false)
        {
            // Comparison uses the current culture, so results can differ from an ordinal check for
            // some characters.
            return stringToCheck.StartsWith(startingString, ignoreCase
                ? StringComparison.CurrentCultureIgnoreCase
                : StringComparison.CurrentCulture);
        }

        public static bool EndsWith(this string stringToCheck, string endingString, bool ignoreCase = false)
        {
            return stringToCheck.EndsWith(endingString, ignoreCase
                ? StringComparison.CurrentCultureIgnoreCase
                : StringComparison.CurrentCulture);
        }

        public static bool IsValidJson(this string strInput)
        {
            strInput = strInput.Trim();
            try
            {
                JToken.Parse(strInput);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsValidXml(this string strInput)
        {
            strInput = strInput.Trim();
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver set, LoadXml does not fetch external DTDs or entities while
                // checking the text.
                doc.XmlResolver = null;
                doc.LoadXml(strInput);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Yields consecutive chunks lazily, and the last chunk holds whatever remains. For
        /// example, "abcdefg" with size 3 gives "abc", "def", "g". A null or empty string yields
        /// nothing.
        /// </summary>
        public static IEnumerable<string> Split(this string str, int chunkSize)
        {
            if (!String.IsNullOrEmpty(str))
            {
                int i = 0;
                while (i < str.Length)
                {
                    if (i + chunkSize < str.Length)
                    {
                        yield return str.Substring(i, chunkSize);
                    }
                    else
                    {
                        yield return str.Substring(i);
                    }
                    i += chunkSize;
                }
            }
        }
    }
}
