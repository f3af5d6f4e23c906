/*
 * Converts locally stored Realm events into outbound transmission messages of three kinds: object
 * (tracking) events, aggregation events and generic event requests. The tracking and aggregation
 * mappers both go through MapEventsToSynchronize, which builds the header, event, document and
 * business-entity parts shared by every message. It then hands each message to a callback that
 * fills the items and decides whether the message is valid. Rejected events are logged and get
 * SyncState 1 instead of being returned. Every mapper reads the single RDevice in the realm, needs
 * it to have a tracking location, and handles events in ascending EventDateTimeUtc order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Evribex.Tracking.Contract.ComplexType;
using Evribex.Tracking.Contract.Event;
using Evribex.Tracking.Logistic.Helpers;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using Microsoft.Extensions.Logging;
using Realms;
using DocumentReference = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.DocumentReference;
using Header = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Header;
using Item = Evribex.Tracking.Contract.ComplexType.Item;
using BusinessEntity = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.BusinessEntity;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    using Constants = Evribex.Tracking.Logistic.Helpers.Constants;
    using Properties = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Properties;
    /// <summary>
    /// Stateless static helpers; every call works only on the realm and events it is given.
    /// </summary>
    public static class EventSyncMapper
    {
        /// <summary>
        /// Builds ObjectEvent messages whose items come from AsItemBase with the event's uid. A
        /// message is kept only when its Event part is set and it has at least one item, except for
        /// the two delivery-note event types checked below.
        /// </summary>
        public static async Task<IEnumerable<ObjectEvent>> MapTrackingEventsIntoMessages(Realm realm,
            IQueryable<REvent> trackingEvents, ILogger logger)
        {
            return await MapEventsToSynchronize<ObjectEvent>(realm, trackingEvents, (msg, e) =>
            {
                // With no items, an empty array is set rather than null, so the Any() check below
                // rejects the event instead of throwing.
                if (!e.Items.IsNullOrEmpty()) {
                    msg.Items = e.Items.Select(i => i.AsItemBase(e.EventUid)).ToArray();
                }
                else
                {
                    msg.Items = Array.Empty<ItemBase>();
                }

                // Case-insensitive match; for these two types an event with no items still counts
                // as valid.
                if (e.EventType.Equals("TransLoadingByDeliveryNote", StringComparison.OrdinalIgnoreCase) || 
                    e.EventType.Equals("ReturnByDeliveryNote", StringComparison.OrdinalIgnoreCase))
                {
                    // do not check for items
                    return msg.Event != null;
                }

                return msg.Event != null && msg.Items != null && msg.Items.Any();
            }, logger);
        }

        /// <summary>
        /// Builds AggregationEvent messages in which the event's first item is the parent. Only
        /// events of type "Aggregation" also carry child items, taken from that parent's
        /// AggregatedChildren.
        /// </summary>
        public static async Task<IEnumerable<AggregationEvent>> MapAggregationEventsIntoMessages(Realm realm,
            IEnumerable<REvent> events, ILogger logger)
        {
            return await MapEventsToSynchronize<AggregationEvent>(realm, events, (msg, e) =>
            {
                // An event with no items returns false, so the shared mapper logs it and sets its
                // SyncState to 1.
                var eventItem = e.Items.FirstOrDefault();
                if (eventItem == null)
                {
                    return false;
                }

                // Non-GTIN codes go out through AsDeterminatedItem and GTIN codes through AsItem;
                // both are tagged with the event uid.
                if (!eventItem.IsGtinCode())
                {
                    msg.ParentItem = eventItem.AsDeterminatedItem(e.EventUid);
                }
                else
                {
                    msg.ParentItem = eventItem.AsItem(e.EventUid);
                }
                
                // Exact, case-sensitive match, unlike the comparison in the tracking mapper.
                // e.Items[0] is the same item as eventItem above.
                if (e.EventType == "Aggregation")
                {
                    msg.Items = e.Items[0].AggregatedChildren.Select(i => i.AsItemBase(e.EventUid)).ToArray();
                }

                // if EventType is not 'Aggregation' no Items would be expected in the message
                return e.EventType != "Aggregation" || (msg.Event != null && msg.Items != null && msg.Items.Any());
            }, logger);
        }

        /// <summary>
        /// Shared pipeline: common fields are filled first, then finalizeEventMapping adds the
        /// type-specific parts and returns whether the message is valid. TEvent must derive from
        /// ScanEvent and have a parameterless constructor. The method throws if the realm does not
        /// hold exactly one device, if the device has no tracking location, or if any event's
        /// document has more than one related document. A throw aborts the whole batch.
        /// </summary>
        public static async Task<IEnumerable<TEvent>> MapEventsToSynchronize<TEvent>(
            Realm realm,
            IEnumerable<REvent> events,
            Func<TEvent, REvent, bool> finalizeEventMapping,
            ILogger logger)
            where TEvent : ScanEvent, new()
        {
            var mappedEvents = new List<TEvent>();

            // Returning early means an empty input never touches the device, so it succeeds even
            // when no device is stored.
            if (!events.Any())
            {
                return mappedEvents;
            }

            // Single throws when there are zero devices or more than one.
            var device = realm.All<RDevice>().Single();
            var deviceTrackingLocation = device.TrackingLocation
                                         ?? throw new ArgumentNullException(
                                             "The device is not associated with a tracking location!");
            // The tracking location's SystemCode is stamped on every event produced by this call.
            var currentLocation = EntityMapper.Map<BusinessEntity>(deviceTrackingLocation, null);

            var relatedDocumentsUids = events
                .Select(e => e.DocumentUid)
                .ToList();

            // Oldest events are mapped first, and the returned list keeps that order.
            foreach (var e in events.OrderBy(e => e.EventDateTimeUtc))
            {
                var mappedEvent = new TEvent();

                // Events without a document are skipped silently: they are not logged and their
                // SyncState is not changed, unlike rejected events.
                if (e.Document == null)
                {
                    continue;
                }

                var document = e.Document;

                // CreateMessageDocument splits related documents by CreatedOnMobile; this check
                // guarantees there is at most one to split.
                if (document.RelatedDocuments.Count() > 1)
                {
                    throw new Exception("should have only one related local created OrderInfo document");
                }

                var properties = new List<Properties>();

                // Properties with an empty name or an empty value are dropped before sending.
                properties.AddRange(
                    e.Properties?
                        .Where(dp => !string.IsNullOrEmpty(dp.Value)
                                && !string.IsNullOrEmpty(dp.Name))
                        .Select(dp => new Properties
                        {
                            Key = dp.Name,
                            Value = dp.Value
                        }));

                // Each message gets a fresh transmission id, written as 32 hex digits without
                // hyphens ("N" format).
                mappedEvent.Header = new Header { TransmissionUid = Guid.NewGuid().ToString("N") };

                // The message always carries exactly one document, the event's own, which is
                // filled in below.
                mappedEvent.Documents = new DocumentBase[1];
                // The event time is converted from UTC to the device's local time. Coordinates are
                // sent only when both latitude and longitude are present, and they are narrowed to
                // float. Properties is null rather than an empty array when no property survives
                // the filter.
                mappedEvent.Event = new Repository.Transmission.Interfaces.Objects.Event
                {
                    SystemCode = currentLocation.SystemCode,
                    EventUid = e.EventUid,
                    EventType = e.EventType,
                    EventAction = Helper.DetermineEventAction(e.EventType),
                    EventDateTime = e.EventDateTimeUtc.ToLocalTime(),
                    Coordinates = e.Latitude == null || e.Longitude == null
                        ? null
                        : new Repository.Transmission.Interfaces.Objects.Coordinates
                        {
                            Latitude = (float) e.Latitude.Value,
                            Longitude = (float) e.Longitude.Value,
                            Accuracy = e.Accuracy
                        },
                    UserId = e.UserId,
                    Properties = properties.Count > 0 ? properties.ToArray() : null,
                };
            
                // The event's document is mapped together with its related documents.
                mappedEvent.Documents[0] = CreateMessageDocument(realm, document);
                
                // The numeric BusinessEntityTypeId is cast to BusinessEntityTypes and its name
                // becomes Relation. An id with no matching enum member is written as its number,
                // for example "7".
                var mappedDestinationBusinessEntities = document.BusinessEntities
                    .Select(d2be => new BusinessEntityRelation
                    {
                        Relation = ((BusinessEntityTypes) d2be.BusinessEntityTypeId).ToString(),
                        BusinessEntity = new BusinessEntityCode
                        {
                            Code = d2be.Code,
                            SystemCode = d2be.SystemCode
                        }
                    })
                    .ToList();
                
                // Adds Destination and SoldTo relations rebuilt from document properties when the
                // document has no such business entity.
                AddDestinationSoldToFromProperties(mappedDestinationBusinessEntities, document);    
                
                mappedEvent.BusinessEntities = mappedDestinationBusinessEntities.ToArray();

                // A false result marks the event as corrupt: it is logged and flagged rather than
                // sent.
                if (finalizeEventMapping(mappedEvent, e))
                {
                    mappedEvents.Add(mappedEvent);
                }
                else
                {
                    logger.LogError(
                        "EventSyncMapper:Corrupted Event! Uid: {EVENTUID}. EventType: {EVENTTYPE}. DocumentNumber: {DOCNUMBER}. NbItems: {NBITEMS}",
                        e.EventUid, e.EventType, e.Document?.DocumentNumber, e.Items.Count());

                    // The event's own realm is needed to see whether a write transaction is
                    // already open. An event with no realm aborts the batch.
                    if (e.Realm == null)
                    {
                        throw new Exception("Can't verify if a transaction is opened.");
                    }
                
                    // Inside an open transaction the flag is set directly. Otherwise it is wrapped
                    // in WriteEx, because Realm allows changes to managed objects only within a
                    // write.
                    if (e.Realm.IsInTransaction)
                        e.SyncState = 1;
                    else
                        await realm.WriteEx(() => { e.SyncState = 1; });
                }
            }

            return mappedEvents;
        }
        
        /// <summary>
        /// Synchronous mapper for StoreGenericEventRequest messages. Unlike the shared pipeline, it
        /// has no validity callback, so every event that has a document is returned, with or
        /// without items.
        /// </summary>
        public static IEnumerable<StoreGenericEventRequest> MapGenericEventsIntoMessages(
            Realm realm,
            IEnumerable<REvent> events)
        {
            var mappedEvents = new List<StoreGenericEventRequest>();


            if (!events.Any())
            {
                return mappedEvents;
            }

            var device = realm.All<RDevice>().Single();
            var deviceTrackingLocation = device.TrackingLocation
                                         ?? throw new ArgumentNullException(
                                             "The device is not associated with a tracking location!");

            foreach (var e in events.OrderBy(e => e.EventDateTimeUtc))
            {
                var document = e.Document;

                // Events without a document get SyncState 1 by plain assignment. For managed
                // events this depends on a write transaction already being open.
                if (document == null)
                {
                    e.SyncState = 1;
                    continue;
                }

                // The document's business entities are mapped through EntityMapper, and the
                // device's tracking location is appended as one more entity.
                var mappedBusinessEntities = EntityMapper.Map<List<BusinessEntityRel>>(document.BusinessEntities, null);
                mappedBusinessEntities.Add(EntityMapper.Map<BusinessEntityRel>(deviceTrackingLocation, null));

                if (document.RelatedDocuments.Count() > 1)
                {
                    throw new Exception("should have only one related local created OrderInfo document");
                }


                // An "event_type" property overrides the stored type. For example, a property
                // event_type=X sends EventType X. With no such property, or a null value,
                // e.EventType is used.
                var eventType = e.Properties
                                    ?.Where(dp => dp.Name == "event_type")
                                    .FirstOrDefault()?.Value
                                ?? e.EventType;

                var properties = new List<Contract.Property>();

                // "event_type" is left out here so it is not sent a second time as an ordinary
                // property.
                properties.AddRange(
                    e.Properties
                        ?.Where(dp => !string.IsNullOrEmpty(dp.Value)
                                      && !string.IsNullOrEmpty(dp.Name)
                                      && dp.Name != "event_type")
                        .Select(dp => new Contract.Property
                        {
                            Key = dp.Name,
                            Value = dp.Value ?? string.Empty
                        }));


                // ScanningPoint falls back to "Unknown" when the device has no code. The single
                // document reference is a URN joining the tracking location's system code and the
                // document number. For example, system code S1 and number D42 give
                // "urn:evribex:doc:ix:uid:S1:D42".
                var mappedEvent = new StoreGenericEventRequest
                {
                    TransmissionUid = Guid.NewGuid().ToString("N"),
                    Key = e.EventUid,
                    Properties = properties.Count > 0 ? properties : null,
                    EventType = eventType,
                    EventDateTime = e.EventDateTimeUtc.ToLocalTime(),
                    ScanningPoint = new ScanningPoint {Code = device.Code ?? "Unknown"},
                    Coordinates = e.Latitude == null || e.Longitude == null
                        ? null
                        : new Contract.ComplexType.Coordinates
                        {
                            Latitude = (float) e.Latitude.Value,
                            Longitude = (float) e.Longitude.Value
                        },
                    Documents = new List<string>(new string[]
                        {"urn:evribex:doc:ix:uid:" + deviceTrackingLocation.SystemCode + ':' + document.DocumentNumber}),
                    BusinessEntities = mappedBusinessEntities,
                };

                // Items are sent only as SerializedItem entries holding DisplayItemCode. When
                // there are no items, Items is left unset.
                if (!e.Items.IsNullOrEmpty())
                {
                    mappedEvent.Items = e.Items.Select(i => new SerializedItem() { MachineReadableCode = i.DisplayItemCode }).ToList<Item>();
                }

                mappedEvents.Add(mappedEvent);
            }

            return mappedEvents;
        }

        /// <summary>
        /// Builds the message form of a document. Related documents not created on the mobile
        /// become DocumentReference entries. The first one created on the mobile becomes a full
        /// Document with product quantities, and any further ones are ignored.
        /// </summary>
        static Repository.Transmission.Interfaces.Objects.Document CreateMessageDocument(Realm realm, RDocument document)
        {
            // dproperties is null when the document has no property collection; both null and
            // empty end up as Properties = null.
            var dproperties = document.Properties?.Select(dpp => new Properties
            {
                Key = dpp.Name, Value = dpp.Value
            }).ToList();

            var localCreatedDeliveryNote = document.RelatedDocuments
                .Where(d => d.CreatedOnMobile)
                .FirstOrDefault();

            var relatedDocuments = document.RelatedDocuments.Where(d => !d.CreatedOnMobile);

            var messageRelatedDocuments = new List<DocumentBase>();
            if (relatedDocuments.Any()) //related documents
            {
                // StockOwnerCode is the code of the first business entity with type id 2, or null
                // if there is none.
                messageRelatedDocuments.AddRange(relatedDocuments
                    .Select(rd => new DocumentReference
                    {
                        SystemCode = rd.SystemCode,
                        StockOwnerCode = rd.BusinessEntities
                            .FirstOrDefault(be => be.BusinessEntityTypeId == 2)?.Code,
                        DocumentType = rd.DocumentType,
                        DocumentNumber = rd.DocumentNumber,
                        DocumentUid = rd.DocumentUid,
                        CreationDateTime = rd.CreationDateTimeUtc.ToLocalTime()
                    })
                );
            }

            if (localCreatedDeliveryNote != null)
            {
                // Each quantity line's ProductCode is kept only if an RProduct with that code
                // exists, otherwise it becomes "Unknown". Alternate codes come from every
                // RProductMapping whose master code matches, and the query is materialised with
                // ToList before projecting.
                messageRelatedDocuments.Add(new Repository.Transmission.Interfaces.Objects.Document
                {
                    SystemCode = localCreatedDeliveryNote.SystemCode,
                    DocumentType = localCreatedDeliveryNote.DocumentType,
                    DocumentNumber = localCreatedDeliveryNote.DocumentNumber,
                    DocumentDateTime = localCreatedDeliveryNote.CreationDateTimeUtc,
                    DocumentFlags = MapDocumentFlags(localCreatedDeliveryNote),
                    DocumentUid = localCreatedDeliveryNote.DocumentUid,
                    Products = localCreatedDeliveryNote.Quantities?.Select(dq => new QuantityElement
                    {
                        ProductCode =
                            realm.All<RProduct>().FirstOrDefault(p => p.ProductCode == dq.ProductCode)
                                ?.ProductCode ?? "Unknown",
                        Quantity = dq.OrderedQuantity,
                        AlternateProductCodes = realm.All<RProductMapping>()
                            .Where(pm => pm.MasterProductCode == dq.ProductCode)
                            .ToList().Select(pm => pm.AlternateProductCode)?.ToArray()
                    }).ToArray()
                });
            }

            // An empty Reference, an empty related-document list and empty properties are all sent
            // as null rather than as empty values.
            return new Repository.Transmission.Interfaces.Objects.Document
            {
                DocumentNumber = document.DocumentNumber,
                DocumentUid = document.DocumentUid,
                Reference = !string.IsNullOrEmpty(document.Reference) ? document.Reference : null,
                DocumentType = document.DocumentType,
                DocumentDateTime = document.CreationDateTimeUtc.ToLocalTime(),
                SystemCode = document.SystemCode,
                RelatedDocuments = messageRelatedDocuments.Count > 0 ? messageRelatedDocuments.ToArray() : null,
                Properties = dproperties != null && dproperties.Any() ? dproperties.ToArray() : null
            };
        }

        /// <summary>
        /// Returns 0x8000 for documents created on the mobile and 0 otherwise. The only caller
        /// passes a document already filtered on CreatedOnMobile, so it gets 0x8000.
        /// </summary>
        static int MapDocumentFlags(RDocument deliveryNote)
        {
            if (deliveryNote.CreatedOnMobile == true)
            {
                return 0x8000;
            }

            return 0x0;
        }

        /// <summary>
        /// The existence checks look at document.BusinessEntities, not at the list being extended.
        /// For example, a document with no type-5 entity and a property DestinationCode=D1 gains a
        /// Destination relation with code D1.
        /// </summary>
        static void AddDestinationSoldToFromProperties(List<BusinessEntityRelation> businessEntities,
            RDocument document)
        {
            // hack to provide for 'Destination' and 'SoldTo' data the minimum required by the receiving party
            if (document.BusinessEntities.FirstOrDefault(be => be.BusinessEntityTypeId == 5) == null)
            {
                var destinationCode = document.Properties
                    .FirstOrDefault(dp => dp.Name == "DestinationCode")
                    ?.Value;

                // A missing or empty DestinationCode adds nothing.
                if (!string.IsNullOrEmpty(destinationCode))
                {
                    var destinationBusinessEntity =
                        CreateBusinessEntityRelation(document, destinationCode, BusinessEntityTypes.Destination);

                    if (destinationBusinessEntity != null)
                    {
                        businessEntities.Add(destinationBusinessEntity);
                    }
                }
            }

            // Same rule for SoldTo: it applies only when there is no business entity with type id
            // 4, and it uses the SoldToCode property.
            if (document.BusinessEntities.FirstOrDefault(be => be.BusinessEntityTypeId == 4) == null)
            {
                var soldToCode = document.Properties
                    .FirstOrDefault(dp => dp.Name == "SoldToCode")
                    ?.Value;

                if (!string.IsNullOrEmpty(soldToCode))
                {
                    var soldToBusinessEntity =
                        CreateBusinessEntityRelation(document, soldToCode, BusinessEntityTypes.SoldTo);

                    if (soldToBusinessEntity != null)
                    {
                        businessEntities.Add(soldToBusinessEntity);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up document properties named after the enum member plus a fixed suffix. For
        /// Destination these are DestinationName, DestinationAddress1, DestinationZip,
        /// DestinationCity, DestinationCountry, DestinationGln, DestinationTaxNumber,
        /// DestinationFID and DestinationEOID. When a name repeats, the first matching property
        /// wins.
        /// </summary>
        private static BusinessEntityRelation CreateBusinessEntityRelation(RDocument document, string entityCode,
            BusinessEntityTypes businessEntityType)
        {
            var entityNameProperty = businessEntityType.ToString() + "Name";
            var entityName = document.Properties
                .FirstOrDefault(dp => dp.Name == entityNameProperty)
                ?.Value;

            var entityAddress1Property = businessEntityType.ToString() + "Address1";
            var entityAddress1 = document.Properties
                .FirstOrDefault(dp => dp.Name == entityAddress1Property)
                ?.Value;

            var entityZipProperty = businessEntityType.ToString() + "Zip";
            var entityZip = document.Properties
                .FirstOrDefault(dp => dp.Name == entityZipProperty)
                ?.Value;

            var entityCityProperty = businessEntityType.ToString() + "City";
            var entityCity = document.Properties
                .FirstOrDefault(dp => dp.Name == entityCityProperty)
                ?.Value;

            var entityCountryProperty = businessEntityType.ToString() + "Country";
            var entityCountry = document.Properties
                .FirstOrDefault(dp => dp.Name == entityCountryProperty)
                ?.Value;

            var entityGlnProperty = businessEntityType.ToString() + "Gln";
            var entityGln = document.Properties
                .FirstOrDefault(dp => dp.Name == entityGlnProperty)
                ?.Value;

            // Collects TaxNumber plus country-specific FID and EOID entries for the full business
            // entity.
            var entityProperties = new List<Properties>();

            var entityTaxProperty = businessEntityType.ToString() + "TaxNumber";
            var entityTax = document.Properties
                .FirstOrDefault(dp => dp.Name == entityTaxProperty)
                ?.Value;

            var entityFidProperty = businessEntityType.ToString() + "FID";
            var entityFid = document.Properties
                .FirstOrDefault(dp => dp.Name == entityFidProperty)
                ?.Value;

            var entityEoidProperty = businessEntityType.ToString() + "EOID";
            var entityEoid = document.Properties
                .FirstOrDefault(dp => dp.Name == entityEoidProperty)
                ?.Value;

            // Only null is tested, so a TaxNumber property with an empty value is still sent.
            if (entityTax != null)
            {
                entityProperties.Add(new Properties()
                {
                    Key = "TaxNumber", Value = entityTax
                });
            }

            // The FID key depends on the country: EU codes give FID.leg.eutpd, UK codes give
            // FID.leg.uktpd and "EC" gives FID.leg.ecu. A country in more than one list gets one
            // entry per list, and a country in none gets no FID. For example, country EC with FID
            // F1 gives FID.leg.ecu=F1.
            if (entityFid != null)
            {
                if (Constants.EuCountryCodes.Contains(entityCountry))
                {
                    entityProperties.Add(new Properties
                    {
                        Key = "FID.leg.eutpd", Value = entityFid
                    });
                }

                if (Constants.UkCountryCodes.Contains(entityCountry))
                {
                    entityProperties.Add(new Properties()
                    {
                        Key = "FID.leg.uktpd", Value = entityFid
                    });
                }

                if (entityCountry == "EC")
                {
                    entityProperties.Add(new Properties()
                    {
                        Key = "FID.leg.ecu", Value = entityFid
                    });
                }
            }

            // EOID follows the same country rules as FID, with EOID.leg.* keys.
            if (entityEoid != null)
            {
                if (Constants.EuCountryCodes.Contains(entityCountry))
                {
                    entityProperties.Add(new Properties()
                    {
                        Key = "EOID.leg.eutpd", Value = entityEoid
                    });
                }

                if (Constants.UkCountryCodes.Contains(entityCountry))
                {
                    entityProperties.Add(new Properties()
                    {
                        Key = "EOID.leg.uktpd", Value = entityEoid
                    });
                }

                if (entityCountry == "EC")
                {
                    entityProperties.Add(new Properties()
                    {
                        Key = "EOID.leg.ecu", Value = entityEoid
                    });
                }
            }

            // Without name, first address line, city and country, only the code is sent, with the
            // fixed system code "BRIVERIA". In that case the tax and identifier properties
            // gathered above are dropped.
            if (string.IsNullOrEmpty(entityName) || string.IsNullOrEmpty(entityAddress1) ||
                string.IsNullOrEmpty(entityCity) || string.IsNullOrEmpty(entityCountry))
            {
                return new BusinessEntityRelation
                {
                    Relation = businessEntityType.ToString(),
                    BusinessEntity = new BusinessEntityCode
                    {
                        Code = entityCode,
                        SystemCode = "BRIVERIA"
                    }
                };
            }

            // Zip and Gln are optional and may be null. Properties is null when no tax or
            // identifier entry was collected.
            return new BusinessEntityRelation
            {
                Relation = businessEntityType.ToString(),
                BusinessEntity = new BusinessEntity
                {
                    Code = entityCode,
                    Name = entityName,
                    Address1 = entityAddress1,
                    Zip = entityZip,
                    City = entityCity,
                    Country = entityCountry,
                    Gln = entityGln,
                    Properties = entityProperties.Any() ? entityProperties.ToArray() : null
                }
            };
        }
    }
}
