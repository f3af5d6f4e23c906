using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.GS1;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Turns a scanned code into a ResolverResult when the code is of its item type.
    /// </summary>
    public interface IItemResolver
    {
        ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string code);
    }

    /// <summary>
    /// Resolves scanned codes to the items they stand for.
    /// </summary>
    public interface IResolverEngine
    {
        Task<ResolvedItemCodeResult> ResolveCode(string code, ScanModes mode, ResolverSettings resolveSettings, string productCode = null);
    }

    /// <summary>
    /// What a resolver read from a code: its item type and the product, batch and serial data in it.
    /// </summary>
    public class ResolverResult
    {
        private readonly ItemType itemType;
        private ItemType? overriddenItemType;

        public ResolverResult(ItemType itemType)
        {
            this.itemType = itemType;
        }

        public static ResolverResult UnknownTrackedItem() => new ResolverResult(ItemType.Unknown) { ItemCodes = new List<string>() };

        /// <summary>
        /// The overridden type when a resolver set one, else the type it was made with.
        /// </summary>
        public ItemType ItemType => overriddenItemType ?? itemType;

        public void OverrideItemType(ItemType type) => overriddenItemType = type;

        public string ItemTypeName { get; set; }
        public string GTIN { get; set; }
        public string OriginalItemCode { get; set; }
        public string ProductCode { get; set; }
        public string BarcodeVariant { get; set; }
        public string ProductionDate { get; set; }
        public string BatchIdentification { get; set; }
        public string SerialNumber { get; set; }
        public string UnitType { get; set; }
        public IEnumerable<string> ItemCodes { get; set; } = new List<string>();
        public ApplicationIdentifier ApplicationIdentifier { get; set; } = ApplicationIdentifier.Unknown;
    }

    public class TpdPackResolverResult : ResolverResult
    {
        public TpdPackResolverResult(string isoCountryCode) : base(ItemType.TpdPack)
        {
            IsoCountryCode = isoCountryCode;
        }

        public string IsoCountryCode { get; }
    }

    /// <summary>
    /// The items a scanned code stands for, or the message telling why there are none.
    /// </summary>
    public class ResolvedItemCodeResult
    {
        private ResolvedItemCodeResult(IEnumerable<RItem> items, string message)
        {
            Items = items ?? Enumerable.Empty<RItem>();
            Message = message;
        }

        public IEnumerable<RItem> Items { get; }

        public string Message { get; }

        public static ResolvedItemCodeResult Empty(string message) => new ResolvedItemCodeResult(null, message);

        public static ResolvedItemCodeResult CreateResult(IEnumerable<RItem> items, string message = null) => new ResolvedItemCodeResult(items, message);
    }

    /// <summary>
    /// Whether the content of an SSCC could be fetched, with the message to show.
    /// </summary>
    public class ResolvedSsccContentResult
    {
        public ResolvedSsccContentResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; }

        public string Message { get; }
    }
}
