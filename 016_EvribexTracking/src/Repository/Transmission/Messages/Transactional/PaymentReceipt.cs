/*
 * Extends the base message into a payment receipt with a payment type, a date, optional net and
 * gross amounts, a currency, related documents, a recipient and a payer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    [DataContract(Name = "paymentReceipt")]
    public class PaymentReceipt : BaseMessage
    {
        [DataMember(Name = "paymentType", IsRequired = true)]
        public string PaymentType { get; set; }

        [DataMember(Name = "paymentDateTime", IsRequired = true)]
        public DateTimeOffset PaymentDateTime { get; set; }

        [DataMember(Name = "netAmount", IsRequired = false)]
        public decimal? NetAmount { get; set; }

        [DataMember(Name = "grossAmount", IsRequired = false)]
        public decimal? GrossAmount { get; set; }

        [DataMember(Name = "currency", IsRequired = true)]
        public string Currency { get; set; }

        /// <summary>
        /// Required, and with no initializer it is null until set.
        /// </summary>
        [DataMember(Name = "relatedDocuments", IsRequired = true)]
        public List<string> RelatedDocuments { get; set; }

        /// <summary>
        /// Both parties are required and typed as financial entities, so each can carry a tax
        /// number.
        /// </summary>
        [DataMember(Name = "recipient", IsRequired = true)]
        public FinancialBusinessEntity Recipient { get; set; }

        [DataMember(Name = "payer", IsRequired = true)]
        public FinancialBusinessEntity Payer { get; set; }
    }
}
