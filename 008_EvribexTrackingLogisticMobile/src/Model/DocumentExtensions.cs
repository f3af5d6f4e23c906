/*
 * Extension methods over the local Realm store for documents: they parse type names to the
 * DocumentTypes enum, decide whether a document is in a preparation state, look documents up by
 * number, type and scan mode, and undo a consume/produce pair. Lookups query
 * realm.All<RDocument>() and compare DocumentType as strings against enum member names, so stored
 * type strings must match those names exactly for the equality filters to hit.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Realms;
using System;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public static partial class DocumentExtensions
    {
        #region Conversions
        /// <summary>
        /// Parses case-insensitively; null or unrecognised text yields NotApplicable instead of
        /// throwing, so callers can compare the result without guarding.
        /// </summary>
        public static DocumentTypes ToDocumentType(this String documentType) => Enum.TryParse(documentType, true, out DocumentTypes type) ? type : DocumentTypes.NotApplicable;

        #endregion

        #region Document status

        /// <summary>
        /// Decides in priority order: the first local event, then the document's own flag for the
        /// three tracked types, then any same-numbered document in the store.
        /// </summary>
        public static bool IsPrepEventDocument(this RDocument doc)
        {
            if (doc == default)
                return false;

            if (doc.LocalEvents != default && doc.LocalEvents.Any())
            {
                // Only the first event is consulted, so a document whose first event is finalized
                // returns false even if later events are open preparations.
                var @event = doc.LocalEvents.First();
                return !@event.Finalized && @event.EventPreparation;
            }

            var documentType = doc.DocumentType.ToDocumentType();
            if (documentType == DocumentTypes.DispatchDocument || documentType == DocumentTypes.DeliveryNote || documentType == DocumentTypes.ReceivingProtocol)
                return doc.EventPreparation;

            // there is no preparation event in current document. Assumes the document is returned certificate.
            // check if there is a document with the same number and prepare event.

            return doc.Realm?.All<RDocument>().Where(d => d.DocumentNumber == doc.DocumentNumber).AsEnumerable()
                .SelectMany(d => d.LocalEvents, (d, e) => new { d, e })
                .Where(h => !h.e.Finalized && h.e.EventPreparation)
                .Select(h => h.d)
                .Any() ?? false;
        }

        #endregion

        /// <summary>
        /// Returns the first delivery note with this exact number that is still in preparation and
        /// neither fully nor over tracked; a null number returns null without querying.
        /// </summary>
        public static RDocument FindActiveDeliveryNote(this Realm realm, string deliveryNoteNumber, ScanModes scanMode)
        {
            if (deliveryNoteNumber == default)
                return default;

            return realm.All<RDocument>()
                .FirstOrDefault(d => d.EventPreparation && !d.FullyTracked && !d.OverTracked && d.DocumentType == nameof(DocumentTypes.DeliveryNote) && d.DocumentNumber == deliveryNoteNumber);
        }

        /// <summary>
        /// Finds the newest document other than currentDocumentUid with the same number, compared
        /// case-insensitively, that still has unsent work for this scan mode.
        /// </summary>
        public static RDocument FindPendingDocument(this Realm realm, string documentNumber, ScanModes mode, string currentDocumentUid)
        {
            if (mode.IsDocumentCreateOnlyOperation())
            {
                // In create-only modes a document counts as pending as long as the whole document
                // is unsynchronized.
                var documentType = Helper.DetermineDocumentType(mode);
                return realm.All<RDocument>()
                    .Where(d => (d.DocumentNumber != default) && d.DocumentNumber.Equals(documentNumber, StringComparison.OrdinalIgnoreCase)
                        && d.DocumentType == documentType.ToString() && !d.DocumentUid.Equals(currentDocumentUid, StringComparison.OrdinalIgnoreCase) && !d.IsSynchronized)
                    .OrderByDescending(d => d.CreationDateTimeUtc)
                    .FirstOrDefault();
            }
            else
            {
                // Other modes need an unsynced, non-preparation local event of the mode's event
                // type; that check over events runs on the result of ToListHackP1 rather than
                // inside the Realm query.
                var documentType = Helper.GetDocumentTypeByMode(mode);
                var eventType = Helper.GetEventType(mode);

                return TempHackExtensions.ToListHackP1(realm.All<RDocument>()
                    .Where(d => (d.DocumentNumber != default) && d.DocumentNumber.Equals(documentNumber, StringComparison.OrdinalIgnoreCase)
                        && d.DocumentType == documentType && !d.DocumentUid.Equals(currentDocumentUid, StringComparison.OrdinalIgnoreCase)))
                    .Where(d => d.LocalEvents.Any(e => (e.SyncState == (int)Extensions.SyncStateTypes.NotSynced) && (e.EventType == eventType) && !e.EventPreparation))
                    .OrderByDescending(d => d.CreationDateTimeUtc)
                    .FirstOrDefault();
            }
        }

        public static RDocument FindDocument(this Realm realm, string documentNumber, string documentType, string systemCode, DateTimeOffset documentDateTime)
        {
            RDocument document = default;

            // Dispatch documents match on creation year only, filtered in memory after
            // AsEnumerable; every other type needs the exact creation timestamp.
            if (documentType.Equals(DocumentTypes.DispatchDocument.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                document = realm.All<RDocument>()
                    .Where(d => d.DocumentNumber == documentNumber && d.DocumentType == documentType && d.SystemCode == systemCode)
                    .AsEnumerable()
                    .FirstOrDefault(d => d.CreationDateTimeUtc.Year == documentDateTime.Year);
            }
            else
            {
                document = realm.All<RDocument>()
                    .Where(d => d.DocumentNumber == documentNumber && d.DocumentType == documentType && d.SystemCode == systemCode && d.CreationDateTimeUtc == documentDateTime)
                    .FirstOrDefault();
            }

            return document;
        }

        /// <summary>
        /// Deletes the related document produced on the device and clears FullyTracked on the
        /// related preparation document so it can be consumed again; both changes need an open
        /// write transaction.
        /// </summary>
        public static void ReleaseConsumeDocuments(this Realm realm, RDocument workingDocument)
        {
            if (workingDocument == default)
                return;

            if (workingDocument.RelatedDocuments == default || !workingDocument.RelatedDocuments.Any())
                return;

            // SingleOrDefault throws if more than one related preparation document exists.
            var consumeDoc = workingDocument.RelatedDocuments
                .Where(x => x.DocumentUid != workingDocument.DocumentUid && x.EventPreparation)
                .SingleOrDefault();

            // A produced document qualifies only while none of its events has left the NotSynced
            // state.
            var producedDoc = workingDocument.RelatedDocuments.Where(x => x.DocumentUid != workingDocument.DocumentUid && x.CreatedOnMobile && !x.IsSynchronized && (x.LocalEvents == null || !x.LocalEvents.Any(e => e.SyncState != (int)Extensions.SyncStateTypes.NotSynced)))
                .FirstOrDefault();

            // The uids are read before the cascade removal, because a removed Realm object can no
            // longer be read.
            var consumeDocUid = consumeDoc?.DocumentUid;
            var producedDocUid = producedDoc?.DocumentUid;

            if (producedDoc != default)
                realm.RemoveCascade(producedDoc);

            // If the produced and consumed documents are the same object, it has just been deleted
            // and there is nothing left to reset.
            if (consumeDoc == default || consumeDocUid == default || (producedDocUid != default && producedDocUid == consumeDocUid))
                return;

            // hack to workaround the unset the status of consumed document so that it can be used for further operation.
            consumeDoc.FullyTracked = false;
        }
    }
}
