/*
 * Turns a scanned code string into stored items. The public overloads clean the code, reject
 * over-long codes and pick a resolver map from the settings. They then call the private
 * ResolveCode, which walks item type descriptors by priority and stops at the first resolver that
 * returns a type other than Unknown. A single-code result is validated, may trigger a download of
 * SSCC content that is imported into the realm, and is then turned into an item by ProductResolver
 * and filtered by product subscription. A multi-code result sends each nested code back through
 * the public path. The engine keeps one realm instance for its whole lifetime, along with product
 * lookup caches and the last resolver map built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Evribex.Tracking.Logistic.Mobile;

public partial class ResolverEngine : IResolverEngine, IDisposable
{
    /// <summary>
    /// Keys (product code + GTIN + barcode variant) of every product lookup already made, including
    /// lookups that found nothing, so repeated misses skip the database; cleared by
    /// ClearPaputAndGtinCaches.
    /// </summary>
    private readonly HashSet<string> cachedGtins = new();
    /// <summary>
    /// Products found for those keys. A key present in cachedGtins but absent here means the
    /// earlier lookup returned null.
    /// </summary>
    private readonly Dictionary<string, RProduct> cachedProducts = new();

    /// <summary>
    /// SortedDictionary is ordered by priority ascending
    /// </summary>
    internal static IReadOnlyDictionary<ItemType, Type> DefaultItemResolverMap { get; } = new SortedDictionary<ItemType, Type>()
    {
        { ItemType.Sgtin, typeof(SgtinResolver) },
        { ItemType.Sscc, typeof(SsccResolver) },
        { ItemType.Regex, typeof(RegexResolver) },
        { ItemType.TpdPack, typeof(TpdPackResolver) },
        { ItemType.JalvevoPallet, typeof(JalvevoPalletResolver) },
        { ItemType.JALVEVOMasterCase, typeof(JALVEVOMasterCase) },
        { ItemType.JALVEVOCarton, typeof(JALVEVOCarton) },
        { ItemType.Gtin, typeof(Gtin) },
        { ItemType.DorveraCard, typeof(DorveraCardResolver) },
        { ItemType.DigitalLink, typeof(DigitalLinkResolver) },
        { ItemType.JalberexSparePart, typeof(JalberexSparePartResolver) },
        { ItemType.Supi12, typeof(Supi12Resolver) },
        { ItemType.LORVARENMasterCase, typeof(LORVARENMasterCase) },
        { ItemType.CCTMasterCase, typeof(CCTMasterCase)},
        { ItemType.CCTBundle, typeof(CCTBundle)},
        { ItemType.CNMasterCase, typeof(CNMasterCase)},
        { ItemType.CNBundle, typeof(CNBundle)},
        { ItemType.CNPack, typeof(CNPack)},
    };

    /// <summary>
    /// SortedDictionary is ordered by priority ascending
    /// </summary>
    private static IReadOnlyDictionary<ItemType, Type> TPDItemResolverMap { get; } = new SortedDictionary<ItemType, Type>()
    {
        { ItemType.Sgtin, typeof(SgtinResolver) },
        { ItemType.Sscc, typeof(SsccResolver) },
        { ItemType.TpdPack, typeof(TpdPackResolver) },
        { ItemType.JalvevoPallet, typeof(JalvevoPalletResolver) },
        { ItemType.JALVEVOMasterCase, typeof(JALVEVOMasterCase) },
        { ItemType.JALVEVOCarton, typeof(JALVEVOCarton) },
    };

    /// <summary>
    /// SortedDictionary is ordered by priority ascending
    /// </summary>
    private static IReadOnlyDictionary<ItemType, Type> JALVEVOItemResolverMap { get; } = new SortedDictionary<ItemType, Type>()
    {
        { ItemType.Sgtin, typeof(SgtinResolver) },
        { ItemType.Sscc, typeof(SsccResolver) },
        { ItemType.TpdPack, typeof(TpdPackResolver) },
        { ItemType.JalvevoPallet, typeof(JalvevoPalletResolver) },
    };

    /// <summary>
    /// SortedDictionary is ordered by priority ascending
    /// </summary>
    private static IReadOnlyDictionary<ItemType, Type> SupiOnlyResolverMap { get; } = new SortedDictionary<ItemType, Type>()
    {
        { ItemType.Supi12, typeof(Supi12Resolver) },
    };

    /// <summary>
    /// Set to true while an SSCC content download is running; ResolveSsccContent resets it on each
    /// exit path after setting it.
    /// </summary>
    public bool IsResolvingSscc = false;
    private readonly IServiceProvider serviceProvider;
    private readonly SsccService ssccService;

    private IQueryable<RItemTypeDescriptor>? itemTypeDescriptors;
    /// <summary>
    /// Last settings object and the resolver instances built for it. GetItemResolverMap returns the
    /// stored map when the settings equal this key, so repeated scans with the same settings reuse
    /// the same instances.
    /// </summary>
    private (object key, IDictionary<ItemType, IItemResolver> value) repeatOptimizer;

    /// <summary>
    /// Obtained once in the constructor and shared by lookups, imports and item creation; Dispose
    /// releases it, so the engine must not be used after disposal.
    /// </summary>
    private readonly Realms.Realm realm;

    public ResolverEngine(IServiceProvider serviceProvider, SsccService ssccService, RealmGate realmGate)
    {
        this.serviceProvider = serviceProvider;
        this.ssccService = ssccService;
        realm = realmGate.GetInstance();
    }

    private static IEnumerable<RItem>? FilterOutProductsOutsideSubs(Realms.Realm realm, IEnumerable<RItem>? retItems, ResolverSettings resolverSettings)
    {
        // Returns null when retItems is null; otherwise it materializes a list, so the
        // subscription check runs once per item.
        return retItems?.Where(i => i.IsProductInSubscription(resolverSettings.ProductScope, realm)).ToList();
    }

    /// <summary>
    /// Created on first access and kept for later calls; ascending Priority means lower numbers are
    /// tried first.
    /// </summary>
    private IQueryable<RItemTypeDescriptor> ItemTypeDescriptors => itemTypeDescriptors ??= realm.All<RItemTypeDescriptor>()
            .OrderBy(d => d.Priority)
            ;

    /// <summary>
    /// The first descriptor whose resolver yields a non-Unknown type decides the outcome, so
    /// priority order settles codes that several formats could match.
    /// </summary>
    private async Task<ResolvedItemCodeResult> ResolveCode(string code,
        ScanModes mode,
        ResolverSettings resolverSettings,
        IDictionary<ItemType, IItemResolver> resolverMap,
        string productCode
        )
    {
        foreach (var itd
            in ItemTypeDescriptors.OrderBy(d => d.Priority))
        {
            // Descriptor types left out of the active map (for example Regex and TpdPack under a
            // Strict product scope) get UnknownResolver, and the loop moves on only when the
            // result type is Unknown.
            if (!resolverMap.TryGetValue(itd.ItemType, out var resolver))
                resolver = UnknownResolver.Instance;

            var result = resolver.Resolve(itd, code);

            if (result.ItemType != ItemType.Unknown) //We found a resolver
            {
                if (result.ItemCodes.Count() == 1) //Item received from the resolver
                {
                    // When validation fails, the code is reported as not supported; lower-priority
                    // descriptors are not tried.
                    if (ssccService.ValidateAggregationCodes(resolverSettings, result))
                    {
                        // The key the item is stored under is taken from MinimalSerializedCode for
                        // the type name when it gives one. Otherwise it is the full code for
                        // labelled (unique) types, or the code after Helper.RemoveLeadingZero for
                        // unlabelled ones.
                        string minimalSerializedCode = MinimalSerializedCode
                            .FromItemType(result.OriginalItemCode, result.ItemTypeName) ??
                           (IsUniqueCode(itd)
                            ? result.OriginalItemCode
                            : Helper.RemoveLeadingZero(result.OriginalItemCode));

                        // Looked up so that ResolveSsccContent can skip the download when the item
                        // is already stored with a known product.
                        RItem item = realm.Find<RItem>(minimalSerializedCode);

                        //Even if it is not a pallet resolving mode, we will try to download content for already added items
                        var r = await ResolveSsccContent(result, resolverSettings, mode, item);

                        // ResolveSsccContent fails only when the device is offline. Query errors
                        // and not-found results still count as success with a message, so the item
                        // is still built.
                        if (!r.Success)
                            return ResolvedItemCodeResult.Empty(r.Message ?? string.Format(Resources.Scan_SsccCodeQueryError, result.OriginalItemCode));

                        var productItems = new List<RItem>();
                        // ProductResolver looks the item up again after any import, then either
                        // refreshes its product fields or builds a new RItem.
                        var prd = ProductResolver(itd, result, mode, resolverSettings, productCode, minimalSerializedCode);
                        item = null;
                        if (prd != null)
                            productItems.Add(prd);

                        // r.Message carries the download outcome (found count, not found or query
                        // error) to the caller.
                        return ResolvedItemCodeResult.CreateResult(FilterOutProductsOutsideSubs(realm, productItems, resolverSettings), r.Message);
                    }
                    
                    return ResolvedItemCodeResult.Empty(string.Format(Resources.Scan_SsccCodeNotSupported, code));
                }

                //Multiple item codes, e.g. DigitalLink
                var itemList = new List<RItem>();

                // Each nested code is resolved as its own scan. Null results are skipped, and the
                // combined list is filtered by subscription again.
                foreach (var c in result.ItemCodes)
                {
                    // The nested codes go back through the public overload. That rebuilds the
                    // settings in the same aggregation mode and strips special characters again
                    // for every code.
                    var r = await ResolveCode(c, mode, resolverSettings.AggregationScanMode, resolverSettings, productCode);
                    if (r != null)
                        itemList.AddRange(r.Items);
                }
                return ResolvedItemCodeResult.CreateResult(FilterOutProductsOutsideSubs(realm, itemList, resolverSettings));
            }
        }

        //No resolver
        return ResolvedItemCodeResult.Empty(Resources.Scan_InvalidCodeBody + "\n'" + code + "'");
    }

    public Task<ResolvedItemCodeResult> ResolveCode(string code, ScanModes mode, ResolverSettings resolveSettings, string productCode = null)
    {
        // Uses PalletMode as the aggregation scan mode.
        return ResolveCode(code, mode, ResolverSettings.AggregationScanModes.PalletMode, resolveSettings, productCode);
    }

    public async Task<ResolvedItemCodeResult> ResolveCode(string code, ScanModes mode, ResolverSettings.AggregationScanModes aggregationScanningMode, ResolverSettings resolverSettings, string productCode)
    {
        var resolverMap = GetItemResolverMap(resolverSettings);

        // Cleaning happens before the length check, so the limit applies to the cleaned code.
        code = code.RemoveSpecialCharacters();

        // Example: a 101-character cleaned code returns an empty result with the invalid-code
        // message, while exactly 100 characters proceeds.
        if (code?.Length > 100)
        {
            // Code is too long
            return ResolvedItemCodeResult.Empty(Resources.Scan_InvalidCodeBody + "\n'" + code + "'");
        }
        else
        {
            // The settings are copied with the requested aggregation mode before resolving.
            return await ResolveCode(code, mode, new ResolverSettings(resolverSettings, aggregationScanningMode, true), resolverMap, productCode);
        }
    }

    /// <summary>
    /// Tries only Sgtin, JALVEVOMasterCase and JALVEVOCarton, in that order, ignoring settings and
    /// maps. It does no SSCC download and no product lookup.
    /// </summary>
    public ResolverResult ResolveCode(string code)
    {
        var result = ResolveCode(ItemType.Sgtin, code);
        if (result.ItemType != ItemType.Unknown)
            return result;

        result = ResolveCode(ItemType.JALVEVOMasterCase, code);
        if (result.ItemType != ItemType.Unknown)
            return result;

        result = ResolveCode(ItemType.JALVEVOCarton, code);
        if (result.ItemType != ItemType.Unknown)
            return result;

        return ResolverResult.UnknownTrackedItem(); //We didn't handle it
    }

    public ResolverResult ResolveCode(ItemType itemType, string code)
    {
        // Descriptors are matched by the type their name parses to (a type has several spellings). If no
        // descriptor has that type, itd is null and the next line throws.
        var itd = ItemTypeDescriptors.AsEnumerable().FirstOrDefault(itd => itd.ItemType == itemType);
        // GetResolver always reads the default map, so product-scope and accepted-code filtering
        // do not apply here.
        var resolver = GetResolver(itd.ItemType);
        var result = resolver.Resolve(itd, code);
        if (result.ItemType != ItemType.Unknown)
            return result;

        return ResolverResult.UnknownTrackedItem(); //We didn't handle it
    }

    /// <summary>
    /// Success is false only when offline. Every other outcome is success, with an optional message
    /// for the user.
    /// </summary>
    private async Task<ResolvedSsccContentResult> ResolveSsccContent(ResolverResult result, ResolverSettings resolverSettings, ScanModes mode, RItem item)
    {
        // A download is needed only when all of these hold: the code is an SSCC, pallet resolving
        // is enabled, and the event restriction either is None or is Aggregation while the scan
        // mode is Pallet. In addition, the item must not be stored with a known product, and the
        // mode must not be one that only consumes stored content.
        bool resolvingRequiredDownload = result.ItemType == ItemType.Sscc
            && resolverSettings.PalletResolvingMode != ResolverSettings.PalletResolvingModes.None
            && !(resolverSettings.PalletResolvingForEvent != ResolverSettings.PalletResolvingForEvents.None
            && !(
                resolverSettings.PalletResolvingForEvent == ResolverSettings.PalletResolvingForEvents.Aggregation
                && mode == ScanModes.Pallet
                )
            )
            && !(item != null && item.ProductCode != "Unknown") //If the item is in DB (and not a dummy product) we will not try to download content
            && !(mode == ScanModes.EpalOut || mode == ScanModes.Deallocation || mode == ScanModes.Aggregation || mode == ScanModes.ExpeditionPendingOrder
            )
        ;

        if (resolvingRequiredDownload)
        {
            IsResolvingSscc = true;
            // Checked before the progress dialog opens, so nothing is shown when there is no
            // connection.
            if (!NetworkService.IsConnected())
            {
                IsResolvingSscc = false;
                return new ResolvedSsccContentResult(false, string.Format(Resources.Scan_SsccCodeNetworkFailureBody, result.OriginalItemCode));
            }

            // Non-cancellable dialog; it is disposed in the finally block whatever the outcome.
            IProgressDialog? progressDialog = PopupDialogs.ShowProgressDialog(Resources.Scan_SsccCodeRetrieving, false);
            try
            {
                var agg = await ssccService.ResolveSscc(result.OriginalItemCode);
                IsResolvingSscc = false;

                // A response lacking the event, its parent or its children imports nothing and is
                // reported as not found.
                if (agg?.AggEvent == null || agg.AggEvent.Parent == null || agg.AggEvent.Children == null)
                {
                    return new ResolvedSsccContentResult(true, string.Format(Resources.Scan_SsccCodeNotFound, result.OriginalItemCode));
                }

                int aggCount = 0, disagCount = 0;
                // The import must run inside a write transaction. It joins the caller's open
                // transaction if there is one; otherwise WriteEx wraps it in its own write.
                if (realm.IsInTransaction)
                {
                    AggregationExtensions.ImportAggregationEvents(realm, [agg.AggEvent], false, ref aggCount, ref disagCount);
                }
                else
                {
                    await realm.WriteEx(() => AggregationExtensions.ImportAggregationEvents(realm, [agg.AggEvent], false, ref aggCount, ref disagCount));
                }

                // The message reports how many children the aggregation event contained.
                return new ResolvedSsccContentResult(true, string.Format(Resources.Scan_SsccCodeFound, agg.AggEvent.Children.Count, result.OriginalItemCode));
            }
            catch (Exception resolveCodeToContentException)
            {
                // Any exception from the download or import is logged and turned into a
                // query-error message. The result is still success, so the caller goes on to build
                // the item.
                Log.Logger.Warning(resolveCodeToContentException, "Content of the aggregation can not be retrieved!");
                return new ResolvedSsccContentResult(true, string.Format(Resources.Scan_SsccCodeQueryError, result.OriginalItemCode));
            }
            finally
            {
                if (progressDialog != null)
                    progressDialog.Dispose();

                // Reset here as well, so the flag cannot stay true after an exception.
                IsResolvingSscc = false;
            }
        }

        // No download was needed, so there is no message.
        return new ResolvedSsccContentResult(true, null);
    }
}
