/*
 * Converts documents read from Realm (RDocument, with its properties, quantities, business
 * entities and related documents) into delivery note, invoice and payment receipt messages. It
 * also maps scan modes to template paths and to document type names. Each public document mapper
 * returns null unless both the document and the tracking location are given. It then fills header
 * fields from the document and its named properties, and hands parties, transport, customs,
 * related documents and leftover properties to the private helpers. Parties come from the
 * document's matching business entity, decrypted, or else are rebuilt from prefixed document
 * properties such as "SellerCode".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage.Extensions;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using Evribex.Tracking.Repository.Transmission.Messages.Transactional;
using Realms;
using BusinessEntity = Evribex.Tracking.Repository.Transmission.Messages.Transactional.BusinessEntity;
using Product = Evribex.Tracking.Repository.Transmission.Messages.Transactional.Product;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    using Properties = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Properties;
    public static class PreparationDocumentMapper
    {
        /// <summary>
        /// Builds a delivery note from the document. The realm is used only to look up alternate
        /// product codes. The seller becomes the stock owner and the buyer becomes the sold-to
        /// party. The expected delivery date comes from the "ExpectedDeliveryDate" property and
        /// falls back to the creation time when that property is absent.
        /// </summary>
        public static DeliveryNote? MapDocumentToDeliveryNoteDocument(RDocument? sourceDocToSync, RBusinessEntity? trackingLocation, Realm realm)
        {
            if (sourceDocToSync == null || trackingLocation == null)
            {
                return null;
            }

            // Stays an empty list when the document has no quantities, so the note still carries a
            // non-null product list.
            var destinationProducts = new List<Product>();
            if (sourceDocToSync.Quantities != null && sourceDocToSync.Quantities.Any())
            {
                // Each quantity line becomes one product with its ordered quantity. A missing
                // product code is sent as "Unknown", but the mapping lookup still filters on the
                // original null code. ToList ends the Realm query, so projecting to alternate
                // codes runs in memory. One Realm query runs per quantity line.
                destinationProducts.AddRange(
                    sourceDocToSync.Quantities.Select(
                        dq => new Product
                            {
                                ProductCode = dq.ProductCode ?? "Unknown", Quantity = dq.OrderedQuantity,
                                AlternateProductCodes = realm.All<RProductMapping>()
                                                             .Where(pm => pm.MasterProductCode == dq.ProductCode)
                                                             .ToList()
                                                             .Select(pm => pm.AlternateProductCode)
                                                             .ToArray()
                            }));
            }

            // IsInternalTransaction, IsOriginalCustomerDocument and DestinationType are fixed
            // values here and are not read from the document. Destination uses the plain entity
            // mapper, while the seller and buyer use the financial one, which can also carry a tax
            // number.
            return new DeliveryNote
            {
                Key = sourceDocToSync.DocumentNumber,
                OrderDateTime = sourceDocToSync.CreationDateTimeUtc,
                ExpectedDeliveryDateTime = sourceDocToSync.Properties.GetDateOffsetProperty(
                    "ExpectedDeliveryDate",
                    sourceDocToSync.CreationDateTimeUtc),
                IsInternalTransaction = false,
                IsOriginalCustomerDocument = true,
                TransportInformation = MapTransportInformation(sourceDocToSync),
                CustomsInformation = MapCustomsInformationInformation(sourceDocToSync),
                DestinationType = 0,
                Products = destinationProducts,
                StockOwner = FindAndMapFinancialBusinessEntity(sourceDocToSync, BusinessEntityTypes.Seller),
                SoldTo = FindAndMapFinancialBusinessEntity(sourceDocToSync, BusinessEntityTypes.Buyer),
                Destination = FindAndMapBusinessEntity(sourceDocToSync, BusinessEntityTypes.Destination),
                TrackingLocation = TrackingLocation(trackingLocation),
                Properties = AddRemainingProperties(sourceDocToSync, Constants.DeliveryNoteReservedPropNames)
            };
        }

        /// <summary>
        /// Builds an invoice with the seller and buyer as financial parties. Unlike the delivery
        /// note, it carries related document numbers and no products.
        /// </summary>
        public static Invoice? MapDocumentToInvoiceDocument(RDocument? sourceDocToSync, RBusinessEntity? trackingLocation)
        {
            if (sourceDocToSync == null || trackingLocation == null)
            {
                return null;
            }

            // Every fallback here is a literal. InvoiceType defaults to "Original", Currency to an
            // empty string, NetAmount to zero and FirstSaleInEu to false. FirstSaleInEu is read
            // through a set of possible property keys from Constants. Products is always an empty
            // list.
            return new Invoice
            {
                    Key = sourceDocToSync.DocumentNumber,
                    InvoiceType = sourceDocToSync.Properties.GetPropertyValue("InvoiceType", "Original"),
                    InvoiceDateTime = sourceDocToSync.CreationDateTimeUtc,
                    Currency = sourceDocToSync.Properties.GetPropertyValue("Currency", ""),
                    NetAmount = sourceDocToSync.Properties.GetDecimalProperty("NetAmount", decimal.Zero),
                    FirstSaleInEu = sourceDocToSync.Properties.GetPropertyValue(Constants.InvoiceFirstSaleInEuPropertyKeys, false),
                    Products = new List<InvoiceProduct>(),
                    Seller = FindAndMapFinancialBusinessEntity(sourceDocToSync, BusinessEntityTypes.Seller),
                    Buyer = FindAndMapFinancialBusinessEntity(sourceDocToSync, BusinessEntityTypes.Buyer),
                    TrackingLocation = TrackingLocation(trackingLocation),
                    RelatedDocuments = MapsRelatedDocuments(sourceDocToSync),
                    Properties = AddRemainingProperties(sourceDocToSync, Constants.InvoiceReservedPropNames)
            };
        }

        /// <summary>
        /// Returns the document properties that are not reserved names, as key/value pairs, plus a
        /// "DocumentUid" entry when the document has a non-empty UID. Properties already mapped to
        /// dedicated message fields are passed in as the reserved list, so they are not sent twice.
        /// </summary>
        private static Repository.Transmission.Interfaces.Objects.Properties[] AddRemainingProperties(RDocument document, string[] reservedPropNames)
        {
            // Duplicates are removed by exact, case-sensitive name, and the first occurrence wins.
            // The reserved check ignores case. For example, with "Currency"=EUR, "Currency"=USD,
            // "currency"=GBP and "Note"=x, grouping keeps "Currency"=EUR, "currency"=GBP and
            // "Note"=x. If "Currency" is reserved, both Currency entries are then dropped and only
            // "Note"=x remains.
            var propList = document.Properties.GroupBy(p => p.Name).Select(grp => grp.First())
                                   .Where(dp => !reservedPropNames.Contains(dp.Name, StringComparer.CurrentCultureIgnoreCase))
                                   .Select(dp => new Properties { Key = dp.Name, Value = dp.Value }).ToList();
            // This entry is appended after filtering, so it is added even when "DocumentUid" is in
            // the reserved list. If the document also has a property of that name, the result
            // carries the key twice.
            if (document.DocumentUid != null && document.DocumentUid != string.Empty)
            {
                propList.Add(new Properties() { Key = "DocumentUid", Value = document.DocumentUid });
            }

            return propList.ToArray();
        }

        /// <summary>
        /// Builds a payment receipt in which the seller is the recipient and the buyer is the
        /// payer.
        /// </summary>
        public static PaymentReceipt? MapDocumentToPaymentReceiptContainerDocument(RDocument? sourceDocToSync, RBusinessEntity? trackingLocation)
        {
            if (sourceDocToSync == null || trackingLocation == null)
            {
                return null;
            }

            // PaymentType falls back to "4" when the property is missing. Currency and Comment
            // have no fallback. The comment text is read from the "Comments" property. GrossAmount
            // is always zero, and only NetAmount is taken from the document (zero when absent).
            return new PaymentReceipt
            {
                Key = sourceDocToSync.DocumentNumber,
                PaymentDateTime = sourceDocToSync.CreationDateTimeUtc,
                PaymentType = sourceDocToSync.Properties.GetPropertyValue("PaymentType") ?? "4",
                Currency = sourceDocToSync.Properties.GetPropertyValue("Currency"),
                Recipient =  FindAndMapFinancialBusinessEntity(sourceDocToSync, BusinessEntityTypes.Seller),
                Payer =  FindAndMapFinancialBusinessEntity(sourceDocToSync, BusinessEntityTypes.Buyer),
                GrossAmount = 0.0M,
                NetAmount = sourceDocToSync.Properties.GetDecimalProperty("NetAmount", decimal.Zero),
                TrackingLocation = TrackingLocation(trackingLocation),
                RelatedDocuments = MapsRelatedDocuments(sourceDocToSync),
                Comment = sourceDocToSync.Properties.GetPropertyValue("Comments"),
                Properties = AddRemainingProperties(sourceDocToSync, Constants.PaymentReceiptReservedPropNames)
            };
        }

        /// <summary>
        /// Returns the template path for the modes that print or edit labels. Any other mode,
        /// including the document creation modes, yields an empty string, which callers have to
        /// treat as "no template".
        /// </summary>
        public static string MapModeToTemplate(ScanModes mode)
        {
            var templatePathWithoutBortId = string.Empty;
            switch (mode)
            {
                case ScanModes.CreateMasterCase:
                    templatePathWithoutBortId = "Evribex.Tracking.Logistic.Mobile.Data.Templates.MasterCase.template.json";
                    break;
                case ScanModes.CloneMasterCase:
                    templatePathWithoutBortId = "Evribex.Tracking.Logistic.Mobile.Data.Templates.MasterCase.Reprint.template.json";
                    break;
                case ScanModes.CreateCarton:
                    templatePathWithoutBortId = "Evribex.Tracking.Logistic.Mobile.Data.Templates.Carton.template.json";
                    break;
                case ScanModes.CreateAggregationContainer:
                    templatePathWithoutBortId = "Evribex.Tracking.Logistic.Mobile.Data.Templates.Pallet.template.json";
                    break;
                case ScanModes.EditDispatch:
                    templatePathWithoutBortId = "Evribex.Tracking.Logistic.Mobile.Data.Templates.ReturnEditDispatch.template.json";
                    break;
                case ScanModes.ProductSelection:
                    templatePathWithoutBortId = "Evribex.Tracking.Logistic.Mobile.Data.Templates.ProductSelection.template.json";
                    break;
                case ScanModes.ProductSelectionOptional:
                    templatePathWithoutBortId = "Evribex.Tracking.Logistic.Mobile.Data.Templates.ProductSelectionOptional.template.json";
                    break;
            }

            return templatePathWithoutBortId;
        }

        /// <summary>
        /// Gives the message type name for the three document creation modes and an empty string
        /// for every other mode. This is the counterpart of MapModeToTemplate, which covers the
        /// remaining modes.
        /// </summary>
        public static string MapModeToDocumentType(ScanModes mode)
        {
            switch (mode)
                {
                    case ScanModes.CreateInvoice:
                        return "Invoice";
                    case ScanModes.CreatePaymentReceipt:
                        return "PaymentReceipt";
                    case ScanModes.CreateDeliveryNote:
                        return "DeliveryNote";
                    default:
                        return string.Empty;
                }
        }

        /// <summary>
        /// Collects document numbers for the message's RelatedDocuments list. Related documents
        /// come first, in stored order, and are skipped when their number is null. The document's
        /// own Reference is appended last when it is non-empty. Duplicates are not removed, so a
        /// reference equal to a related document number appears twice.
        /// </summary>
        private static List<string> MapsRelatedDocuments(RDocument sourceDocToSync)
        {
            var relatedDocuments = new List<string>();
            if (!CollectionExtensions.IsNullOrEmpty(sourceDocToSync.RelatedDocuments))
            {
                foreach (var sourceDocToSyncRelatedDocument in sourceDocToSync.RelatedDocuments)
                    if (sourceDocToSyncRelatedDocument.DocumentNumber != null)
                        relatedDocuments.Add(sourceDocToSyncRelatedDocument.DocumentNumber);
            }

            if (!CollectionExtensions.IsNullOrEmpty(sourceDocToSync.Reference))
            {
                relatedDocuments.Add(sourceDocToSync.Reference);
            }

            return relatedDocuments;
        }
        
        /// <summary>
        /// Always returns a keys-only entity whose first key is built from the system and location
        /// codes. An SGLN key is added second when the location has a GLN and the generator returns
        /// a value for it.
        /// </summary>
        private static BusinessEntity TrackingLocation(RBusinessEntity trackingLocation)
        {
            // The key is built from the system code, or "BRIVERIA" when the location has none,
            // plus the location code.
            var keys = new List<string> { InterfaceHelpers.GenerateBusinessEntityKey(trackingLocation.SystemCode ?? "BRIVERIA", trackingLocation.Code) };
            if (!string.IsNullOrEmpty(trackingLocation.Gln))
            {
                var sglnKey = InterfaceHelpers.GenerateBusinessEntitySglnKey(trackingLocation.Gln);
                if (sglnKey != null)
                    keys.Add(sglnKey);
            }

            return new BusinessEntity {Keys = keys};
        }
        
        /// <summary>
        /// Always returns a one-element array. If the document has a DispatchPoint business entity,
        /// the first one is decrypted and its properties supply all four transport fields.
        /// Transport mode, vehicle and tracking number are looked up through key sets from
        /// Constants.
        /// </summary>
        private static TransportInformation[] MapTransportInformation(RDocument sourceDocToSync)
        {
            var entity = sourceDocToSync.BusinessEntities?
                                  .FirstOrDefault(b => b.BusinessEntityTypeId == (int) BusinessEntityTypes.DispatchPoint)?
                                 .AsDecrypted();

            TransportInformation? informationResult;
            // If the dispatch point has no property collection, the null-conditional calls leave
            // all four fields null rather than empty.
            if (entity != null)
            {
                informationResult = new TransportInformation()
                {
                    TransportMode = entity.Properties?
                                         .GetPropertyValue(Constants.TransportModeKeys, string.Empty),
                    TransportIdentifier = entity.Properties?
                                         .GetPropertyValue(Constants.TransportVehicleKeys, string.Empty),
                    IndividualTransportUnitCode = entity.Properties?
                                         .GetPropertyValue("IndividualTransportUnitCode", string.Empty),
                    LogisticOperatorTrackingNumber = entity.Properties?
                                         .GetPropertyValue(Constants.DeliveryNoteLogisticOperatorTrackingNumberPropertyKeys, string.Empty),
                };
            }
            else
            {
                // With no dispatch point, only mode and vehicle come from document properties. The
                // unit code and tracking number are set to empty strings.
                informationResult = new TransportInformation()
                {
                    TransportMode = sourceDocToSync.Properties.GetPropertyValue(Constants.TransportModeKeys, string.Empty),
                    TransportIdentifier = sourceDocToSync.Properties.GetPropertyValue(Constants.TransportVehicleKeys, string.Empty),
                    IndividualTransportUnitCode = string.Empty,
                    LogisticOperatorTrackingNumber = string.Empty
                };
            }

            return new[]
            {
                informationResult
            };
        }
        
        /// <summary>
        /// Adds up to three customs entries, in the fixed order EMCS, SAAD, MRN, one for each
        /// document property that has a non-empty value. The result is an empty array when none is
        /// present.
        /// </summary>
        private static CustomsInformation[] MapCustomsInformationInformation(RDocument sourceDocToSync)
        {
            var customsInformation = new List<CustomsInformation>();
            var emcs = sourceDocToSync.Properties.GetPropertyValue("EMCS", string.Empty);
            if (emcs != string.Empty)
            {
                customsInformation.Add(new CustomsInformation()
                {
                    Key = "EMCS",
                    Value = emcs
                });
            }
            
            var saad = sourceDocToSync.Properties.GetPropertyValue("SAAD", string.Empty);
            if (saad != string.Empty)
            {
                customsInformation.Add(new CustomsInformation()
                {
                    Key = "SAAD",
                    Value = saad
                });
            }
            
            var mrn = sourceDocToSync.Properties.GetPropertyValue("MRN", string.Empty);
            if (mrn != string.Empty)
            {
                customsInformation.Add(new CustomsInformation()
                {
                    Key = "MRN",
                    Value = mrn
                });
            }

            return customsInformation.ToArray();
        }
        
        /// <summary>
        /// Returns a party with its keys, and with name and address only when built from
        /// properties. The first business entity of the requested type is preferred and decrypted.
        /// Without one, the party is rebuilt from properties named after the type, for example
        /// "DestinationCode" and "DestinationCity". The result is null only when neither source
        /// gives a code.
        /// </summary>
        private static BusinessEntity? FindAndMapBusinessEntity(RDocument document, BusinessEntityTypes businessEntityType)
        {
            var businessEntity = document.BusinessEntities?
                                  .FirstOrDefault(b => b.BusinessEntityTypeId == (int) businessEntityType)?
                                 .AsDecrypted();

            var keys = new List<string>();

            // Property names are matched exactly and case-sensitively here, unlike the
            // case-insensitive reserved check in AddRemainingProperties. If several properties
            // share a name, the first one is used.
            if (businessEntity == null)
            {
                var entityCodeProperty = businessEntityType.ToString() + "Code";
                var entityCodeValue = document.Properties.FirstOrDefault(dp => dp.Name == entityCodeProperty)?.Value;
                // A missing or empty code property means the party is absent, so the message field
                // stays null.
                if (string.IsNullOrEmpty(entityCodeValue))
                    return null;

                keys.Add(entityCodeValue);

                var entityNameProperty = businessEntityType.ToString() + "Name";
                var entityNameValue = document.Properties.FirstOrDefault(dp => dp.Name == entityNameProperty)?.Value;

                var entityAddress1Property = businessEntityType.ToString() + "Address1";
                var entityAddress1Value = document.Properties.FirstOrDefault(dp => dp.Name == entityAddress1Property)?.Value;

                var entityZipProperty = businessEntityType.ToString() + "Zip";
                var entityZipValue = document.Properties.FirstOrDefault(dp => dp.Name == entityZipProperty)?.Value;

                var entityCityProperty = businessEntityType.ToString() + "City";
                var entityCityValue = document.Properties.FirstOrDefault(dp => dp.Name == entityCityProperty)?.Value;

                var entityCountryProperty = businessEntityType.ToString() + "Country";
                var entityCountryValue = document.Properties.FirstOrDefault(dp => dp.Name == entityCountryProperty)?.Value;

                var entityGlnProperty = businessEntityType.ToString() + "Gln";
                var entityGlnValue = document.Properties.FirstOrDefault(dp => dp.Name == entityGlnProperty)?.Value;

                var properties = new List<Properties>();
                var entityFidProperty = businessEntityType + "FID";
                var entityFidValue = document.Properties.FirstOrDefault(dp => dp.Name == entityFidProperty)?.Value;
                var entityEoidProperty = businessEntityType + "EOID";
                var entityEoidValue = document.Properties.FirstOrDefault(dp => dp.Name == entityEoidProperty)?.Value;
                // FID and EOID are kept whenever the property exists, even with an empty value,
                // because the check is only for null.
                if (entityFidValue != null)
                {
                    properties.Add(new Properties { Key = "FID.leg.eutpd", Value = entityFidValue });
                }
                if (entityEoidValue != null)
                {
                    properties.Add(new Properties { Key = "EOID.leg.eutpd", Value = entityEoidValue });
                }
                
                if (!string.IsNullOrEmpty(entityGlnValue))
                {

                    var sglnKey = InterfaceHelpers.GenerateBusinessEntitySglnKey(entityGlnValue);
                    if (sglnKey != null)
                        keys.Add(sglnKey);
                }
                
                // Zip is optional, but name, address line, city and country must all be non-empty.
                // For example, with DestinationCode "D1" and DestinationName "X" but no
                // DestinationCity, this is skipped. The method then returns an entity with keys
                // ["D1"] only, and the address, FID and EOID values read above are dropped.
                if ( !string.IsNullOrEmpty(entityNameValue) && !string.IsNullOrEmpty(entityAddress1Value) && !string.IsNullOrEmpty(entityCityValue) && !string.IsNullOrEmpty(entityCountryValue))
                {
                    return new BusinessEntity
                    {
                        Keys = keys,
                        Name = entityNameValue,
                        Address1 = entityAddress1Value,
                        Zip = entityZipValue,
                        City = entityCityValue,
                        Country = entityCountryValue,
                        Properties = properties.Any() ? properties.ToArray() : null
                    };
                }
            }
            else
            {
                // A stored entity contributes only its code and optional SGLN key. Its name and
                // address are not copied into the message.
                keys.Add(businessEntity.Code);

                if (!string.IsNullOrEmpty(businessEntity.Gln))
                {

                    var sglnKey = InterfaceHelpers.GenerateBusinessEntitySglnKey(businessEntity.Gln);
                    if (sglnKey != null)
                        keys.Add(sglnKey);
                }
            }

            return new BusinessEntity {Keys = keys};
        }

        /// <summary>
        /// Does the same as FindAndMapBusinessEntity for seller and buyer parties, and also reads
        /// the "&lt;type&gt;TaxNumber" property. The tax number is optional and does not count
        /// toward the completeness check. It is only sent when the full address branch is taken.
        /// </summary>
        private static FinancialBusinessEntity? FindAndMapFinancialBusinessEntity(RDocument document, BusinessEntityTypes businessEntityType)
        {
            var businessEntity = document.BusinessEntities?
                                  .FirstOrDefault(b => b.BusinessEntityTypeId == (int) businessEntityType)?
                                 .AsDecrypted();

            var keys = new List<string>();

            if (businessEntity == null)
            {
                var entityCodeProperty = businessEntityType.ToString() + "Code";
                var entityCodeValue = document.Properties.FirstOrDefault(dp => dp.Name == entityCodeProperty)?.Value;
                if (string.IsNullOrEmpty(entityCodeValue))
                    return null;

                keys.Add(entityCodeValue);

                var entityNameProperty = businessEntityType.ToString() + "Name";
                var entityNameValue = document.Properties.FirstOrDefault(dp => dp.Name == entityNameProperty)?.Value;

                var entityAddress1Property = businessEntityType.ToString() + "Address1";
                var entityAddress1Value = document.Properties.FirstOrDefault(dp => dp.Name == entityAddress1Property)?.Value;

                var entityZipProperty = businessEntityType.ToString() + "Zip";
                var entityZipValue = document.Properties.FirstOrDefault(dp => dp.Name == entityZipProperty)?.Value;

                var entityCityProperty = businessEntityType.ToString() + "City";
                var entityCityValue = document.Properties.FirstOrDefault(dp => dp.Name == entityCityProperty)?.Value;

                var entityCountryProperty = businessEntityType.ToString() + "Country";
                var entityCountryValue = document.Properties.FirstOrDefault(dp => dp.Name == entityCountryProperty)?.Value;

                var entityGlnProperty = businessEntityType.ToString() + "Gln";
                var entityGlnValue = document.Properties.FirstOrDefault(dp => dp.Name == entityGlnProperty)?.Value;
                
                var entityTaxProperty = businessEntityType.ToString() + "TaxNumber";
                var entityTaxValue = document.Properties.FirstOrDefault(dp => dp.Name == entityTaxProperty)?.Value;

                var properties = new List<Properties>();
                var entityFidProperty = businessEntityType + "FID";
                var entityFidValue = document.Properties.FirstOrDefault(dp => dp.Name == entityFidProperty)?.Value;
                var entityEoidProperty = businessEntityType + "EOID";
                var entityEoidValue = document.Properties.FirstOrDefault(dp => dp.Name == entityEoidProperty)?.Value;
                if (entityFidValue != null)
                {
                    properties.Add(new Properties { Key = "FID.leg.eutpd", Value = entityFidValue });
                }
                if (entityEoidValue != null)
                {
                    properties.Add(new Properties { Key = "EOID.leg.eutpd", Value = entityEoidValue });
                }

                if (!string.IsNullOrEmpty(entityGlnValue))
                {
                    var sglnKey = InterfaceHelpers.GenerateBusinessEntitySglnKey(entityGlnValue);
                    if (sglnKey != null)
                        keys.Add(sglnKey);
                }
                
                // For example, with SellerCode "S1", SellerName, SellerAddress1, SellerCity and
                // SellerCountry all set, and SellerGln set to a value the generator accepts, the
                // result has keys ["S1", sgln], the address, and the tax number if present.
                if ( !string.IsNullOrEmpty(entityNameValue) && !string.IsNullOrEmpty(entityAddress1Value) && !string.IsNullOrEmpty(entityCityValue) && !string.IsNullOrEmpty(entityCountryValue))
                {
                    return new FinancialBusinessEntity
                    {
                        Keys = keys,
                        Name = entityNameValue,
                        Address1 = entityAddress1Value,
                        Zip = entityZipValue,
                        City = entityCityValue,
                        Country = entityCountryValue,
                        TaxNumber = entityTaxValue,
                        Properties = properties.Any() ? properties.ToArray() : null
                    };
                }
            }
            else
            {
                // As in the non-financial mapper, a stored entity yields keys only, with no tax
                // number or address.
                keys.Add(businessEntity.Code);

                if (!string.IsNullOrEmpty(businessEntity.Gln))
                {

                    var sglnKey = InterfaceHelpers.GenerateBusinessEntitySglnKey(businessEntity.Gln);
                    if (sglnKey != null)
                        keys.Add(sglnKey);
                }
            }

            // Also reached when the property-built party lacks one of the four required address
            // values, in which case it carries only the collected keys.
            return new FinancialBusinessEntity() {Keys = keys};
        }
    }
}
