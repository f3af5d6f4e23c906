/*
 * Pairs a country code with a regular expression that recognises codes from that country.
 * GetMatchedCountry returns the country only when the pattern matches, and then records the UTC
 * time of that match. CompareTo orders formats by that time.
 */
using System;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Logistic.EuTpd
{
    class EuTpdCodeFormat : IComparable<EuTpdCodeFormat>
    {
        public string CountryCode { get; private set; }
        private readonly Regex compiledRegularExpression;
        private DateTime lastMatch = DateTime.MinValue;

        public string GetMatchedCountry(string code)
        {
            if (!compiledRegularExpression.IsMatch(code))
                return null;

            // Only a successful match moves the timestamp; a failed match leaves the format's
            // place in the ordering unchanged.
            this.lastMatch = DateTime.UtcNow;
            return this.CountryCode;
        }

        public EuTpdCodeFormat(string countryCode, string regex)
        {
            CountryCode = countryCode;
            compiledRegularExpression = new Regex(regex, RegexOptions.Compiled | RegexOptions.CultureInvariant);
        }

        public EuTpdCodeFormat(string countryCode, Regex regex)
        {
            CountryCode = countryCode;
            compiledRegularExpression = regex;
        }

        /// <summary>
        /// Orders formats from the earliest last match to the latest. A format that has never
        /// matched, or a null other, counts as DateTime.MinValue, so two unmatched formats compare
        /// equal.
        /// </summary>
        public int CompareTo(EuTpdCodeFormat? other) => DateTime.Compare(lastMatch, other?.lastMatch ?? DateTime.MinValue);
    }
}
