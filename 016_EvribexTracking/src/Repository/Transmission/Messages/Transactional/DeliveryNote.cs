/*
 * Extends the base message into a delivery note. It adds order and expected delivery times, flags
 * for internal transactions and original customer documents, transport and customs entries, a
 * destination type, products, related documents, the stock owner, the sold-to party and the
 * destination.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    [DataContract(Name = "deliveryNote")]
    public class DeliveryNote : BaseMessage
    {
        [DataMember(Name = "orderDateTime", IsRequired = true)]
        public DateTimeOffset OrderDateTime { get; set; }

        [DataMember(Name = "expectedDeliveryDateTime", IsRequired = false)]
        public DateTimeOffset? ExpectedDeliveryDateTime { get; set; }

        [DataMember(Name = "isInternalTransaction", IsRequired = true)]
        public bool IsInternalTransaction { get; set; }

        [DataMember(Name = "isOriginalCustomerDocument", IsRequired = true)]
        public bool IsOriginalCustomerDocument { get; set; }

        [DataMember(Name = "transportInformation", IsRequired = false)]
        public TransportInformation[]? TransportInformation { get; set; }

        [DataMember(Name = "customsInformation", IsRequired = false)]
        public CustomsInformation[]? CustomsInformation { get; set; }

        /// <summary>
        /// Not required, so an absent value reads as 0.
        /// </summary>
        [DataMember(Name = "destinationType", IsRequired = false)]
        public int DestinationType { get; set; }

        /// <summary>
        /// Required but without an initializer, so it is null until set.
        /// </summary>
        [DataMember(Name = "products", IsRequired = true)]
        public List<Product> Products { get; set; }

        [DataMember(Name = "relatedDocuments", IsRequired = false)]
        public List<string> RelatedDocuments { get; set; }

        [DataMember(Name = "stockOwner", IsRequired = true)]
        public FinancialBusinessEntity? StockOwner { get; set; }

        [DataMember(Name = "soldTo", IsRequired =true)]
        public FinancialBusinessEntity? SoldTo { get; set; }

        /// <summary>
        /// Typed as BusinessEntity, so through the known type it may also carry a
        /// FinancialBusinessEntity with a tax number.
        /// </summary>
        [DataMember(Name = "destination", IsRequired = true)]
        public BusinessEntity? Destination { get; set; }
    }
}
