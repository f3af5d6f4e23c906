/*
 * Holds a code and the country it resolves to. TryParse is the only way to build one: it asks
 * EuTpdPackResolver.Resolve, and when no country resolves it returns false with a null pack.
 */
using System.Diagnostics.CodeAnalysis;

namespace Evribex.Tracking.Logistic.EuTpd
{
    public class EuTpdPack
    {
        public string Country { get; private init; } = null;
        public string Code { get; private init; } = null;

        private EuTpdPack() {}

        public static bool TryParse(string code, [NotNullWhen(true)] out EuTpdPack pack)
        {
            (bool resolved, string country) = EuTpdPackResolver.Resolve(code);

            pack = !resolved ? null : new EuTpdPack
            {
                Code = code,
                Country = country,
            };

            return resolved;
        }
    }
}
