/*
 * Extends a scanned-code item with product code, unit type, barcode and barcode variant.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    /// <summary>
    /// The data-contract name DeterminatedItem differs from the class name, so data-contract
    /// payloads identify the type by that spelling.
    /// </summary>
    [DataContract(Name = "DeterminatedItem")]
    public class DeterminedItem : CodeItem
    {
        [JsonPropertyName("productCode")]
        [DataMember(Name = "productCode", Order = 2)]
        public string ProductCode { get; set; }

        [JsonPropertyName("unitType")]
        [DataMember(Name = "unitType", Order = 4)]
        public string UnitType { get; set; }

        [JsonPropertyName("barcode")]
        [DataMember(Name = "barcode", Order = 5)]
        public string Barcode { get; set; }

        [JsonPropertyName("barcodeVariant")]
        [DataMember(Name = "barcodeVariant", Order = 6)]
        public string BarcodeVariant { get; set; }
    }
}
