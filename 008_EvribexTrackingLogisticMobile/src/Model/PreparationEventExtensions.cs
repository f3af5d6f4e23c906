/*
 * Writes incoming preparation events and their documents into a local Realm database, creating or
 * updating document, event, item, quantity, property and business-entity records. The public
 * StorePreparationEvents wraps the private StoreTransmissionDocuments, logging and rethrowing any
 * exception, so processing stops at the first failing message. For each message the document is
 * found through its event or built fresh, and its state is set from the event flags. Then either
 * the event is upserted or, when the message has no event, the document is upserted and its local
 * events are removed. RecalculateDocumentFlags then recomputes the fully-tracked and over-tracked
 * state of delivery notes from locally scanned items. Realm.Add needs an open write transaction,
 * which the caller must supply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using Realms;
using Serilog;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public static class PreparationEventExtensions
    {
        /// <summary>
        /// Messages are processed in list order; an exception from any of them is logged and
        /// rethrown, so the messages after it are not stored.
        /// </summary>
        public static void StorePreparationEvents(this Realm realm, List<PreparationEvent> events, int trackingLocationId)
        {
            try
            {
                StoreTransmissionDocuments( realm, events, trackingLocationId);
            }
            catch (Exception e)
            {
                Log.Error(e, "StorePreparationEvents Error");
                throw;
            }
        }

        private static void StoreTransmissionDocuments(Realm realm, List<PreparationEvent> events, int trackingLocationId)
        {
            // Item type descriptors are loaded once into memory, so the per-item descriptor lookup
            // further down does not query Realm for each scanned item.
            List<RItemTypeDescriptor> itemTypeDescriptors = realm.All<RItemTypeDescriptor>().ToList();
            foreach (PreparationEvent transmissionMessage in events)
            {
                REvent eventToUpdate = null;
                RDocument documentToUpdate = null;
                // Only the first document of the message is used. A null Documents list throws
                // ArgumentNullException, an empty one throws on the index, and a document of
                // another type fails the cast; all of these reach the logging catch.
                Repository.Transmission.Interfaces.Objects.Document document = (Repository.Transmission.Interfaces.Objects.Document)(transmissionMessage.Documents?[0] ??
                                    throw new ArgumentNullException());

                if (transmissionMessage.Event != null)
                {
                    // Without an event UID, the existing event is matched by its document's UID
                    // instead, taking the first hit; with a UID, the match ignores case.
                    if(string.IsNullOrEmpty(transmissionMessage.Event.EventUid))
                    {
                        eventToUpdate = realm.All<REvent>().Filter("Document.DocumentUid == $0", document.DocumentUid).FirstOrDefault();
                    }else
                    {
                        eventToUpdate = realm.All<REvent>().FirstOrDefault(e => e.EventUid.Equals(transmissionMessage.Event.EventUid, StringComparison.OrdinalIgnoreCase));
                    }
                     

                    if (eventToUpdate != null)
                    {
                        // A matched event brings its stored document along, so the fields below
                        // update that record rather than a new one.
                        documentToUpdate = eventToUpdate.Document;
                    }
                }

                // A new RDocument is built when the message has no event, no stored event matches,
                // or the matched event has no document. Key fields are set only here, so an
                // existing document keeps its stored number, type, UID and date.
                if (documentToUpdate == null)
                {
                    documentToUpdate = new RDocument
                    {
                        DocumentNumber = document.DocumentNumber,
                        DocumentType = document.DocumentType,
                        DocumentUid = document.DocumentUid,
                        SystemCode = document.SystemCode,
                        CreationDateTimeUtc = document.DocumentDateTime
                    };
                }

                // SavedByMobile is always added, so every event created below gets Finalized set
                // to false.
                EventFlags eventFlags = (EventFlags)transmissionMessage.EventFlags;
                eventFlags |= EventFlags.SavedByMobile;

                // For delivery notes, this value may be overwritten by RecalculateDocumentFlags,
                // which compares ordered and locally tracked quantities.
                documentToUpdate.FullyTracked =
                    eventFlags.HasFlag(EventFlags.CompletedByUser) || eventFlags.HasFlag(EventFlags.FullyTracked);
                documentToUpdate.EventPreparation = true;
                documentToUpdate.OverTracked = eventFlags.HasFlag(EventFlags.OverTracked);
                // A cancellation date of any value marks the order as cancelled, and the flag is
                // cleared when the date is absent.
                documentToUpdate.OrderInfoCancelled = document.CancellationDateTime.HasValue;
                documentToUpdate.DispatchAdviceTrack = eventFlags.HasFlag(EventFlags.DispatchAdviceTracking);
                documentToUpdate.CreatedOnMobile = eventFlags.HasFlag(EventFlags.FromMobile) ||
                    ((DocumentFlags)document.DocumentFlags).HasFlag(DocumentFlags.M1_CUSTOM_DOCUMENT);
                documentToUpdate.IsSynchronized = true;


                // Properties are replaced, not merged, so the stored set becomes exactly the
                // message's set.
                documentToUpdate.Properties.Clear();
                documentToUpdate.Properties.AddRange(document.Properties.Select(dp => new RProperty
                {
                    Name = dp.Key,
                    Value = dp.Value
                }).ToList());
              

                // When the message has no product list, the stored quantities are kept unchanged.
                if (document.Products != null)
                {
                    // Lines are merged by product code, with a null code grouped as "Unknown".
                    // Example: two lines for code A with quantities 5 and 3, tracked 2 and 1,
                    // become one quantity with ordered 8, tracked 3 and the first line's comment.
                    // The cast throws for any product that is not a QuantityElementWithTracking.
                    // The query is lazy and runs only when AddRange enumerates it, after the old
                    // quantities are cleared.
                    IEnumerable<RDocQuantity> updatedQuantities = document.Products
                        .Select(qe => new {qe, mqe = (QuantityElementWithTracking)qe})
                        .GroupBy(a => a.mqe.ProductCode ?? "Unknown", a => a.mqe)
                        .Select(gdq => new RDocQuantity
                        {
                            OrderedQuantity = gdq.Sum(dq => dq.Quantity),
                            TrackedQuantity = gdq.Sum(dq => dq.TrackedQuantity),
                            ProductCode = gdq.Key,
                            Comment = gdq.FirstOrDefault()?.Comment
                        });
                    documentToUpdate.Quantities.Clear();
                    documentToUpdate.Quantities.AddRange(updatedQuantities);
                }

                if (transmissionMessage.BusinessEntities != null)
                {
                    // Business entity keys are parsed as integer IDs. Keys that are not numbers,
                    // that are zero, or that are unknown to the local Realm are dropped, so the
                    // stored list refers only to entities already present.
                    var updatedBusinessEntities = transmissionMessage.BusinessEntities.Select(be => be.BusinessEntity)
                        .Cast<BusinessEntityKey>()
                        .Select(be =>
                        {
                            int beId;
                            return !int.TryParse(be.Key, out beId) ? 0 : beId;
                        })
                        .Where(beId => beId != 0)
                        .Select(beId => realm.Find<RBusinessEntity>(beId))
                        .Where(b => b != null);
                    documentToUpdate.BusinessEntities.Clear();
                    documentToUpdate.BusinessEntities.AddRange(updatedBusinessEntities);
                }

                // Related documents are linked only when they already exist locally. Unlike the
                // collections above, this list is appended to without being cleared first.
                if (document.RelatedDocuments != null)
                {
                    foreach (Repository.Transmission.Interfaces.Objects.Document relatedDoc in document.RelatedDocuments.OfType<Repository.Transmission.Interfaces.Objects.Document>())
                    {
                        RDocument existingRelatedDoc = realm.FindDocument(relatedDoc.DocumentNumber,
                            relatedDoc.DocumentType,
                            relatedDoc.SystemCode, relatedDoc.DocumentDateTime);
                        if (existingRelatedDoc != null)
                        {
                            documentToUpdate.RelatedDocuments.Add(existingRelatedDoc);
                        }
                    }
                }

                if (transmissionMessage.Event != null)
                {
                    // A new event is built only when none matched. A matched event keeps its
                    // stored type, UID, coordinates, user and state flags; only its date, items
                    // and properties are refreshed below. A missing UID gets a new key derived
                    // from the tracking location ID.
                    if (eventToUpdate == null)
                    {
                        eventToUpdate = new REvent
                        {
                            Document = documentToUpdate,
                            EventType = transmissionMessage.Event.EventType ??
                                        "Unknown",
                            EventUid = string.IsNullOrEmpty(transmissionMessage.Event.EventUid)
                                       ? trackingLocationId.NewTlPrefixedKey() : transmissionMessage.Event.EventUid,
                            Latitude = transmissionMessage.Event.Coordinates?.Latitude,
                            Longitude = transmissionMessage.Event.Coordinates?.Longitude,
                            Accuracy = transmissionMessage.Event.Coordinates?.Accuracy,
                            UserId = transmissionMessage.Event.UserId,
                            LastUpdateDate = DateTimeOffset.UtcNow,
                            PartiallyTracked = eventFlags.HasFlag(EventFlags.PartiallyTracked),
                            Finalized = !eventFlags.HasFlag(EventFlags.SavedByMobile),
                            EventPreparation = true,
                            DispatchAdviceTrack = eventFlags.HasFlag(EventFlags.DispatchAdviceTracking),
                            ProductTrack = eventFlags.HasFlag(EventFlags.ProductTracking),
                            SyncState = SyncState.LocallyTracked
                        };
                    }

                    // The event time is normalised to UTC on every pass, for new and existing
                    // events alike.
                    eventToUpdate.EventDateTimeUtc = transmissionMessage.Event.EventDateTime.ToUniversalTime();
                
                    // Items with no code are skipped. Single throws if no descriptor, or more than
                    // one, has the item's type ID. When FromItemType gives null, the raw code is
                    // the key. An item already stored under that key is reused as is, so its other
                    // fields are not refreshed. OriginalItemCode is kept only when it differs from
                    // the key.
                    IEnumerable<RItem> updatedPackageTrack = transmissionMessage.TrackedItems.Cast<ScannerSynchronizationItem>()
                        .Where(i => i.ItemCode != null)
                        .Select(i =>
                        {
                            string fullItemCode = MinimalSerializedCode.FromItemType(i.ItemCode,
                                                      itemTypeDescriptors.Single(itd => itd.ItemTypeId == i.ItemTypeId)
                                                          .Name) ??
                                                  i.ItemCode;
                            RItem existingItem = realm.Find<RItem>(fullItemCode);
                            if (existingItem == null)
                            {
                                existingItem = new RItem
                                {
                                    ItemCode = fullItemCode,
                                    OriginalItemCode = i.ItemCode == fullItemCode ? null : i.ItemCode,
                                    ItemTypeId = i.ItemTypeId,
                                    Quantity = i.Quantity,
                                    ProductBarcode = i.Gtin ?? string.Empty,
                                    ProductCode = i.ProductCode ?? "Unknown",
                                    ProductDescription = i.ProductDescription ?? string.Empty,
                                    ProductUnitType = i.ProductUnitType ?? string.Empty,
                                    ProductBarcodeVariant = i.ProductBarcodeVariant ?? string.Empty,
                                    ProductNbUnits = i.ProductNbUnits
                                };
                            }

                            return existingItem;
                        });
                    // Items and properties are cleared before refilling, so the event ends up with
                    // exactly this message's items and properties.
                    eventToUpdate.Items.Clear();
                    eventToUpdate.Items.AddRange(updatedPackageTrack);
                    eventToUpdate.Properties.Clear();
                    eventToUpdate.Properties.AddRange( transmissionMessage.Event.Properties.EmptyIfNull().Select(ep => new RProperty
                    {
                        Name = ep.Key,
                        Value = ep.Value
                    }));
                }

                // With an event, upserting the event also stores its linked document; the second
                // argument makes Add update an object with the same primary key instead of
                // throwing.
                if (eventToUpdate != null)
                {
                    realm.Add(eventToUpdate, true);
                    RecalculateDocumentFlags(realm, eventToUpdate.Document, eventToUpdate);
                }
                else
                {
                    // Without an event, the document is upserted and each of its local events is
                    // removed through RemoveCascade.
                    realm.Add(documentToUpdate, true);
                    foreach (var ev in documentToUpdate.LocalEvents)
                    {
                        realm.RemoveCascade(ev, true);
                    }

                    // For a custom document, locally tracked events on documents that list it as a
                    // related document are removed as well; events in other sync states are kept.
                    if ((document.DocumentFlags & (int)DocumentFlags.M1_CUSTOM_DOCUMENT) ==
                        (int)DocumentFlags.M1_CUSTOM_DOCUMENT)
                    {
                        foreach (var ev in realm.All<REvent>()
                            .Filter("SUBQUERY(Document.RelatedDocuments, $document, $document.DocumentUid == $0).@count > 0",
                                    documentToUpdate.DocumentUid))
                        {
                            if (ev.SyncState == SyncState.LocallyTracked)
                            {
                                realm.RemoveCascade(ev, true);
                            }
                        }
                    }
                    // No event is passed here, so the recalculation uses only the locally scanned
                    // items and no event items.
                    RecalculateDocumentFlags(realm, documentToUpdate, null);
                }
            }
        }

        /// <summary>
        /// Recomputes FullyTracked and OverTracked of a delivery note from locally scanned items,
        /// matched to the ordered quantities by product code or by an alternate code. Other
        /// document types, a null document, and a note with no local scans leave the flags
        /// unchanged.
        /// </summary>
        private static void RecalculateDocumentFlags(Realm realm, RDocument dbDocument, REvent dbEvent)
        {
            if (dbDocument?.DocumentType != "DeliveryNote")
                return;

            IEnumerable<RItem> locallyScannedItems =
                realm.FindTrackedItemByDeliveryNote(dbDocument.DocumentUid, dbEvent?.EventDateTimeUtc, false);

            if (locallyScannedItems == null || locallyScannedItems.Count() == 0)
                    return;

            // Event items whose code is not among the local scans are added, so an item found both
            // ways is counted once. With no event this is null, and only the local scans count.
            IEnumerable<RItem> existingItems = dbEvent?.Items
                .ToList()
                .Where(i =>
                    !locallyScannedItems.Any(c => c.ItemCode.Equals(i.ItemCode)));

            IEnumerable<RItem> tempTotal = existingItems != null
                ? locallyScannedItems.Union(existingItems)
                : locallyScannedItems;

            List<RItem> allItems = new List<RItem>();
            // An item that IsLastParent reports as a last parent is replaced by its aggregated
            // children, so units are counted on the children and not on the parent as well.
            foreach (var item in tempTotal)
            {
                if (item.IsLastParent())
                {
                    List<RItem> aggItems = item.AggregatedChildren.ToList();
                    allItems.AddRange(aggItems);
                    continue;
                }
                allItems.Add(item);
            }

            // Ordered and tracked quantities are summed per product code. Each row carries the
            // alternate codes mapped to that code, with the master code compared ignoring case.
            List<ProductQuantity> documentQuantities = dbDocument.Quantities
                .GroupBy(dq => dq.ProductCode)
                .Select(grp => new ProductQuantity
                {
                    ProductCode = grp.Key,
                    Ordered = grp.Sum(dq => dq.OrderedQuantity),
                    Tracked = grp.Sum(dq => dq.TrackedQuantity),
                    AlternateProductCodes = realm.All<RProductMapping>()
                        .Where(pm => pm.MasterProductCode.Equals(grp.Key, StringComparison.OrdinalIgnoreCase))
                        .ToList()
                        .Select(pm => pm.AlternateProductCode)
                        .ToList()
                })
                .ToList();

            // Scanned units are summed per product code; Ordered stays zero because scans carry no
            // order quantity.
            List<ProductQuantity> packageQuantities = allItems
                .GroupBy(dq => dq.ProductCode)
                .Select(grp => new ProductQuantity
                {
                    ProductCode = grp.Key,
                    Ordered = decimal.Zero,
                    Tracked = grp.Sum(dq => dq.ProductNbUnits)
                })
                .ToList();

            List<ProductQuantity> locallyTrackedQuantities = new List<ProductQuantity>();
            try
            {
                // Each scanned code is credited to the document row with the same code, or else to
                // the first row listing it as an alternate, summing under the document's code.
                // Example: scans of A with 4 units and of its alternate A2 with 2 units become one
                // entry, A tracked 6. Codes matching no row keep their own code.
                foreach (var locallyTracked in packageQuantities)
                {
                    var docQuantity = documentQuantities.FirstOrDefault(t => t.ProductCode == locallyTracked.ProductCode) ??
                                      documentQuantities.FirstOrDefault(pq => pq.AlternateProductCodes?.Contains(locallyTracked.ProductCode) == true);

                    if (docQuantity != null)
                    {
                        var docVerified =
                            locallyTrackedQuantities.FirstOrDefault(tq => tq.ProductCode == docQuantity.ProductCode);
                        if (docVerified == null)
                        {
                            locallyTrackedQuantities.Add(new ProductQuantity
                            {
                                ProductCode = docQuantity.ProductCode,
                                Tracked = locallyTracked.Tracked,
                                Ordered = decimal.Zero
                            });
                        }
                        else docVerified.Tracked += locallyTracked.Tracked;
                    }
                    else
                    {
                        locallyTrackedQuantities.Add(new ProductQuantity
                        {
                            ProductCode = locallyTracked.ProductCode,
                            Tracked = locallyTracked.Tracked,
                            Ordered = decimal.Zero
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "RecalculateDocumentFlags Error");
                // On failure, the unmapped package quantities are used, so alternate codes are
                // then not folded into their master rows.
                locallyTrackedQuantities = packageQuantities;
            }


            List<string> montageDocuments = new List<string>();
            foreach (var locallyTracked in locallyTrackedQuantities)
            {
                var docQuantity = documentQuantities.FirstOrDefault(t => t.ProductCode == locallyTracked.ProductCode) ??
                                  documentQuantities.FirstOrDefault(pq => pq.AlternateProductCodes?.Contains(locallyTracked.ProductCode) == true);
                if (docQuantity != null)
                {
                    // The local count replaces the document row's tracked value instead of adding
                    // to it. Example: ordered 10, stored tracked 4 and local scans of 6 give
                    // tracked 6. Only these in-memory rows change; the stored RDocQuantity values
                    // are not written.
                    docQuantity.Tracked = locallyTracked.Tracked;
                    continue;
                }

                montageDocuments.Add(locallyTracked.ProductCode);
            }

            // Products that were scanned but are not on the document become extra rows with
            // ordered zero, because every package quantity has Ordered zero. Any such row later
            // marks the note as over-tracked.
            foreach (string productCode in montageDocuments)
            {
                documentQuantities.Add(new ProductQuantity
                {
                    ProductCode = productCode,
                    Ordered = packageQuantities.FirstOrDefault(t => t.ProductCode == productCode)?.Ordered ??
                              decimal.Zero,
                    Tracked = packageQuantities.FirstOrDefault(t => t.ProductCode == productCode)?.Tracked ??
                              decimal.Zero
                });
            }

            // When every row is covered, FullyTracked is set. Otherwise it is cleared only if
            // something was tracked, since in this branch some row is always still short. With
            // nothing tracked, the earlier value from the event flags stays.
            if (documentQuantities.All(dq => dq.Ordered <= dq.Tracked))
            {
                dbDocument.FullyTracked = true;
            }
            else if (documentQuantities.Any(dq => dq.Tracked > decimal.Zero))
            {
                if (documentQuantities.Any(dq => dq.Ordered > dq.Tracked))
                {
                    dbDocument.FullyTracked = false;
                }
            }

            // OverTracked is only ever set here, never cleared, so a true value set earlier from
            // the flags stays true.
            if (documentQuantities.Any(dq => dq.Ordered < dq.Tracked))
            {
                dbDocument.OverTracked = true;
            }
        }

        /// <summary>
        /// In-memory quantity row, used only by the recalculation to compare ordered and tracked
        /// units per product.
        /// </summary>
        private class ProductQuantity
        {
            public string ProductCode { get; set; }
            public decimal Ordered { get; set; }
            public decimal Tracked { get; set; }
            public List<string> AlternateProductCodes { get; set; } //alternative product codes which can be also scanned and tracked for this quantity element
        }
    }
}
