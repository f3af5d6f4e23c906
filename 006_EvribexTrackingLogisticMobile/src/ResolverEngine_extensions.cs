using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    partial class ResolverEngine
    {
        private IDictionary<ItemType, IItemResolver> GetItemResolverMap(ResolverSettings resolverSettings)
        {
            // Picks the base map from AcceptedCodes: TPD and JALVEVO_E2 share one map, and any
            // value not listed uses the default map. It then drops the resolvers that the product
            // scope forbids and creates the instances.
            Dictionary<ItemType, IItemResolver> BuildCostlyDictionary()
            {
                if (resolverSettings.AcceptedCodes == ResolverSettings.AcceptedCodeTypes.TPD ||
                    resolverSettings.AcceptedCodes == ResolverSettings.AcceptedCodeTypes.JALVEVO_E2
                    )
                    return Hydrate(FilterOutResolvers(TPDItemResolverMap, resolverSettings));
                else if (resolverSettings.AcceptedCodes == ResolverSettings.AcceptedCodeTypes.JALVEVO)
                    return Hydrate(FilterOutResolvers(JALVEVOItemResolverMap, resolverSettings));
                else if(resolverSettings.AcceptedCodes == ResolverSettings.AcceptedCodeTypes.SUPIOnly)
                    return Hydrate(FilterOutResolvers(SupiOnlyResolverMap, resolverSettings));
                else 
                    return Hydrate(FilterOutResolvers(DefaultItemResolverMap, resolverSettings));
            }

            var key = resolverSettings;

            var prevKey = repeatOptimizer.key;
            var prevValue = repeatOptimizer.value;
            // Reuse depends on how ResolverSettings implements Equals. With reference equality,
            // only the same instance hits the memo.
            if (key.Equals(prevKey))
            {
                return prevValue;
            }

            var calculatedValue = BuildCostlyDictionary();
            repeatOptimizer = (key, calculatedValue);
            return calculatedValue;
        }

        /// <summary>
        /// Create all resolver instances
        /// </summary>
        /// <param name="resolvers">A mapping of itemtypes and resolver types</param>
        private Dictionary<ItemType, IItemResolver> Hydrate(IEnumerable<KeyValuePair<ItemType,Type>> resolvers)
        {
            // Each resolver comes from the container and throws if its type is not registered.
            // Whether instances are shared depends on the registration lifetime.
            return resolvers.ToDictionary(p => p.Key, p => (IItemResolver)serviceProvider.GetRequiredService(p.Value));
        }

        /// <summary>
        /// Certain item resolvers can/should be disabled depending on given resolver settings. This method does the filtering.
        /// </summary>
        /// <param name="baseResolverList">list of all the applicable default resolvers</param>
        /// <param name="resolverSettings">resolver settings to decide which resolvers to filter out</param>
        private static IEnumerable<KeyValuePair<ItemType, Type>> FilterOutResolvers(IEnumerable<KeyValuePair<ItemType, Type>> baseResolverList, ResolverSettings resolverSettings)
        {
            // Strict scope drops Regex and TpdPack, which can produce items for products that are
            // not in the product table.
            if(resolverSettings.ProductScope == ResolverSettings.ProductScopes.Strict)
            {
                baseResolverList = baseResolverList.Where(p => p.Key != ItemType.Regex && p.Key != ItemType.TpdPack);
            }
            return baseResolverList;
        }

        /// <summary>
        /// Get the resolver for the given item type
        /// </summary>
        private IItemResolver GetResolver(ItemType itemType)
        {
            // Uses the default map regardless of settings, so any known item type gets its
            // resolver here.
            if (!DefaultItemResolverMap.TryGetValue(itemType, out var resolverType))
            {
                // resolver not found for that item type
                return UnknownResolver.Instance;
            }

            return (IItemResolver)serviceProvider.GetRequiredService(resolverType);
        }

        public void Dispose()
        {
            realm.Dispose();
        }
    }
}
