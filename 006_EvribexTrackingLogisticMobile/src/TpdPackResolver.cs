/*
 * Resolves a scanned code by testing it against regular expressions loaded from code-format
 * records in a Realm; the first matching format supplies the country code carried in the result,
 * and a code with no match resolves to an unknown tracked item. The provider keeps a compiled list
 * of non-deleted formats, rebuilds it when a Realm change notification arrives, and reorders it by
 * match count so that often-matched formats are tried first. Disposing the resolver disposes the
 * provider, which ends the subscription and the Realm instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Evribex.Tracking.Logistic.Mobile.Model;
using Serilog;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class TpdPackResolver : IItemResolver, IDisposable
    {
        public TpdPackResolver(RealmGate realmGate)
        {
            Provider = new CompiledCodeFormatProvider(realmGate.GetInstance());
        }

        private CompiledCodeFormatProvider Provider { get; }

        public ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string? code)
        {

            // Check codeFormat
            var (success, isoCountryCode) = Provider.ValidateRegEx(code.Replace((char)0x1D, ']'));
            if (!success)
            {
                return ResolverResult.UnknownTrackedItem();
            }
            
            // A null country code from the matched format becomes an empty string.
            return new TpdPackResolverResult(isoCountryCode ?? string.Empty)
            {
                // Regular stuff...
                ItemTypeName = itemTypeDescriptor.Name,
                GTIN = string.Empty,
                OriginalItemCode = code,
                ItemCodes = new List<string> { code },

                // Item specific stuff...
                ProductCode = string.Empty,
                BarcodeVariant = string.Empty,
                ProductionDate = string.Empty,
                BatchIdentification = string.Empty,
                SerialNumber = string.Empty
            };
        }

        public void Dispose()
        {
            Provider.Dispose();
        }

        private class CompiledCodeFormat
        {

            public string IsoCountryCode { get; private set; }
            public Regex CompiledRegularExpression { get; private set; }
            /// <summary>
            /// Counts successful matches for ordering; it starts at zero again after every reload
            /// because Load builds new objects.
            /// </summary>
            public int MatchCount { get; set; }

            public CompiledCodeFormat(RCodeFormat codeFormat)
            {
                IsoCountryCode = codeFormat.IsoCountryCode;
                CompiledRegularExpression = new Regex(codeFormat.RegularExpression);
            }
        }

        private class CompiledCodeFormatProvider : IDisposable
        {
            private readonly Realms.Realm realm;
            private readonly IDisposable subscriptionToken;
            private List<CompiledCodeFormat> All { get; set; }

            public CompiledCodeFormatProvider(Realms.Realm realm)
            {
                this.realm = realm;
                // The token keeps the subscription alive; any change to the non-deleted formats
                // triggers a full rebuild through Reload.
                subscriptionToken = realm.All<RCodeFormat>().Where(x => !x.IsDeleted).SubscribeForNotifications(
                    (sender, changes) =>
                    {
                        Reload();
                    });
                Load();
            }
            
            private void Reload()
            {
                Log.Debug("Reloading CompileCodeFormats");
                Load();
            }
            
            private void Load()
            {
                var allCodeFormats = realm.All<RCodeFormat>().Where(x => !x.IsDeleted);

                // Each pattern is compiled once per load rather than once per scanned code.
                All = allCodeFormats.ToList().Select(cf =>
                {
                    return new CompiledCodeFormat(cf);
                }).ToList();
            }

            /// <summary>
            /// Tries to match the code to a pre-loaded RegularExpression.
            /// </summary>
            /// <param name="code"></param>
            /// <returns><b>True</b> if a match was found where <b>isoCountryCode</b> the IsoCountryCodeof the CodeFormat whose RegularExpression matched the code.</returns>
            public (bool success, string isoCountryCode) ValidateRegEx(string code)
            {
                // The list is read once, so a reload that replaces All during this call does not
                // switch lists partway through.
                var list = All;
                var select = list.FirstOrDefault(cf => cf.CompiledRegularExpression.IsMatch(code));
                if (select != null && list != null)
                {
                    select.MatchCount++;
                    // Sorting happens only when the match is not already first. Example: [A:2,
                    // B:2], B matches, giving B:3, and the descending sort yields [B:3, A:2].
                    if (select != list[0])
                    {
                        list.Sort((l, r) => r.MatchCount - l.MatchCount);
                    }

                    return (true, select.IsoCountryCode);
                }

                return (false, string.Empty);
            }

            public void Dispose()
            {
                subscriptionToken?.Dispose();
                realm.Dispose();
            }
        }
    }
}
