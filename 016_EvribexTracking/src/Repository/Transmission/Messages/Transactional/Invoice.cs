/*
 * Extends the base message into an invoice with a type, a date, optional net and gross totals, a
 * currency, a first EU sale flag, product lines, related documents, a seller and a buyer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    [DataContract(Name = "invoice")]
    public class Invoice : BaseMessage
    {
        [DataMember(Name = "invoiceType", IsRequired = true)]
        public string? InvoiceType { get; set; }

        [DataMember(Name = "invoiceDateTime", IsRequired = true)]
        public DateTimeOffset InvoiceDateTime { get; set; }

        /// <summary>
        /// Both totals are nullable decimals, so a missing amount stays null instead of becoming
        /// zero.
        /// </summary>
        [DataMember(Name = "netAmount", IsRequired = false)]
        public decimal? NetAmount { get; set; }

        [DataMember(Name = "grossAmount", IsRequired = false)]
        public decimal? GrossAmount { get; set; }

        [DataMember(Name = "currency", IsRequired = true)]
        public string? Currency { get; set; }

        [DataMember(Name = "firstSaleInEu", IsRequired = true)]
        public bool FirstSaleInEu { get; set; }

        [DataMember(Name = "products", IsRequired = true)]
        public List<InvoiceProduct> Products { get; set; }

        /// <summary>
        /// Required here, while a delivery note's related documents are optional.
        /// </summary>
        [DataMember(Name = "relatedDocuments", IsRequired = true)]
        public List<string> RelatedDocuments { get; set; }

        /// <summary>
        /// Only the buyer is required; the seller may be absent from the message.
        /// </summary>
        [DataMember(Name = "seller", IsRequired = false)]
        public FinancialBusinessEntity Seller { get; set; }

        [DataMember(Name = "buyer", IsRequired = true)]
        public FinancialBusinessEntity? Buyer { get; set; }
    }
}
