/*
 * Represents a warranty card identified by a product code and a serial number, and converts it to
 * and from a warranty web link. ToString builds the link with both values URI-escaped as the p and
 * code query parameters. TryParse(string) requires an absolute URI and hands it to TryParse(Uri),
 * which checks host and path case-insensitively, splits the query into key/value pairs and builds
 * a card only when both values are present and non-empty.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Evribex.Tracking.Logistic.Dorvera
{
    public class DorveraCard
    {
        public DorveraCard(string productCode, string serialNumber)
        {
            // Empty strings are rejected as well as null, and both cases throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(productCode) || string.IsNullOrEmpty(serialNumber))
                throw new ArgumentNullException();

            ProductCode = productCode;
            SerialNumber = serialNumber;
        }

        public string ProductCode { get; }
        public string SerialNumber { get; }

        public override string ToString() => $@"https://www.dorvera.com/warranty?p={Uri.EscapeDataString(ProductCode)}&code={Uri.EscapeDataString(SerialNumber)}";

        public static bool TryParse(string itemCode, [NotNullWhen(true)] out DorveraCard? card)
            => Uri.TryCreate(itemCode, UriKind.Absolute, out var u)
                    ? TryParse(u, out card)
                    : (card = default) is not null;

        public static bool TryParse(Uri uri, [NotNullWhen(true)] out DorveraCard? card)
        {
            card = default;

            if (!String.Equals(uri.Host, "www.dorvera.com", StringComparison.OrdinalIgnoreCase))
                return false;

            if (!String.Equals(uri.AbsolutePath, "/warranty", StringComparison.OrdinalIgnoreCase))
                return false;

            // Query can be empty; the leading '?' is trimmed so the first key is not prefixed by
            // it.
            var query = uri.Query?.TrimStart('?');

            if (String.IsNullOrEmpty(query))
                return false;

            // Each pair is split at its first '=' only, so a value may itself contain '='; parts
            // with no '=' at all are dropped.
            var pairs = from qp in query.Split('&')
                        let pkv = qp.Split(new[] { '=' }, 2)
                        where pkv.Length > 1
                        select (key: pkv[0], value: pkv[1]);

            string? product = null, serial = null;

            // A key that appears more than once keeps its last value, e.g. "p=A&p=B" gives product
            // "B".
            foreach (var (k, v) in pairs)
            {
                if (String.Equals(k, "p", StringComparison.OrdinalIgnoreCase))
                    product = v;
                else if (String.Equals(k, "code", StringComparison.OrdinalIgnoreCase))
                    serial = v;
            }

            if (String.IsNullOrEmpty(product) || String.IsNullOrEmpty(serial))
                return false;

            card = new DorveraCard(product, serial);
            return true;
        }
    }
}
