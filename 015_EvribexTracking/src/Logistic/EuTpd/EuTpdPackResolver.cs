using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat;

namespace Evribex.Tracking.Logistic.EuTpd
{
    /// <summary>
    /// Finds the issuing country of a TPD pack code among the known issuer formats, trying the most
    /// recently matched format first.
    /// </summary>
    internal static class EuTpdPackResolver
    {
        private static readonly List<EuTpdCodeFormat> formats =
            TpdIssuerIdCodeDescriptor.All.Select(d => new EuTpdCodeFormat(d.Country, d.RegexExpression)).ToList();

        public static (bool resolved, string country) Resolve(string code)
        {
            if (string.IsNullOrEmpty(code)) return (false, null);

            lock (formats)
            {
                foreach (var format in formats)
                {
                    if (format.GetMatchedCountry(code) is { } country)
                    {
                        // Most recent match first.
                        formats.Sort((a, b) => b.CompareTo(a));
                        return (true, country);
                    }
                }
            }
            return (false, null);
        }
    }
}
