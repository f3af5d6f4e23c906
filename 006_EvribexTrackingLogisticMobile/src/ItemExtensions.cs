/*
 * Extension helpers on stored items and unit-type strings. One decides whether an item may leave
 * an event, and one decides whether it counts for a product subscription scope. The rest classify
 * a unit type as pallet, shipping case, bundle or pack. Each classifier trims the string and looks
 * it up case-insensitively in a list from Constants, and its item overload reads the item's
 * ProductUnitType.
 */
using System;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Model;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static class ItemExtensions
    {
        /// <summary>
        /// A code can be taken out of an operation when no other open (not finalized) event holds it.
        /// </summary>
        public static bool IsRemovable(this RItem item, REvent currentEvent)
        {
            // With no current event anything is removable. Otherwise every event on the item must
            // be finalized or be the current one, matched by EventUid. Example: events A finalized
            // and B current give true; an extra open event C gives false.
            return currentEvent == null || item.Events.ToList().All(e => e.Finalized || e.EventUid == currentEvent.EventUid);
        }

        public static bool IsProductInSubscription(this RItem item, ResolverSettings.ProductScopes productScope, Realm realm)
        {
            // Only a restricted scope filters anything. Items whose descriptor is SSCC pass, and
            // an item whose descriptor is not found is checked like a non-SSCC item.
            if (productScope != ResolverSettings.ProductScopes.Any && !(realm.Find<RItemTypeDescriptor>(item.ItemTypeId)?.IsSSCC() ?? false)) // filter sscc
            {
                // The item counts only if its product barcode is present and not "Unknown", and
                // its description is not the unknown-product resource text, both compared
                // case-insensitively.
                return item.ProductBarcode != null
                    && !string.Equals(item.ProductBarcode, "Unknown", StringComparison.InvariantCultureIgnoreCase)
                    && !item.ProductDescription.Equals(Properties.Resources.ItemResolver_UnknowProductCode, StringComparison.InvariantCultureIgnoreCase);
            }

            return true;
        }

        public static bool IsPallet(this string productUnitType)
        {
            if (string.IsNullOrEmpty(productUnitType))
            {
                return false;
            }

            // Trimming and case-insensitive comparison let padded or differently cased unit types
            // still match the configured names.
            if (Constants.UnitTypesConsideredAsPallet.Contains(productUnitType.Trim(), StringComparer.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public static bool IsPallet(this RItem item)
        {
            if (item == null)
            {
                return false;
            }
            // A null item is not a pallet; otherwise the decision rests on its unit type string
            // alone.
            return IsPallet(item.ProductUnitType);
        }

        public static bool IsShippingCase(this string productUnitType)
        {
            if (string.IsNullOrEmpty(productUnitType))
            {
                return false;
            }

            // Same trimmed, case-insensitive lookup as IsPallet, against the shipping-case list.
            if (Constants.UnitTypesConsideredAsShippingCase.Contains(productUnitType.Trim(), StringComparer.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public static bool IsShippingCase(this RItem item)
        {
            if (item == null)
            {
                return false;
            }
            return IsShippingCase(item.ProductUnitType);
        }
        
        public static bool IsBundle(this string productUnitType)
        {
            if (string.IsNullOrEmpty(productUnitType))
            {
                return false;
            }

            // Same trimmed, case-insensitive lookup, against the bundle list.
            if (Constants.UnitTypesConsideredAsBundle.Contains(productUnitType.Trim(), StringComparer.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public static bool IsBundle(this RItem item)
        {
            if (item == null)
            {
                return false;
            }
            return IsBundle(item.ProductUnitType);
        }

        public static bool IsPack(this string productUnitType)
        {
            if (string.IsNullOrEmpty(productUnitType))
            {
                return false;
            }

            // Same trimmed, case-insensitive lookup, against the pack list.
            if (Constants.UnitTypesConsideredAsPack.Contains(productUnitType.Trim(), StringComparer.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public static bool IsPack(this RItem item)
        {
            if (item == null)
            {
                return false;
            }
            return IsPack(item.ProductUnitType);
        }
    }
}
