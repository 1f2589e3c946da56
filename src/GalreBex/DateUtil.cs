/*
 * Converts between DateTime and the servers' text format with the invariant culture, so the result
 * never depends on the device's locale.
 */
using System;
using System.Globalization;

namespace GalreBex
{
    /// <summary>
    /// Dates as the servers and the database write them: UTC, "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public static class DateUtil
    {
        public const string SqlDateFormat = "yyyy-MM-dd HH:mm:ss";

        public static DateTime ServerTimeNow => DateTime.UtcNow;

        public static string ServerNowString => ToSqlDateString(ServerTimeNow);

        /// <summary>
        /// Throws FormatException when the text does not match the format exactly, for example when
        /// the seconds are missing.
        /// </summary>
        public static DateTime ToDateTime(string date, string format = SqlDateFormat)
        {
            return DateTime.ParseExact(date, format, CultureInfo.InvariantCulture);
        }

        public static string ToSqlDateString(DateTime date)
        {
            return date.ToString(SqlDateFormat, CultureInfo.InvariantCulture);
        }

        public static string ToPrettyDate(DateTime date)
        {
            // Month names are in English because of the invariant culture.
            return date.ToString("d MMMM yyyy", CultureInfo.InvariantCulture);
        }
    }
}
