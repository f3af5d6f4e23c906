/*
 * Wraps an RDocument for display. It copies the document's identifiers, formats its creation date
 * and year as strings, and uses TranslateDocumentType to turn the raw type into localized text.
 */
using Evribex.Tracking.Logistic.Mobile.Model;
using System;
using Evribex.Tracking.Logistic.Mobile.Properties;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class DocumentItem
    {
        public string Uid { get; }
        public string DocumentNumber { get; set; }
        public string DocumentTypeTranslated { get; }
        public string DocumentType { get; }
        public string Year { get; }
        public string DocumentDate { get; }
        public RTransmissionStatus TransmissionStatus { get; }

        /// <summary>
        /// A null document throws ArgumentNullException. Otherwise every value is copied once here,
        /// and TransmissionStatus is always left null.
        /// </summary>
        public DocumentItem(RDocument payloadDoc)
        {
            if (payloadDoc == null) throw new ArgumentNullException($"{nameof(RDocument)} passed as paramenter into {nameof(RDocument)} RItem cannot be null");

            Uid = payloadDoc.DocumentUid;
            // Uses the default DateTime.ToString format of the current culture.
            DocumentDate = payloadDoc.CreationDateTimeUtc.DateTime.ToString();
            DocumentNumber = payloadDoc.DocumentNumber;
            DocumentType = payloadDoc.DocumentType;
            DocumentTypeTranslated = TranslateDocumentType(payloadDoc);
            Year = payloadDoc.CreationDateTimeUtc.Year.ToString();
            TransmissionStatus = null;
        }

        /// <summary>
        /// Matching ignores case, so "Invoice" and "INVOICE" both give the invoice text. A null
        /// document, a null type or an unrecognized type all yield the unknown label.
        /// </summary>
        private static string TranslateDocumentType(RDocument document)
        {
            if (document != null)
            {
                switch (document.DocumentType?.ToLower())
                {
                    case "deliverynote":
                        return Resources.EventDetail_DocumentTypeDeliveryNote;
                    case "invoice":
                        return Resources.EventDetail_DocumentTypeInvoice;
                    case "paymentreceipt":
                        return Resources.EventDetail_DocumentTypePaymentReceipt;
                    default:
                        return Resources.FlaggedEventType_Unknown;
                }
            }
            else
            {
                return Resources.FlaggedEventType_Unknown;
            }
        }
    }
}
