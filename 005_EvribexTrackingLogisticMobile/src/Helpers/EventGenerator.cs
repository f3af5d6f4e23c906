/*
 * Fills a document with generated test items by building serialized codes from one shipping-case
 * product, resolving each through the registered ResolverEngine and adding the resolved items to
 * the document's first event. GenerateEvent works on the context's working document, or a new one,
 * attaches business entities when it has none, generates 50 codes and marks the event finalized.
 * PopulateDocument takes its count from a DOCUMENT_PREFIX-tagged document number, which
 * GeneratesItems detects. Both paths write to Realm: GenerateEvent opens a write transaction
 * itself when none is active, while PopulateDocument relies on its caller to have one open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    public static class EventGenerator
    {
        public const string DOCUMENT_PREFIX = "(FF47D18E-2CB7-4829-944B-6AACCF3B9839)";

        /// <summary>
        /// Next(32) in GetBase32 yields 0 to 31, so only the first 32 entries, the digits and A
        /// through V, are ever picked.
        /// </summary>
        private static readonly char[] basechars = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        private static readonly Random random = new Random();


        public static async Task GenerateEvent(IApplicationContext appContext, ScanModes mode, List<RItem> orderedItems)
        {
            var realm = appContext.Realm;
            // Stays null when the caller already holds a write transaction; the caller then owns
            // commit and rollback, and this method neither commits nor disposes it.
            Transaction tx = null;
            if (!realm.IsInTransaction)
            {
                tx = realm.BeginWrite();
            }

            try
            {
                var currentDocument = appContext.WorkingDocument ?? DocumentExtensions.CreateNewDocument(realm, null, null, "", appContext, mode);

                // Entities are attached only to a document that has none, so calling again on the
                // same document does not add them twice.
                if (!currentDocument.BusinessEntities.Any())
                {
                    var gln = realm.All<RBusinessEntity>().FirstOrDefault(b => b.BusinessEntityTypeId == 2);

                    if (gln != null)
                    {
                        currentDocument.BusinessEntities.Add(gln);
                    }

                    if (mode == ScanModes.DispatchOutboundTransport)
                    {
                        // The most recently updated entity of each type is chosen; a missing type
                        // is skipped rather than failing.
                        var outLocation = realm.All<RBusinessEntity>().OrderByDescending(b => b.LastUpdateDate)
                            .FirstOrDefault(b => b.BusinessEntityTypeId == 5);
                        if (outLocation != null)
                        {
                            currentDocument.BusinessEntities.Add(outLocation);
                        }

                        var inLocation = realm.All<RBusinessEntity>().OrderByDescending(b => b.LastUpdateDate)
                            .FirstOrDefault(b => b.BusinessEntityTypeId == 4);

                        if (inLocation != null)
                        {
                            currentDocument.BusinessEntities.Add(inLocation);
                        }
                    }
                }

                // Fixed count of 50 codes; items whose ItemCode is already on the event are
                // skipped, so fewer than 50 may be added.
                await GenerateSgtinItems(realm, currentDocument, 50, orderedItems, mode,
                    appContext.DeviceSettings.CodeSettings, appContext.TrackingLocation.Id);

                // First throws if no event exists, which happens when the document had none and
                // was not managed by a Realm, so GenerateSgtinItems could not create one.
                var currentEvent = currentDocument.LocalEvents.First();
                currentEvent.Finalized = true;
                if (realm.IsInTransaction)
                {
                    // Commits only the transaction opened here; if an exception skips this, the
                    // Dispose in finally ends the write without committing it.
                    tx?.Commit();
                }
            }
            finally
            {
                tx?.Dispose();
            }
        }

        public static bool GeneratesItems(RDocument currentDocument)
        {
            // A null DocumentNumber makes the comparison null == true, which is false.
            if (currentDocument.DocumentNumber?.StartsWith(DOCUMENT_PREFIX) == true)
                return true;
            return false;
        }

        static int ParseDocNumber(RDocument currentDocument)
        {
            // Removes the prefix and parses the rest; the prefix followed by 200 gives 200, while
            // the prefix followed by abc gives 0.
            if (!int.TryParse(currentDocument.DocumentNumber?.Replace(DOCUMENT_PREFIX, ""), out var number))
            {
                number = 0;
            }

            // Caps the count, so a suffix of 20000 yields 15000; negative values pass through and
            // make the generation loop run zero times.
            if (number > 15000) {
                number = 15000;
            }


            return number;
        }

        /// <summary>
        /// This creates ramdom gtin code and events for testing purpose
        /// </summary>

        public static async Task PopulateDocument(Realm realm, RDocument currentDocument, ScanModes mode, ResolverSettings resolverSettings, int trackingLocationId, List<RItem> orderedItems)
        {
            // The count is read before the number is overwritten below; the AUTO number no longer
            // starts with DOCUMENT_PREFIX, so GeneratesItems then returns false.
            var itemNumber = ParseDocNumber(currentDocument);


            currentDocument.DocumentNumber = "AUTO" + DateTime.Now.Ticks;


            var sw = Stopwatch.StartNew();

            await GenerateSgtinItems(realm, currentDocument, itemNumber, orderedItems, mode, resolverSettings, trackingLocationId);

            sw.Stop();
        }

        private static async Task GenerateSgtinItems(Realm realm, RDocument currentDocument, int itemNumber,List<RItem> orderedItems,
            ScanModes mode, ResolverSettings resolverSettings, int trackingLocationId)
        {
            // Picks the lowest ProductId among non-deleted Shipping Case products with a barcode
            // and a positive id; with none, the literal defaults below are used.
            var product =  realm.All<RProduct>().Where(p => !p.IsDeleted && p.UnitTypeName == "Shipping Case" && p.BarcodeNumber !=null && p.ProductId >0).OrderBy(p => p.ProductId).FirstOrDefault();


            var code = "07623900506477";
            var productCode = product?.ProductCode ?? "FA020019.22";
            if (!String.IsNullOrEmpty(product?.BarcodeNumber)) {
                code = product.BarcodeNumber;
            }

            // Pads to 14 digits, so the 12-digit barcode 123456789012 becomes 00123456789012;
            // longer values are left as they are.
            code = code.PadLeft(14, '0');

            var resolver = Xamarin.Forms.DependencyService.Resolve<ResolverEngine>();

            var currentEvent = currentDocument.LocalEvents?.FirstOrDefault();
            // A new event is created only when none exists and the document is managed by a Realm;
            // realm.Add needs an open write transaction.
            if (currentEvent == null && currentDocument.Realm != null && currentDocument.IsManaged)
            {

                currentEvent = new REvent()
                {
                    EventType = Helper.GetEventType(mode),
                    EventUid = KeyExtensions.NewTlPrefixedKey(trackingLocationId),
                    EventDateTimeUtc = DateTimeExtension.RemoveMicroseconds(DateTimeOffset.UtcNow),
                    Document = currentDocument,
                    UserId = App.Current.Context.CurrentActiveUser?.Id,
                    DeviceId = App.Current.Context.CurrentDevice.Id
                };
                realm.Add(currentEvent);
            }

            for (var i = 0; i < itemNumber; ++i)
            {

                var serial = await GetBase32(12);
                // https://pm-toolbox.com/lotnumberandserialcalculator.html
                var epc = $"01{code}21{serial}\u001D240{productCode}";
                var resolved = await resolver.ResolveCode(epc, mode, resolverSettings,null);
                var item = resolved.Items.FirstOrDefault();

                if (item != null)
                {
                    // Deduplicates by ItemCode, so a repeated serial or a code resolving to an
                    // existing item is not added twice.
                    if (!currentDocument.LocalEvents.First().Items.Any(c=>c.ItemCode == item.ItemCode ))
                        currentDocument.LocalEvents.First().Items.Add(item);
                }
                
            }

            
        }

        private static async Task<string> GetBase32(int length)
        {
            return await Task.Run(() =>
            {
                var stringBuilder = new StringBuilder(length);

                for (var i = 0; i < length; i++)
                {
                    stringBuilder.Append(basechars[random.Next(32)]);
                }

                return stringBuilder.ToString();
            });
        }


    }
}
