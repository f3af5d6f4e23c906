/*
 * Wraps one SQLite connection as a store for tracking master data, documents, items and events,
 * and turns unsynchronised events into outbound messages. Sync data takes this path:
 * GetTrackingEvents loads pending events, MapTrackingEventsIntoMessages hands them to
 * MapEventsToSynchronize, and that method bulk-loads document properties, business-entity links
 * and document-to-document links once, then builds one message per event. A callback decides which
 * messages are kept, and rejected events are marked as synced on the spot. Item type descriptors,
 * the descriptor service, products and the aggregation store are cached lazily on the instance and
 * reused by later calls. The constructor switches LIKE matching to case-sensitive on the
 * connection, and Dispose closes that same connection.
 */
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Logistic.Mobile.Storage.Aggregations;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using SQLite;
using SQLiteNetExtensions.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Event = Evribex.Tracking.Logistic.Mobile.Model.Event;
using Item = Evribex.Tracking.Logistic.Mobile.Model.Item;
using Document = Evribex.Tracking.Logistic.Mobile.Model.Document;
using BusinessEntity = Evribex.Tracking.Logistic.Mobile.Model.BusinessEntity;
using Role = Evribex.Tracking.Logistic.Mobile.Model.Role;
using Device = Evribex.Tracking.Logistic.Mobile.Model.Device;
using Feature = Evribex.Tracking.Logistic.Mobile.Model.Feature;
using TransmissionDocument = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Document;
using TransmissionBusinessEntity = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.BusinessEntity;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Marked obsolete with the error flag set, so the compiler rejects references to this class
    /// from code outside it.
    /// </summary>
    [Obsolete("Only for first sync", true)]
    public class LocalStorage : IDisposable
    {
        public static readonly int DatabaseBaselineVersion = 28;
        /// <summary>
        /// Created on first read of AggStore and then reused; it receives this instance, the
        /// connection and the logger, so it works against the same database.
        /// </summary>
        private OldAggregationStore aggStore;

        public IAggregationStore AggStore => aggStore ?? (aggStore = new OldAggregationStore(this, Database, logger));

        public List<ApplicationData> FindAllApplicationData()
        {
            return Database.Table<ApplicationData>().ToList();
        }

        /// <summary>
        /// Dispose later closes the connection passed in here, so the caller should not keep using
        /// it after disposing this store.
        /// </summary>
        public LocalStorage(SQLiteConnection dbConnection, ILogger logger)
        {
            this.logger = logger;
            Database = dbConnection;
            //We need this command to filter LINQ queries on SQLite since it is case insensitive by default
            Database.Execute("PRAGMA case_sensitive_like = true");
        }
        private SQLiteConnection Database { get; }

        /// <summary>
        /// Stays null until ItemTypeDescriptors is first read or assigned.
        /// </summary>
        private List<ItemTypeDescriptor> _itemTypeDescriptors;
        private readonly ILogger logger;
        /// <summary>
        /// Built from whatever ItemTypeDescriptors returns at first use, and reset by that
        /// property's setter.
        /// </summary>
        private ItemDescriptorService itemDescriptorService;
        public ItemDescriptorService ItemDescriptorService
               => itemDescriptorService ?? (itemDescriptorService = new ItemDescriptorService(ItemTypeDescriptors));

        public List<ItemTypeDescriptor> ItemTypeDescriptors
        {
            get => _itemTypeDescriptors ?? (_itemTypeDescriptors = FindAllItemTypeDescriptors());
            // Clearing the service makes its next use rebuild from the new list; assigning null
            // also forces the next read to reload the descriptors from the database.
            set
            {
                _itemTypeDescriptors = value;
                itemDescriptorService = null;
            }
        }

        /// <summary>
        /// Ascending Priority, so the service receives the lowest priority value first.
        /// </summary>
        public List<ItemTypeDescriptor> FindAllItemTypeDescriptors()
        {
            return Database.Table<ItemTypeDescriptor>().OrderBy(x => x.Priority).ToList();
        }


        /// <summary>
        /// Processes the events one at a time in list order; each call can insert rows, so later
        /// events see the items and links written by earlier ones.
        /// </summary>
        public void MarkItemsInTrackedEvents(List<Event> dbEvents)
        {
            foreach (var dbEvent in dbEvents)
            {
                MarkSpecificItemInTrackedEvents(dbEvent);
            }
        }


        /// <summary>
        /// Parameter-bound delete that returns the number of removed rows; it only removes rows
        /// keyed by this document and leaves the document row itself.
        /// </summary>
        private int DeleteDocumentProperties(long docId)
        {
            return Database.Execute($"DELETE FROM DocumentProperties WHERE DocumentId = ?", docId);
        }

        private int DeleteDocumentToBusinessEntities(long docId)
        {
            return Database.Execute($"DELETE FROM DocumentToBusinessEntities WHERE DocumentId = ?", docId);
        }

        public int DeleteEventProperties(long evtId)
        {
            return Database.Execute("DELETE FROM EventProperties WHERE EventId = ?", evtId);
        }

        /// <summary>
        /// Copies items onto the first local event of a related document and adds the
        /// RelatedDocumentItem bit to their flags. A related AssignTransportUnit document takes
        /// priority: it receives copies of all items already linked to any event of that same
        /// document, and no other related document is considered. Otherwise, the first related
        /// document with quantities receives copies of this event's items. The copies carry no Id,
        /// so StoreDeleteItems matches them against the target event by item code only.
        /// </summary>
        public void MarkSpecificItemInTrackedEvents(Event evt)
        {
            // Without related documents there is no target event, so nothing is written.
            if (evt.Document.RelatedDocuments.IsNullOrEmpty())
            {
                return;
            }
            var handlingUnitsAssigned = evt.Document.RelatedDocuments
                .FirstOrDefault(d => d.DocumentType == DocumentTypes.AssignTransportUnit.ToString());
            if (handlingUnitsAssigned != null)
            {
                // Copies instead of the original rows, so the stored flags of the source items
                // stay unchanged.
                var handlingUnitDocItems = FindItemsByDocument(handlingUnitsAssigned.Id)
                    .Select(i => new Item
                    {
                        ProductBarcode = i.ProductBarcode,
                        ItemCode = i.ItemCode,
                        ItemToEventFlags = (short)(i.ItemToEventFlags | (short)ItemToEventFlags.RelatedDocumentItem),
                        ItemTypeId = i.ItemTypeId,
                        ProductCode = i.ProductCode,
                        Quantity = i.Quantity,
                        ProductUnitType = i.ProductUnitType,
                        ProductDescription = i.ProductDescription,
                        ProductBarcodeVariant = i.ProductBarcodeVariant,
                        ProductNbUnits = i.ProductNbUnits,
                        ProductCodeDisplay = i.ProductCodeDisplay,
                        HasUniqueIdentifier = i.HasUniqueIdentifier,
                        RecordDate = i.RecordDate
                    })
                    .ToList();
                // A related document without a local event has nowhere to take the items.
                var handlingUnitsEvent = handlingUnitsAssigned.LocalEvents?.FirstOrDefault();
                if (handlingUnitsEvent != null)
                    StoreDeleteItems(handlingUnitsEvent.Id, handlingUnitDocItems);
                // Returning here keeps a transport-unit assignment from also feeding a quantity
                // document.
                return;
            }

            // The first related document that has quantity lines is the target; the rest are
            // ignored.
            var otherRelatedDocument = evt.Document.RelatedDocuments.FirstOrDefault(d => !d.DocumentQuantities.IsNullOrEmpty());
            if (otherRelatedDocument != null)
            {
                // Unlike the branch above, these are this event's own items, not items read back
                // from the database.
                var deliverItems = evt.Items
                    .Select(i => new Item
                    {
                        ProductBarcode = i.ProductBarcode,
                        ItemCode = i.ItemCode,
                        ItemToEventFlags = (short)(i.ItemToEventFlags | (short)ItemToEventFlags.RelatedDocumentItem),
                        ItemTypeId = i.ItemTypeId,
                        ProductCode = i.ProductCode,
                        Quantity = i.Quantity,
                        ProductUnitType = i.ProductUnitType,
                        ProductDescription = i.ProductDescription,
                        ProductBarcodeVariant = i.ProductBarcodeVariant,
                        ProductNbUnits = i.ProductNbUnits,
                        ProductCodeDisplay = i.ProductCodeDisplay,
                        HasUniqueIdentifier = i.HasUniqueIdentifier,
                        RecordDate = i.RecordDate
                    })
                    .ToList();
                var otherRelatedEvent = otherRelatedDocument.LocalEvents?.FirstOrDefault();
                if (otherRelatedEvent != null)
                    StoreDeleteItems(otherRelatedEvent.Id, deliverItems);
            }
        }

        /// <summary>
        /// Returns a new empty entity instead of null when no tracking location exists, so callers
        /// can map it without a null check. With withChildren set, GetChildren loads its relations
        /// one level deep.
        /// </summary>
        public BusinessEntity FindTrackingLocation(bool withChildren = false)
        {
            // Find returns the first matching row, so if several tracking locations exist, only
            // one of them is used.
            var le = Database.Find<BusinessEntity>(be => be.BusinessEntityTypeId == (int)BusinessEntityTypes.TrackingLocation);
            if (le == null)
            {
                return new BusinessEntity();
            }
            if (withChildren)
            {
                Database.GetChildren(le);
            }

            return le;
        }

        /// <summary>
        /// The outer SELECT yields a row only when all three EXISTS clauses hold, and the table is
        /// then non-empty. When any of the types has no undeleted entity, no row comes back and
        /// ExecuteScalar yields the default, false. Entities with IsDeleted set do not count.
        /// </summary>
        public bool IsMasterDataPresent()
        {
            const string sqlQuery =
                @"SELECT 1 FROM BusinessEntities WHERE
                        EXISTS (SELECT 1 FROM BusinessEntities WHERE BusinessEntityTypeId = ? AND IsDeleted = 0)
                        AND EXISTS (SELECT 1 FROM BusinessEntities WHERE BusinessEntityTypeId = ? AND IsDeleted = 0)
                        AND EXISTS (SELECT 1 FROM BusinessEntities WHERE BusinessEntityTypeId = ? AND IsDeleted = 0)";

            return Database.ExecuteScalar<bool>(sqlQuery,
                (int)BusinessEntityTypes.Distribution,
                (int)BusinessEntityTypes.SystemOwner,
                (int)BusinessEntityTypes.StockOwner);
        }

        /// <summary>
        /// Joins through ItemToEvent and Events, so it returns items from every event of the
        /// document, with one row per item-to-event link.
        /// </summary>
        public List<Item> FindItemsByDocument(long documentId)
        {
            const string query = "SELECT i.* FROM Items i INNER JOIN ItemToEvent ite on i.Id = ite.ItemId INNER JOIN Events e on ite.EventId = e.Id WHERE e.DocumentId = ?";

            var items = Database.Query<Item>(query, documentId);
            return items.ToList();
        }

        public List<Role> FindRoles()
        {
            return Database.Table<Role>().ToList();
        }

        /// <summary>
        /// Brings an event's items in line with currentItems in three steps: it inserts scanned
        /// items the event does not yet hold, deletes unscanned items that have an Id along with
        /// their link, then adds ItemToEvent rows for scanned items that have an Id but no link
        /// yet. Example: the event holds A (Id 5), and the list is A (Id 5), B (Id 0) and unscanned
        /// C (Id 7). B is inserted, C and its link are deleted, and only B gets a new link. Nothing
        /// here wraps the steps in a transaction, so a thrown StorageException leaves earlier
        /// writes in place.
        /// </summary>
        public void StoreDeleteItems(long eventId, List<Item> currentItems)
        {
            // A null or empty list returns before the removal step, so it never clears an event's
            // items.
            if (currentItems == null || !currentItems.Any())
            {
                return;
            }
            // Reads Id and code of the items already linked to the event, for the duplicate check
            // below.
            var existingItemIds = Database.CreateCommand("SELECT i.Id, i.ItemCode FROM [Items] i JOIN [ItemToEvent] ie ON i.Id = ie.ItemId WHERE ie.EventId = ?", eventId).ExecuteQuery<ItemId>();
            // && binds tighter than ||, so an item counts as present when it has a positive Id
            // equal to a linked one, or when its code matches a linked code ignoring case.
            var newItems = currentItems.Where(i => !i.IsUnscanned && !existingItemIds.Any(ei => i.Id > 0 && i.Id == ei.Id || ei.ItemCode.Equals(i.ItemCode, StringComparison.OrdinalIgnoreCase))).ToList();
            if (newItems.Any())
            {
                foreach (var item in newItems)
                {
                    // The link step further down selects on Id > 0, so it relies on Insert having
                    // given each new item a positive Id.
                    if (Database.Insert(item) == 0)
                    {
                        throw new StorageException($"Could not insert Item with code \"{item.ItemCode}\"!");
                    }
                }
                existingItemIds.AddRange(newItems.Select(i => new ItemId { Id = i.Id, ItemCode = i.ItemCode }).ToList());
            }
            // Only unscanned items with a stored Id can be removed; unscanned items without an Id
            // are simply not inserted.
            var itemsToRemove = currentItems.Where(i => i.IsUnscanned && i.Id > 0).ToList();
            if (itemsToRemove.Any())
            {
                foreach (var item in itemsToRemove)
                {
                    if (Database.Delete<Item>(item.Id) == 0)
                    {
                        throw new StorageException($"Could not delete Item with code \"{item.ItemCode}\"!");
                    }
                    // The link is removed as well, and a missing link throws even after the item
                    // row is already gone.
                    if (Database.Execute($"delete from [ItemToEvent] where [EventId] = ? And [ItemId] = ?", eventId, item.Id) == 0)
                    {
                        throw new StorageException($"Could not delete ItemToEvent with ItemId \"{item.Id}\"!");
                    }
                }
            }


            // Read again after the inserts and deletes, so the comparison reflects the current
            // links.
            var itemToEventItemIds = Database.CreateCommand("SELECT ItemId as Id FROM ItemToEvent WHERE EventId = ?", eventId).ExecuteQuery<ItemId>();
            var itemToEventsToCreate = currentItems.Where(i => i.Id > 0 && !i.IsUnscanned && !itemToEventItemIds.Any(i2e => i2e.Id == i.Id))
                .Select(i => new ItemToEvent { ItemId = i.Id, EventId = eventId }). ToList();
            Database.InsertAll(itemToEventsToCreate);
        }


        public List<Notification> FindAllNotifications()
        {
            return Database.Table<Notification>().ToList();
        }

        /// <summary>
        /// Loads events that are not synced, whose type is not in the exclusion list and that do
        /// not have all bits of either flag set. The false argument loads their children without
        /// recursing further.
        /// </summary>
        public List<Event> GetTrackingEvents()
        {
            var eventsToExclude = new[] { "Unknown", nameof(EventTypes.DispatchAdvice), nameof(EventTypes.DispatchAdvice), EventTypes.Aggregation.ToString(), EventTypes.Disaggregation.ToString() };
            return Database.GetAllWithChildren<Event>(e =>
                e.SyncState == (int)SynchronizationState.NotSynced
                && !eventsToExclude.Contains(e.EventType) && (e.Flags & (short)EventFlags.IrrelevantTrackingEvent) != (short)EventFlags.IrrelevantTrackingEvent
                && (e.Flags & (short)EventFlags.NotSendableWithDefaultSync) != (short)EventFlags.NotSendableWithDefaultSync

                , false);
        }

        /// <summary>
        /// Items are converted through ItemDescriptorService, which loads the descriptors on first
        /// use. Production notification and production verification events are sent even with no
        /// items; every other type needs at least one item, and internal events are never sent. A
        /// false return from the callback makes MapEventsToSynchronize mark the event as synced, so
        /// it is not offered again.
        /// </summary>
        public List<ObjectEvent> MapTrackingEventsIntoMessages(List<Event> trackingEvents)
        {
            return MapEventsToSynchronize<ObjectEvent>(trackingEvents, (msg, e) =>
            {
                if (!e.Items.IsNullOrEmpty())
                {
                    msg.Items = e.Items.Select(i => i.AsItemBase(ItemDescriptorService)).ToArray();
                }
                else
                {
                    msg.Items = Array.Empty<ItemBase>();
                }

                // The event type is compared with the enum names ignoring case and culture.
                if (e.EventType.Equals(nameof(EventTypes.ItemsProductionNotificationEvent), StringComparison.InvariantCultureIgnoreCase)
                    || e.EventType.Equals(nameof(EventTypes.ProductionVerificationEvent), StringComparison.InvariantCultureIgnoreCase))
                {
                    return msg.Event != null &&!e.IsInternal;
                }

                return msg.Event != null && msg.Items != null && msg.Items.Any() && !e.IsInternal;
            });
        }

        /// <summary>
        /// Loads property, business-entity and document-link rows for all events' documents in one
        /// query per table, then maps events oldest first by EventDateTimeUtc. finalizeEventMapping
        /// can complete the message and returns whether to keep it; a rejected event is written as
        /// synced right away.
        /// </summary>
        public List<TEvent> MapEventsToSynchronize<TEvent>(IEnumerable<Event> events, Func<TEvent, Event, bool> finalizeEventMapping) where TEvent : ScanEvent, new()
        {
            var eventMessages = new List<TEvent>();
            // Mapped once for the whole batch; when no tracking location exists, the empty entity
            // supplies each event's SystemCode.
            var trackingLocation = FindTrackingLocation().Map<TransmissionBusinessEntity>();

            var docIds = events.Select(e => e.DocumentId).ToList();
            var docProperties = Database.Table<DocumentProperty>().Where(dp => docIds.Contains(dp.DocumentId))
                .ToList();
            var d2bes = Database.Table<DocumentToBusinessEntity>().Where(dp => docIds.Contains(dp.DocumentId))
                .ToList();
            var d2ds = Database.Table<DocumentToDocument>().Where(dp => docIds.Contains(dp.DocumentId))
                .ToList();

            // Entities are keyed by Id, and the relation name is the enum name of the entity's
            // type; a type id with no enum member becomes its number as text.
            var allBeIds = d2bes.Select(d2be => d2be.BusinessEntityId).Distinct().ToList();
            var allBusinessEntityRelations = Database.GetAllWithChildren<BusinessEntity>(be => allBeIds.Contains(be.Id), false)
                .ToDictionary(be => be.Id, be => new BusinessEntityRelation
                {
                    Relation = ((BusinessEntityTypes)be.BusinessEntityTypeId).ToString(),
                    BusinessEntity = be.Map<TransmissionBusinessEntity>()
                });

            
            foreach (var eventToSync in events.OrderBy(e => e.EventDateTimeUtc))
            {
                var document = eventToSync.Document;

                // Skipped events are not marked as sent, so they stay unsynced and are returned
                // again by the next GetTrackingEvents call.
                if (document == null)
                {
                    logger.LogWarning($"LocalStorage:MapEventsToSynchronize MapEventsToSynchronize: an event is skipped because it has no document ! EventId: {eventToSync.Id} - {eventToSync.EventUid}");
                    continue;
                }

                // The references are the document's linked documents plus its dispatch advice and
                // preparation document ids, when set.
                var referencedDocumentIds = d2ds.Where(d => d.DocumentId == document.Id).Select(d => d.LinkedDocumentId).ToList();

                if (document.DispatchAdviceId.HasValue)
                {
                    referencedDocumentIds.Add(document.DispatchAdviceId.Value);
                }
                if (document.EventPreparationDocumentId.HasValue)
                {
                    referencedDocumentIds.Add(document.EventPreparationDocumentId.Value);
                }

                // LoadReferencedDocument drops documents flagged as order info, and
                // LoadRelatedOrderInfoDocument keeps only those, so each id ends up in at most one
                // of the two lists. Distinct stops the same id from being loaded twice.
                var docReferences = referencedDocumentIds.Distinct().Select(dId => LoadReferencedDocument(dId)).Where(d => d != null).ToList();

                var orderInfoReferences = referencedDocumentIds.Distinct().Select(dri => LoadRelatedOrderInfoDocument(dri)).Where(d => d != null).ToList();

                // Throwing here aborts the whole batch, but events already marked as sent earlier
                // in the loop stay marked.
                if (orderInfoReferences.Count > 1)
                {
                    throw new Exception("should have only one related local created OrderInfo document");
                }

                var orderInfoReference = orderInfoReferences?.FirstOrDefault();
                var docProps = new List<Repository.Transmission.Interfaces.Objects.Properties>();

                // Properties with an empty name or value are dropped; a null property list
                // contributes nothing.
                docProps.AddRange(eventToSync.EventProperties?.Where(dp => !string.IsNullOrEmpty(dp.Value) && !string.IsNullOrEmpty(dp.Name))
                    .Select(dp => new Repository.Transmission.Interfaces.Objects.Properties
                    {
                        Key = dp.Name,
                        Value = dp.Value
                    }) ?? new List<Repository.Transmission.Interfaces.Objects.Properties>());
                // Each message gets a fresh 32-hex-digit TransmissionUid. The event time is
                // converted from UTC to local time. Coordinates are set only when both latitude
                // and longitude exist, and they are narrowed to float.
                TEvent result = new TEvent
                {
                    Header = new Header
                    {
                        TransmissionUid = Guid.NewGuid().ToString("N"),
                    },
                    Documents = new DocumentBase[1],
                    Event = new Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Event
                    {
                        SystemCode = trackingLocation.SystemCode,
                        EventUid = eventToSync.EventUid,
                        EventType = eventToSync.EventType,
                        EventAction = Helper.DetermineEventAction(eventToSync.EventType),
                        EventDateTime = eventToSync.EventDateTimeUtc.ToLocalTime(),
                        Coordinates = (eventToSync.Latitude == null || eventToSync.Longitude == null)
                            ? null
                            : new Coordinates
                            {
                                Latitude = (float)eventToSync.Latitude.Value,
                                Longitude = (float)eventToSync.Longitude.Value,
                                Accuracy = eventToSync.Accuracy
                            },
                        UserId = eventToSync.UserId,
                        Properties = docProps.Count > 0 ? docProps.ToArray() : null
                    }
                };
                TEvent transmissionEvent = result;

                // The message always carries exactly one document, which itself holds the
                // references and any order-info document.
                transmissionEvent.Documents[0] = CreateMessageDocument(docProperties, document, docReferences, orderInfoReference);

                // Every linked business entity must have been loaded into the dictionary, or the
                // indexer throws KeyNotFoundException.
                transmissionEvent.BusinessEntities = d2bes
                    .Where(d2be => d2be.DocumentId == document.Id)
                    .Select(d2be => allBusinessEntityRelations[d2be.BusinessEntityId])
                    .ToArray();
                // The callback runs after the documents and business entities are set, so it can
                // inspect or complete the whole message.
                if (!finalizeEventMapping.Invoke(transmissionEvent, eventToSync))
                {
                    MarkEventAsSent(eventToSync.EventUid);
                    continue;
                }
                eventMessages.Add(transmissionEvent);
            }

            return eventMessages;
        }

        /// <summary>
        /// Returns null for a missing id, a missing document, or a document flagged as order info;
        /// otherwise a lightweight reference whose stock owner code comes from its first StockOwner
        /// entity, or null when it has none.
        /// </summary>
        private DocumentReference LoadReferencedDocument(long? documentReferenceId)
        {
            if (!documentReferenceId.HasValue)
            {
                return null;
            }

            var relatedDoc = Database.GetWithChildren<Document>(documentReferenceId.Value);
            if (relatedDoc ==null)
            {
                return null;
            }

            if ((relatedDoc.Flags & (int)DocumentFlags.ReferencedOrderInfo) == (int)DocumentFlags.ReferencedOrderInfo)
            {
                return null;
            }

            return new DocumentReference
            {
                SystemCode = relatedDoc.SystemCode,
                StockOwnerCode = relatedDoc.BusinessEntities.FirstOrDefault(be => be.BusinessEntityTypeId == (int)BusinessEntityTypes.StockOwner)?.Code,

                DocumentType = relatedDoc.DocumentType,
                DocumentNumber = relatedDoc.DocumentNumber,
                DocumentUid = relatedDoc.DocumentUid,
                CreationDateTime = relatedDoc.CreationDateTimeUtc.ToLocalTime(),
            };
        }

        /// <summary>
        /// Handles only documents flagged as order info and copies their quantity lines. A product
        /// code is kept only if it appears in the cached Products list and becomes "Unknown"
        /// otherwise. DocumentDateTime stays in UTC here, while the reference and message dates are
        /// converted to local time.
        /// </summary>
        private TransmissionDocument LoadRelatedOrderInfoDocument(long? documentRelatedId)
        {
            if (!documentRelatedId.HasValue)
            {
                return null;
            }

            var relatedDoc = Database.GetWithChildren<Document>(documentRelatedId.Value);

            if (relatedDoc == null)
            {
                return null;
            }

            if ((relatedDoc.Flags & (int)DocumentFlags.ReferencedOrderInfo) == (int)DocumentFlags.ReferencedOrderInfo)
            {
                return new TransmissionDocument
                {
                    SystemCode = relatedDoc.SystemCode,
                    DocumentType = relatedDoc.DocumentType,
                    DocumentNumber = relatedDoc.DocumentNumber,
                    DocumentDateTime = relatedDoc.CreationDateTimeUtc,
                    DocumentFlags = relatedDoc.Flags,
                    DocumentUid = relatedDoc.DocumentUid,
                    Products = relatedDoc.DocumentQuantities?.Select(dq => new QuantityElement
                    {
                        ProductCode = Products.FirstOrDefault(p => p.ProductCode == dq.ProductCode)?.ProductCode ?? "Unknown",
                        Quantity = (decimal)dq.OrderedQuantity,
                    }).ToArray()
                };
            }

            return null;
        }

        /// <summary>
        /// Related documents list the references first and then the order-info document. An empty
        /// related list, empty properties and an empty Reference are all sent as null rather than
        /// empty values.
        /// </summary>
        private TransmissionDocument CreateMessageDocument(List<DocumentProperty> allDocumentproperties, Model.Document document, List<DocumentReference> documentReferences, TransmissionDocument relatedLocalCreatedOrderInfoDocument)
        {
            var docProperties = allDocumentproperties.Where(dp => dp.DocumentId == document.Id)?.Select(dpp => new Repository.Transmission.Interfaces.Objects.Properties { Key = dpp.Name, Value = dpp.Value}).ToList();

            var docReferences = documentReferences ?? new List<DocumentReference>();

            var allDocuments = new List<DocumentBase>();
            allDocuments.AddRange(docReferences);
            if (relatedLocalCreatedOrderInfoDocument != null)
            {
                allDocuments.Add(relatedLocalCreatedOrderInfoDocument);
            }

            return new TransmissionDocument
            {
                DocumentNumber = document.DocumentNumber,
                DocumentUid = document.DocumentUid,
                Reference = !string.IsNullOrEmpty(document.Reference) ? document.Reference : null,
                DocumentType = document.DocumentType,
                DocumentDateTime = document.CreationDateTimeUtc.ToLocalTime(),
                SystemCode = document.SystemCode,
                RelatedDocuments = allDocuments.Count > 0 ? allDocuments.ToArray() : null,
                Properties = docProperties.Any() ? docProperties.ToArray(): null
            };
        }

        /// <summary>
        /// Only removes links where this document is the target; links from it to other documents
        /// are untouched.
        /// </summary>
        public void DeleteLinkedDocumentConnection(Document linkedDocument)
        {
            if (linkedDocument == null)
            {
                return;
            }
            Database.Execute("DELETE FROM DocumentToDocument WHERE LinkedDocumentId = ? ",  linkedDocument.Id);
        }

        #region LocalStorage Cleanup

        /// <summary>
        /// Closes the shared connection, so any other object created with it, including the
        /// aggregation store, can no longer use it.
        /// </summary>
        public void Dispose()
        {
            Database.Close();
        }


        #endregion

        /// <summary>
        /// Static, so it works on a bare connection. It moves the first device row's
        /// LastSynchronizationDate to one year before the current local time, and with
        /// includeProducts it also clears LastServerProductDate. Without a device row it does
        /// nothing.
        /// </summary>
        public static void ForceSynchronization(SQLiteConnection dbConnection, bool includeProducts = false)
        {
            var device = dbConnection.Table<Device>().FirstOrDefault();
            if (device == null)
            {
                return;
            }
            device.LastSynchronizationDate = DateTime.Now.AddYears(-1);
            if (includeProducts)
            {
                device.LastServerProductDate = null;
            }
            dbConnection.Update(device);
        }

        /// <summary>
        /// Never returns null: without a device row it hands back a new, unsaved Device.
        /// </summary>
        public Device FindDevice()
        {
            return Database.Table<Device>().FirstOrDefault() ?? new Device();
        }

        /// <summary>
        /// Duplicate setting names make ToDictionary throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> GetDeviceSettings()
        {
            return Database.Table<Model.DeviceSetting>().ToDictionary(s => s.Name, s => s.Value);
        }

        /// <summary>
        /// For unsynced documents, each run of characters outside letters, digits, '/', '_', space,
        /// parentheses and '-' becomes a single '-'. For example, "AB#12$%3" becomes "AB-12-3". Any
        /// exception is logged and swallowed, and documents updated before it keep their new
        /// numbers.
        /// </summary>
        public void PatchDocumentNumber()
        {
            try
            {
                var documents = Database.Table<Document>().Where(d => !d.IsSynchronized).ToList();
                foreach (var document in documents)
                {
                    var result = Regex.Match(document.DocumentNumber, @"^[/A-Za-z0-9_ ()-]*$");
                    if (!result.Success)
                    {
                        document.DocumentNumber = Regex.Replace(document.DocumentNumber, @"[^/A-Za-z0-9_ ()-]+", "-");
                        Database.Update(document);
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, $"PatchDocumentNumber failed!");
            }
        }

        /// <summary>
        /// A null id returns null without a query; withChildren loads relations recursively.
        /// </summary>
        public Document FindDocument(long? documentId, bool withChildren = false)
        {
            Document doc = null;
            if (!documentId.HasValue)
                return doc;
            doc = Database.Find<Document>(d => d.Id == documentId.Value);
            if (doc != null && withChildren)
            {
                Database.GetChildren(doc, true);
            }

            return doc;
        }

        /// <summary>
        /// Removes properties and business-entity links, then the document with recursive cascade,
        /// then links pointing at it. Only the first local event's item links and properties are
        /// removed; LocalEvents is only filled when the document was loaded with children, and
        /// otherwise that step is skipped.
        /// </summary>
        public void DeleteFullDocument(Document document)
        {
            if (document == null)
            {
                return;
            }

            DeleteDocumentProperties(document.Id);
            DeleteDocumentToBusinessEntities(document.Id);
            Database.Delete(document, true);
            DeleteLinkedDocumentConnection(document);

            if (document.LocalEvents?.Count > 0)
            {
                var eventId = document.LocalEvents[0].Id;
                Database.Execute("delete from [ItemToEvent] where [EventId] = ?", eventId);
                DeleteEventProperties(eventId);
            }
        }

        /// <summary>
        /// Selects unsynced invoice, delivery and payment receipt documents that have every bit of
        /// the sendable flag set, with their children loaded one level deep.
        /// </summary>
        public List<Document> FindDocumentsToSynchronize()
        {
            string deliveryDoc = DocumentTypes.Delivery.ToString();
            string invoiceDoc = DocumentTypes.Invoice.ToString();
            string paymentReceiptDoc = DocumentTypes.PaymentReceipt.ToString();

            return Database.GetAllWithChildren<Model.Document>(d => !d.IsSynchronized && (d.Flags & (int)DocumentFlags.ObjectEventDocumentSendable) == (int)DocumentFlags.ObjectEventDocumentSendable &&
               (d.DocumentType == invoiceDoc || d.DocumentType == deliveryDoc || d.DocumentType == paymentReceiptDoc), false);
        }

        /// <summary>
        /// A null document is ignored; only IsSynchronized is updated, and the row is matched by
        /// Id.
        /// </summary>
        public void MarkDocumentAsSent(Document sourceDocToSync)
        {
            if (sourceDocToSync == null)
            {
                return;
            }

            Database.Execute("UPDATE [Documents] SET [IsSynchronized] = 1 WHERE [Id] = ?", sourceDocToSync.Id);
        }
        /// <summary>
        /// For the document of the event with this uid, it finds linked documents flagged as order
        /// info. Documents the user did not create are deleted with all their rows, and
        /// user-created ones are marked as synchronized and kept.
        /// </summary>
        public void ProcessLocalCreatedOrderInfoDocuments(string eventUId)
        {
            const string sqlQuery =
                @"SELECT d2.* FROM [Documents] d JOIN [Events] e on d.Id = e.DocumentId JOIN [DocumentToDocument] dd on d.Id = dd.DocumentId JOIN [Documents] d2 on dd.LinkedDocumentId = d2.Id WHERE e.EventUid =  ? And (d2.Flags & ?) = ?";

            // The flag is bound twice, once as the mask and once as the expected value, so all of
            // its bits must be set.
            var relatedDocs = Database.Query<Document>(sqlQuery,
                eventUId,
                (int)DocumentFlags.ReferencedOrderInfo,
                (int)DocumentFlags.ReferencedOrderInfo);
            foreach (var doc in relatedDocs)
            {
                if ((doc.PreparationFlags & (int)DocumentPreparationFlags.IsUserCreated) == 0)
                {
                    DeleteLinkedDocumentConnection(doc);
                    DeleteFullDocument(doc);
                }
                else
                {
                    MarkDocumentAsSent(doc);
                }
            }
        }



        /// <summary>
        /// Returns invoices and payment receipts created after the cutoff, oldest first. For
        /// example, 30 keeps documents newer than 30 days before now; 0 or a negative value moves
        /// the cutoff to now or later, so the result is empty.
        /// </summary>
        public List<Document> GetTransactionalDocumentsToMigrate(int retentionDays)
        {
            var retentionDate = DateTimeOffset.UtcNow.AddDays(-1 * retentionDays);
            string invoiceType = DocumentTypes.Invoice.ToString();
            string paymentReceiptType = DocumentTypes.PaymentReceipt.ToString();

            return Database.Table<Document>()
                .Where(d => (d.DocumentType == invoiceType || d.DocumentType == paymentReceiptType) && d.CreationDateTimeUtc > retentionDate)
                .OrderBy(d => d.CreationDateTimeUtc).ToList();

        }

        public List<DocumentProperty> GetDocumentProperties(long documentId)
        {
            return Database.Table<DocumentProperty>().Where(dp => dp.DocumentId == documentId).ToList();
        }

        /// <summary>
        /// Business entities linked to the document through DocumentToBusinessEntity, with one
        /// entry per link.
        /// </summary>
        public List<BusinessEntity> GetDocumentBusinessEntities(long documentId)
        {
            return Database.Table<DocumentToBusinessEntity>().Join(Database.Table<BusinessEntity>(), dtb => dtb.BusinessEntityId, b => b.Id,
                    (dtb, b) => new { dtb, b })
                .Where(a => a.dtb.DocumentId == documentId).Select(a => a.b).ToList();
        }

        /// <summary>
        /// Follows links outward: returns the documents this document points to through
        /// LinkedDocumentId.
        /// </summary>
        public List<Document> GetDependantDocument(long documentId)
        {
            return Database.Table<DocumentToDocument>().Join(Database.Table<Document>(), dtd => dtd.LinkedDocumentId, d => d.Id,
                    (dtd, d) => new { dtd, d })
                .Where(a => a.dtd.DocumentId == documentId).Select(a => a.d).ToList();
        }

        /// <summary>
        /// Matches by EventUid, so every event row with that uid is updated.
        /// </summary>
        public void MarkEventAsSent(string eventUid)
        {
            Database.Execute("UPDATE [Events] SET [SyncState] = ? WHERE [EventUid] = ?", SynchronizationState.Synced,
                eventUid);
        }

        /// <summary>
        /// Returns the table query itself, so each enumeration runs a fresh query against the
        /// database.
        /// </summary>
        public IEnumerable<Feature> FindFeatures()
        {
            return Database.Table<Feature>();
        }
        /// <summary>
        /// Loaded on first read of Products; nothing in this class reloads or clears it afterwards.
        /// </summary>
        private List<Product> _products;
        public List<Product> Products
        {
            get
            {
                if (_products is null)
                    _products = FindAllProducts();
                return _products;
            }
        }

        public List<Product> FindAllProducts()
        {
            return Database.Table<Product>().ToList();
        }
    }
}
