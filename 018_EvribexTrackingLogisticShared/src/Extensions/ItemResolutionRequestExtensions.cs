/*
 * Decides whether a resolution request carries product data, meaning a non-empty barcode or a
 * usable product code.
 */
using Evribex.Tracking.Logistic.Shared.Models;

namespace Evribex.Tracking.Logistic.Shared.Extensions
{
    public static class ItemResolutionRequestExtensions
    {
        public static bool ContainsProductInfo(this ItemResolutionRequest request)
            => request != null 
                && (!string.IsNullOrEmpty(request.Barcode) || !IsNullOrUnknownProductCode(request.ProductCode));

        /// <summary>
        /// A product code counts as unusable when it is null, empty, or exactly the case-sensitive
        /// text "Unknown".
        /// </summary>
        public static bool IsNullOrUnknownProductCode(string productCode) => string.IsNullOrEmpty(productCode) || productCode == "Unknown";
    }
}
