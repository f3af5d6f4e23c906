/*
 * Helpers that URL-encode strings and format date-time offsets as query parameter values.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    public static class StringExtensions
    {
        public static string UrlEncoded(this string source)
        {
            // Null or empty input gives an empty string.
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            return System.Net.WebUtility.UrlEncode(source);
        }

        /// <summary>
        /// Uses millisecond precision plus the UTC offset. For example, an offset of +02:00 ends
        /// the text in " +02:00", which encodes to "+%2B02%3A00".
        /// </summary>
        public static string ToGetParameterValue(this DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset
                .ToString("yyyy-MM-dd HH:mm:ss.fff zzz")
                .UrlEncoded();
        }

        /// <summary>
        /// A missing value gives an empty string.
        /// </summary>
        public static string ToGetParameterValue(this DateTimeOffset? dateTimeOffset)
        {
            if (!dateTimeOffset.HasValue)
            {
                return string.Empty;
            }

            return dateTimeOffset.Value.ToString("yyyy-MM-dd HH:mm:ss.fff zzz")
                .UrlEncoded();
        }
    }
}
