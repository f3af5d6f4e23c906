/*
 * Describes one invoiced product line: a required code and quantity, plus an optional GTIN,
 * package quantity and prices. With no Order set, DataContractSerializer writes the members in
 * alphabetical name order, not declaration order.
 */
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    [DataContract(Name = "invoiceProduct")]
    public class InvoiceProduct
    {
        [DataMember(Name = "productCode", IsRequired = true)]
        public string? ProductCode { get; set; }

        [DataMember(Name = "quantity", IsRequired = true)]
        public decimal Quantity { get; set; }

        [DataMember(Name = "gtin")]
        public string? Gtin { get; set; }

        [DataMember(Name = "packageQuantity")]
        public decimal? PackageQuantity { get; set; }

        [DataMember(Name = "netPrice")]
        public decimal? NetPrice { get; set; }

        [DataMember(Name = "grossPrice")]
        public decimal? GrossPrice { get; set; }
    }
}
