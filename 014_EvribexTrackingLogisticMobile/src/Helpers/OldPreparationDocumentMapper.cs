/*
 * Converts a locally stored Document into one of three outgoing transmission messages: a delivery
 * note, an invoice or a payment receipt. Each public mapper returns null when the document or the
 * local storage is null. Otherwise it fills scalar fields from document properties and resolves
 * parties by business entity type through the shared finders. It stamps every message with the
 * tracking location read from local storage. It then copies any leftover, non-reserved document
 * properties into a generic Properties array. The delivery note path also rewrites the source
 * document's property list, so the order in which its fields are built matters.
 */
using Evribex.Tracking.Logistic;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage.Extensions;
using Evribex.Tracking.Repository.Transmission.Messages.Transactional;
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessEntity = Evribex.Tracking.Repository.Transmission.Messages.Transactional.BusinessEntity;
using Product = Evribex.Tracking.Repository.Transmission.Messages.Transactional.Product;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    using Properties = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Properties;
    /// <summary>
    /// Each mapper reads the same Document and turns selected business entities into parties:
    /// Consignor, Supplier and Recipient become roles such as StockOwner/Seller/Recipient,
    /// SoldTo/Buyer/Payer and Destination.
    /// </summary>
    [Obsolete]
    public static class OldPreparationDocumentMapper
    {
        public static DeliveryNote MapDocumentToDeliveryNoteDocument(Document sourceDocToSync, LocalStorage localStorage)
        {
            if (sourceDocToSync is null || localStorage is null)
            {
                return null;
            }

            // Products stay an empty list, not null, when the document has no quantities.
            var products = new List<Product>();
            if (sourceDocToSync.DocumentQuantities != null && sourceDocToSync.DocumentQuantities.Any())
            {
                // A missing product code becomes "Unknown", and the ordered quantity is cast to
                // decimal; other quantity fields are not carried over.
                products.AddRange(sourceDocToSync.DocumentQuantities
                    .Select(dq => new Product
                    {
                        ProductCode = dq.ProductCode ?? "Unknown",
                        Quantity = (decimal)dq.OrderedQuantity
                    })
                );
            }

            // Object initializer assignments run in written order. MapTransportInformation
            // replaces sourceDocToSync.DocumentProperties with a list that has the transport keys
            // removed, so the later CustomsInformation and Properties entries read that reduced
            // list. If the TransportInformation entry is moved below Properties, transport keys
            // would reappear as generic properties. ExpectedDeliveryDateTime reads before the
            // replacement and falls back to the creation time.
            var document = new DeliveryNote
            {
                Key = sourceDocToSync.DocumentNumber,
                OrderDateTime = sourceDocToSync.CreationDateTimeUtc,
                ExpectedDeliveryDateTime = sourceDocToSync.DocumentProperties.GetDateOffsetProperty("ExpectedDeliveryDate", sourceDocToSync.CreationDateTimeUtc),
                IsInternalTransaction = false,
                IsOriginalCustomerDocument = true,
                TransportInformation = MapTransportInformation(sourceDocToSync),
                CustomsInformation = MapCustomsInformationInformation(sourceDocToSync),
                DestinationType = 0,
                Products = products,

                StockOwner = FindAndMapFinancialBusinessEntity(sourceDocToSync.BusinessEntities, BusinessEntityTypes.Consignor),
                SoldTo = FindAndMapFinancialBusinessEntity(sourceDocToSync.BusinessEntities, BusinessEntityTypes.Supplier),
                Destination = FindAndMapBusinessEntity(sourceDocToSync.BusinessEntities, BusinessEntityTypes.Recipient),
                TrackingLocation = TrackingLocation(localStorage.FindTrackingLocation()),
                Properties = AddRemainingProperties(sourceDocToSync.DocumentProperties, Constants.DeliveryNoteReservedPropNames)
            };

            // The caller's Document keeps the filtered property list after this returns.
            return document;
        }

        public static Invoice MapDocumentToInvoiceDocument(Document sourceDocToSync, LocalStorage localStorage)
        {
            if (sourceDocToSync is null || localStorage is null)
            {
                return null;
            }

            // Unlike the delivery note, no transport mapping runs here, so the document properties
            // are not reduced. The Products list is always empty.
            var document = new Tracking.Repository.Transmission.Messages.Transactional.Invoice
            {
                Key = sourceDocToSync.DocumentNumber,
                InvoiceType = sourceDocToSync.DocumentProperties.GetPropertyValue("InvoiceType", "Original"),
                InvoiceDateTime = sourceDocToSync.CreationDateTimeUtc,
                Currency = sourceDocToSync.DocumentProperties.GetPropertyValue("Currency", ""),
                NetAmount = sourceDocToSync.DocumentProperties.GetDecimalProperty("NetAmount", 0),
                FirstSaleInEu = sourceDocToSync.DocumentProperties.GetPropertyValue(Constants.InvoiceFirstSaleInEuPropertyKeys, false),
                Products = new List<InvoiceProduct>(),

                Seller = FindAndMapFinancialBusinessEntity(sourceDocToSync.BusinessEntities, BusinessEntityTypes.Consignor),
                Buyer = FindAndMapFinancialBusinessEntity(sourceDocToSync.BusinessEntities, BusinessEntityTypes.Supplier),
                TrackingLocation = TrackingLocation(localStorage.FindTrackingLocation()),
                RelatedDocuments = MapsRelatedDocuments(sourceDocToSync),
                Properties = AddRemainingProperties(sourceDocToSync.DocumentProperties, Constants.InvoiceReservedPropNames)
            };

            return document;
        }

        /// <summary>
        /// Removes duplicate names first and then reserved ones. Grouping uses the default
        /// case-sensitive string comparer, while the reserved check ignores case under the current
        /// culture. Example: "Foo"=1, "Foo"=2 and "foo"=3 with no reserved names yield Foo=1 and
        /// foo=3. If "FOO" is reserved, all three are dropped.
        /// </summary>
        private static Repository.Transmission.Interfaces.Objects.Properties[] AddRemainingProperties(List<DocumentProperty> documentProperties, string[] reservedPropNames)
        {
            return documentProperties
                .GroupBy(p => p.Name)
                .Select(grp => grp.First())
                .Where(dp => !reservedPropNames.Contains(dp.Name, StringComparer.CurrentCultureIgnoreCase)) //Ha nem foglalt nevu.
                .Select(dp => new Properties { Key = dp.Name, Value = dp.Value })
                .ToArray();
        }

        public static PaymentReceipt MapDocumentToPaymentReceiptContainerDocument(Document sourceDocToSync, LocalStorage localStorage)
        {
            if (sourceDocToSync is null || localStorage is null)
            {
                return null;
            }

            // PaymentType defaults to "4" when the property lookup yields null. GrossAmount is
            // always zero, and only NetAmount comes from the document.
            var document = new PaymentReceipt
            {
                Key = sourceDocToSync.DocumentNumber,
                PaymentDateTime = sourceDocToSync.CreationDateTimeUtc,
                PaymentType = sourceDocToSync.DocumentProperties.GetPropertyValue("PaymentType") ?? "4",
                Currency = sourceDocToSync.DocumentProperties.GetPropertyValue("Currency"),
                Recipient = FindAndMapFinancialBusinessEntity(sourceDocToSync.BusinessEntities, BusinessEntityTypes.Consignor),
                Payer = FindAndMapFinancialBusinessEntity(sourceDocToSync.BusinessEntities, BusinessEntityTypes.Supplier),
                GrossAmount = decimal.Zero,
                NetAmount = sourceDocToSync.DocumentProperties.GetDecimalProperty("NetAmount", 0),
                TrackingLocation = TrackingLocation(localStorage.FindTrackingLocation()),
                RelatedDocuments = MapsRelatedDocuments(sourceDocToSync),
                Comment = sourceDocToSync.DocumentProperties.GetPropertyValue("Comments"),
                Properties = AddRemainingProperties(sourceDocToSync.DocumentProperties, Constants.PaymentReceiptReservedPropNames)
            };

            return document;
        }

        /// <summary>
        /// Related document numbers come first, in their stored order, and the document's own
        /// Reference is appended last. Example: related A and B with reference R give [A, B, R].
        /// With neither present, the result is an empty list rather than null.
        /// </summary>
        private static List<string> MapsRelatedDocuments(Document sourceDocToSync)
        {
            var relatedDocuments = new List<string>() { };

            if (!sourceDocToSync.RelatedDocuments.IsNullOrEmpty())
            {
                foreach (var item in sourceDocToSync.RelatedDocuments)
                {
                    relatedDocuments.Add(item.DocumentNumber);
                }
            }

            if (!sourceDocToSync.Reference.IsNullOrEmpty())
            {
                relatedDocuments.Add(sourceDocToSync.Reference);
            }

            return relatedDocuments;
        }

        /// <summary>
        /// The first key combines SystemCode and Code through GenerateBusinessEntityKey, whereas
        /// the party finders use the bare Code. An SGLN key is added only when a GLN is present.
        /// </summary>
        private static BusinessEntity TrackingLocation(Model.BusinessEntity trackingLocation)
        {
            var keys = new List<string>() { InterfaceHelpers.GenerateBusinessEntityKey(trackingLocation.SystemCode, trackingLocation.Code) };
            
            if (!string.IsNullOrEmpty(trackingLocation.Gln))
            {
                keys.Add(InterfaceHelpers.GenerateBusinessEntitySglnKey(trackingLocation.Gln));
            }

            return new BusinessEntity
            {
                Keys = keys,
                Name = trackingLocation.Name,
                Address1 = trackingLocation.Address1,
                Address2 = trackingLocation.Address2,
                Zip = trackingLocation.Zip,
                City = trackingLocation.City,
                Country = trackingLocation.IsoCountryCode,
                Coordinates = null
            };
        }

        /// <summary>
        /// Uses the first CarrierTransporter entity, decrypted, when one exists. All four fields
        /// then come from that entity's properties, with empty strings for missing ones. Without a
        /// carrier, mode and vehicle come from the document properties, and the unit code and
        /// tracking number are always empty. The result is always a single-element array.
        /// </summary>
        private static TransportInformation[] MapTransportInformation(Document sourceDocToSync)
        {
            var transportCompanyBusinessEntity = sourceDocToSync.BusinessEntities?.FirstOrDefault(b => b.BusinessEntityTypeId == (int)BusinessEntityTypes.CarrierTransporter)?.AsDecrypted();

            var trInfo = transportCompanyBusinessEntity != null
                ? new TransportInformation
                {
                    TransportMode = transportCompanyBusinessEntity.BusinessEntityProperties.GetPropertyValue(Constants.TransportModeKeys, string.Empty),
                    TransportIdentifier = transportCompanyBusinessEntity.BusinessEntityProperties.GetPropertyValue(Constants.TransportVehicleKeys, string.Empty),
                    IndividualTransportUnitCode = transportCompanyBusinessEntity.BusinessEntityProperties.GetPropertyValue("IndividualTransportUnitCode", string.Empty),
                    LogisticOperatorTrackingNumber = transportCompanyBusinessEntity.BusinessEntityProperties.GetPropertyValue(Constants.DeliveryNoteLogisticOperatorTrackingNumberPropertyKeys, string.Empty),
                }
                : new TransportInformation
                {
                    TransportMode = sourceDocToSync.DocumentProperties.GetPropertyValue(Constants.TransportModeKeys, string.Empty),
                    TransportIdentifier = sourceDocToSync.DocumentProperties.GetPropertyValue(Constants.TransportVehicleKeys, string.Empty),
                    IndividualTransportUnitCode = string.Empty,
                    LogisticOperatorTrackingNumber = string.Empty
                };

            // Builds the full set of transport property names, from both sources, that must not
            // appear again among the generic properties.
            var transportVariableNamesTemp = Constants.TransportModeKeys.ToList();
            transportVariableNamesTemp.AddRange(Constants.TransportVehicleKeys);
            transportVariableNamesTemp.Add("IndividualTransportUnitCode");
            transportVariableNamesTemp.AddRange(Constants.DeliveryNoteLogisticOperatorTrackingNumberPropertyKeys);

            // Assigning back to the document is the side effect that makes the delivery note
            // mapper's Properties exclude these names. It also changes the list seen by any later
            // reader of the same Document.
            sourceDocToSync.DocumentProperties = RemoveReduntantPropertie(sourceDocToSync.DocumentProperties, transportVariableNamesTemp);

            return new TransportInformation[] { trInfo };
        }

        /// <summary>
        /// Produces a new list rather than editing the given one. Names are matched ignoring case
        /// under the invariant culture, so "transportmode" matches a key spelled "TransportMode".
        /// </summary>
        private static List<DocumentProperty> RemoveReduntantPropertie(List<DocumentProperty> documentProperties, List<string> propNamesToRemove)
            => documentProperties.Where(d => !propNamesToRemove.Contains(d.Name, StringComparer.InvariantCultureIgnoreCase)).ToList();

        /// <summary>
        /// Looks up EMCS, SAAD and MRN in that fixed order and adds an entry only for a non-empty
        /// value. The array can therefore hold zero to three items. Example: only MRN set gives one
        /// entry keyed "MRN".
        /// </summary>
        private static CustomsInformation[] MapCustomsInformationInformation(Document sourceDocToSync)
        {
            var customsInformationList = new List<CustomsInformation>();

            var emcs = sourceDocToSync.DocumentProperties.GetPropertyValue("EMCS", string.Empty);

            // The check compares with string.Empty, so a whitespace-only value still produces an
            // entry.
            if(emcs != string.Empty)
            {
                customsInformationList.Add(new CustomsInformation { Key = "EMCS", Value = emcs });
            }

            var saad = sourceDocToSync.DocumentProperties.GetPropertyValue("SAAD", string.Empty);

            if(saad != string.Empty)
            {
                customsInformationList.Add(new CustomsInformation { Key = "SAAD", Value = saad });
            }

            var mrn = sourceDocToSync.DocumentProperties.GetPropertyValue("MRN", string.Empty);

            if(mrn != string.Empty)
            {
                customsInformationList.Add(new CustomsInformation { Key = "MRN", Value = mrn });
            }

            return customsInformationList.ToArray();
        }

        /// <summary>
        /// Returns null when the list is null or has no entity of the requested type. When several
        /// entities share the type, only the first is mapped.
        /// </summary>
        private static BusinessEntity FindAndMapBusinessEntity(List<Model.BusinessEntity> businessEntities, BusinessEntityTypes businessEntityType)
        {
            // AsDecrypted is applied before any field is read, so the names and addresses copied
            // below are the decrypted values.
            var businessEntity = businessEntities?.FirstOrDefault(b => b.BusinessEntityTypeId == (int)businessEntityType)?.AsDecrypted();

            if (businessEntity == null)
            {
                return null;
            }

            // The raw Code is the primary key. The SGLN form of the GLN follows only when a GLN
            // exists, so Keys holds one or two entries.
            var keys = new List<string>() { businessEntity.Code };

            if (!string.IsNullOrEmpty(businessEntity.Gln))
            {
                keys.Add(InterfaceHelpers.GenerateBusinessEntitySglnKey(businessEntity.Gln));
            }

            // Coordinates are always left null; no location data is carried.
            return new BusinessEntity
            {
                Keys = keys,
                Name = businessEntity.Name,
                Address1 = businessEntity.Address1,
                Address2 = businessEntity.Address2,
                Zip = businessEntity.Zip,
                City = businessEntity.City,
                Country = businessEntity.IsoCountryCode,
                Coordinates = null
            };
        }

        /// <summary>
        /// Same lookup and key rules as FindAndMapBusinessEntity, with TaxNumber added from the
        /// entity's own properties and an empty string when it is absent.
        /// </summary>
        private static FinancialBusinessEntity FindAndMapFinancialBusinessEntity(List<Model.BusinessEntity> businessEntities, BusinessEntityTypes businessEntityType)
        {
            // A missing list and a missing entity type both end in null, so Seller, Buyer,
            // StockOwner, SoldTo, Recipient and Payer can each be null in the output messages.
            var businessEntity = businessEntities?.FirstOrDefault(b => b.BusinessEntityTypeId == (int)businessEntityType)?.AsDecrypted();

            if (businessEntity == null)
            {
                return null;
            }

            var keys = new List<string>() { businessEntity.Code };

            if (!string.IsNullOrEmpty(businessEntity.Gln))
            {
                keys.Add(InterfaceHelpers.GenerateBusinessEntitySglnKey(businessEntity.Gln));
            }

            return new FinancialBusinessEntity
            {
                Keys = keys,
                Name = businessEntity.Name,
                TaxNumber = businessEntity.BusinessEntityProperties.GetPropertyValue("TaxNumber", string.Empty),
                Address1 = businessEntity.Address1,
                Address2 = businessEntity.Address2,
                Zip = businessEntity.Zip,
                City = businessEntity.City,
                Country = businessEntity.IsoCountryCode,
                Coordinates = null
            };
        }
    }
}
