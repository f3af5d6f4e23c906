/*
 * Carries a sales order on top of BaseMessage: order time, internal and original-document flags,
 * product lines, related document ids, stock owner, buyer and destination.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    /// <summary>
    /// The contract name salesOrder starts in lower case, unlike the class name.
    /// </summary>
    [DataContract(Name = "salesOrder")]
    public class SalesOrder : BaseMessage
    {
        [DataMember(Name = "salesOrderDateTime", IsRequired = true)]
        public DateTimeOffset SalesOrderDateTime { get; set; }

        [DataMember(Name = "isInternalTransaction", IsRequired = true)]
        public Boolean IsInternalTransaction { get; set; }

        [DataMember(Name = "isOriginalCustomerDocument", IsRequired = true)]
        public Boolean IsOriginalCustomerDocument { get; set; }

        /// <summary>
        /// Every member here is IsRequired, so DataContractSerializer rejects an order that lacks
        /// any of them.
        /// </summary>
        [DataMember(Name = "products", IsRequired = true)]
        public List<Product> Products { get; set; }

        [DataMember(Name = "relatedDocuments", IsRequired = true)]
        public List<string> RelatedDocuments { get; set; }

        [DataMember(Name = "stockOwner", IsRequired = true)]
        public FinancialBusinessEntity StockOwner { get; set; }

        [DataMember(Name = "soldTo", IsRequired = true)]
        public FinancialBusinessEntity SoldTo { get; set; }

        /// <summary>
        /// Interfaces.Objects resolves against the enclosing Transmission namespace. The property
        /// is typed as the full BusinessEntity rather than BusinessEntityBase, so the key-only and
        /// code-only forms cannot be assigned.
        /// </summary>
        [DataMember(Name = "destination", IsRequired = true)]
        public Interfaces.Objects.BusinessEntity Destination { get; set; }
    }
}
