/*
 * Bundles an item's resolution request, parsed code data, resolution source and product details.
 * The three references start as null, and Source holds its enum default until set.
 */
using Evribex.Tracking.Logistic.Shared.Enums;
using Evribex.Tracking.Logistic.Shared.Models;

namespace Evribex.Tracking.Logistic.Items.Resolution
{
    public class ResolvedItem
    {
        public ItemResolutionRequest? ItemResolutionRequest { get; set; } = null;
        public ParsedCodeInfo? CodeInfo { get; set; } = null;
        public ResolutionSource Source { get; set; }
        public ProductInfo? ProductInfo { get; set; } = null;
    }
}
