/*
 * Item data with identity, product and unit fields plus product details. Every member carries
 * matching System.Text.Json and data contract names.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{

    // Small item class for use in the Sync webservice.
    [DataContract]
    public class ScannerSynchronizationItem : ItemBase
    {
        // item properties
        [JsonPropertyName("itemCode")]
        [DataMember(Name = "itemCode")]
        public string ItemCode { get; set; }
        [JsonPropertyName("itemTypeId")]
        [DataMember(Name = "itemTypeId")]
        public byte ItemTypeId { get; set; }
        /// <summary>
        /// ProductId is nullable, so an item with no product reads as null rather than 0.
        /// </summary>
        [JsonPropertyName("productId")]
        [DataMember(Name = "productId")]
        public int? ProductId { get; set; }
        /// <summary>
        /// Quantity and ProductNbUnits are plain ints, so fractional amounts cannot be carried
        /// here.
        /// </summary>
        [JsonPropertyName("quantity")]
        [DataMember(Name = "quantity")]
        public int Quantity { get; set; }
        /// <summary>
        /// GtinTypo reads and writes Gtin, so the value travels under both "gln" and "gtin". When a
        /// payload carries both keys, whichever the deserializer reads last wins.
        /// </summary>
        [DataMember(Name = "gln")]
        [JsonPropertyName("gln")]
        public string GtinTypo
        {
            get => Gtin; set => Gtin = value;
        }
        [JsonPropertyName("gtin")]
        [DataMember(Name = "gtin")]
        public string Gtin { get; set; }
        /// <summary>
        /// UnitTypeId is a nullable short, unlike the byte ItemTypeId.
        /// </summary>
        [JsonPropertyName("unitTypeId")]
        [DataMember(Name = "unitTypeId")]
        public short? UnitTypeId { get; set; }
        /// <summary>
        /// ItemToEventFlags is a short, narrower than the int EventFlags on events.
        /// </summary>
        [JsonPropertyName("itemToEventFlags")]
        [DataMember(Name = "itemToEventFlags")]
        public short ItemToEventFlags { get; set; }


        // extra for web
        [DataMember(Name = "productCode")]
        [JsonPropertyName("productCode")]
        public string ProductCode { get; set; }
        [DataMember(Name = "productDescription")]
        [JsonPropertyName("productDescription")]
        public string ProductDescription { get; set; }
        [DataMember(Name = "productBarcodeVariant")]
        [JsonPropertyName("productBarcodeVariant")]
        public string ProductBarcodeVariant { get; set; }
        [DataMember(Name = "productUnitType")]
        [JsonPropertyName("productUnitType")]
        public string ProductUnitType { get; set; }
        [DataMember(Name = "productNbUnits")]
        [JsonPropertyName("productNbUnits")]
        public int ProductNbUnits { get; set; }
        [DataMember(Name = "productCustomerCode")]
        [JsonPropertyName("productCustomerCode")]
        public string ProductCustomerCode { get; set; }
    }
}
