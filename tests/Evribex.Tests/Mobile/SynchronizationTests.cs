/*
 * Drives SynchronizationEngine and FirstSyncEngine against the ServerTest server, whose Answers
 * map a request path to a status code and body, and whose Requests and Bodies record what the
 * engines sent. Each test prepares the local store through RealmGate or a legacy SQLite file, runs
 * one sync on the Xamarin.Forms main thread, then reads the store or the recorded traffic back.
 * The constructor wires one engine per test instance and points the Xamarin.Forms dependency
 * resolver at a fresh service provider holding the same gate. A last test checks how
 * WaitAllEventually treats a failing task.
 */
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using BusinessEntity = Evribex.Tracking.Logistic.Mobile.Model.BusinessEntity;
using Document = Evribex.Tracking.Logistic.Mobile.Model.Document;
using Event = Evribex.Tracking.Logistic.Mobile.Model.Event;
using Item = Evribex.Tracking.Logistic.Mobile.Model.Item;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Evribex.Tests.Mobile
{
    public class SynchronizationTests : ServerTest
    {
        /// <summary>
        /// Shared by the context, the engine and the registered services, so all of them read and
        /// write the same Realm store.
        /// </summary>
        private readonly RealmGate gate;
        private readonly ApplicationContext context;
        private readonly SynchronizationEngine engine;

        public SynchronizationTests()
        {
            // Runs once per test, since xUnit constructs the class anew for each test.
            gate = NewGate();
            // The context receives a factory for its RoleAuthorizationProvider rather than an
            // instance, and the provider opens Realm instances through gate.GetInstance.
            context = new ApplicationContext(() => new RoleAuthorizationProvider(gate.GetInstance), gate, NullLogger<ApplicationContext>.Instance);
            engine = new SynchronizationEngine(NullLogger<SynchronizationEngine>.Instance, context, facade, new TestDevice(), Storage, gate,
                new RealmStockGate(Storage, NullLogger<RealmStockGate>.Instance, new TestDevice()), tokens, null);

            // The program hands its services to Xamarin.Forms' DependencyService; the engine resolves the resolver engine there.
            var services = new ServiceCollection()
                .AddSingleton(gate)
                .AddSingleton(new SsccService(facade, gate, null, NullLogger<SsccService>.Instance))
                .AddResolverEngine()
                .BuildServiceProvider();
            // ResolveUsing takes a Func<Type, object>, which services.GetService matches; as it is
            // set again in every constructor, each test's engine resolves from the provider built
            // around its own gate.
            Xamarin.Forms.Internals.DependencyResolver.ResolveUsing(services.GetService);
        }

        // The menu starts a sync from the main thread.
        private Task<SyncResults> SynchronizeFromTheMenu() => Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => engine.GoSynchronize(SyncTypes.Full));

        [Fact]
        public async Task AFullSyncStoresTheReferenceDataItReceives()
        {
            // The config answer carries the device name, a TrackedDataRetentionPeriod setting of
            // 30 and one template, each checked after the sync.
            server.Answers[PathOf(ServiceTypes.Messages, "GetConfig")] = (200,
                "{\"Id\":7,\"Name\":\"Scanner 7\",\"Code\":\"D7\",\"Status\":2,\"CurrentServerDateTime\":\"2026-12-14T08:00:00Z\"," +
                "\"Roles\":[{\"Id\":1,\"Name\":\"SSCC\",\"Application\":\"Mobile\"}],\"DeviceSettings\":[{\"Name\":\"TrackedDataRetentionPeriod\",\"Value\":\"30\"},{\"Name\":\"SsccManagementEnable\",\"Value\":\"True\"}],\"Templates\":[{\"Id\":1,\"Name\":\"Pallet label\",\"TemplateType\":1,\"IsDeleted\":false,\"RecordDate\":\"2026-12-01T00:00:00Z\",\"LastUpdateDate\":\"2026-12-01T00:00:00Z\"}]}");
            server.Answers[PathOf(ServiceTypes.Messages, "GetCodeFormats")] = (200, "[{\"CodeFormatId\":3,\"IsoCountryCode\":\"FR\",\"RegularExpression\":\"^A\"}]");
            server.Answers[PathOf(ServiceTypes.Messages, "GetTrackingLocationUsers")] = (200, "[{\"Id\":4,\"LoginName\":\"ana\",\"PINCode\":\"1234\",\"RoleId\":1}]");
            // Products and business entities arrive wrapped in objects, while code formats and
            // users arrive as bare arrays.
            server.Answers[PathOf(ServiceTypes.Messages, "GetDeviceProductsV2")] = (200, "{\"Products\":[{\"ProductId\":1,\"ProductCode\":\"P1\",\"NbUnits\":10,\"LastUpdateDate\":\"2026-12-01T10:00:00Z\"}],\"Mappings\":[]}");
            server.Answers[PathOf(ServiceTypes.Messages, "GetBusinessEntitiesWithTags")] = (200,
                "{\"BusinessEntities\":[{\"Id\":12,\"BusinessEntityTypeId\":5,\"Code\":\"SHOP1\",\"Name\":\"Shop\",\"Country\":\"FR\",\"LastUpdateDate\":\"2026-12-01T10:00:00Z\"}]}");
            // An empty link list still gets a 200 answer, leaving nothing to store for links.
            server.Answers[PathOf(ServiceTypes.Messages, "GetBusinessEntityLinks")] = (200, "[]");
            server.Answers[PathOf(ServiceTypes.Messages, "GetSsccCodesV2")] = (200, "{\"IsSuccess\":true,\"Codes\":[{\"Code\":\"00106141411234567897\",\"HumanCode\":\"(00)106141411234567897\"}]}");
            server.Answers[PathOf(ServiceTypes.Messages, "GetDeviceTypeDescriptorsV2")] = (200,
                "{\"ItemTypes\":[{\"ItemTypeId\":3,\"Name\":\"Sscc\",\"Priority\":3}],\"EventTypes\":[{\"EventTypeId\":9,\"Name\":\"Receipt\"}]}");

            await SynchronizeFromTheMenu();

            // Single throws on none or several rows, so each table must hold exactly one entry;
            // the business entity is instead looked up by its primary key 12 from the answer.
            using var realm = gate.GetInstance();
            var device = realm.All<RDevice>().Single();
            Assert.Equal("Scanner 7", device.Name);
            Assert.Equal("30", device.DeviceSettings.Single(s => s.Name == "TrackedDataRetentionPeriod").Value);
            Assert.Equal("Pallet label", realm.All<RTemplate>().Single().Name);
            Assert.Equal("^A", realm.All<RCodeFormat>().Single().RegularExpression);
            Assert.Equal("ana", realm.All<RUser>().Single().LoginName);
            Assert.Equal("SHOP1", realm.Find<RBusinessEntity>(12).Code);
            Assert.Equal("P1", realm.All<RProduct>().Single().ProductCode);
            Assert.Equal("Sscc", realm.All<RItemTypeDescriptor>().Single().Name);
            Assert.Equal("Receipt", realm.All<REventTypeDescriptor>().Single().Name);
            Assert.Equal("00106141411234567897", realm.All<RSsccCode>().Single().Code);
        }

        [Fact]
        public async Task ASecondSyncAsksOnlyForWhatChangedSinceTheStoredDates()
        {
            // The bare path is kept so the second request can be matched by prefix, query string
            // included.
            var products = PathOf(ServiceTypes.Messages, "GetDeviceProductsV2");
            server.Answers[products] = (200, "{\"Products\":[{\"ProductId\":1,\"ProductCode\":\"P1\",\"NbUnits\":1,\"LastUpdateDate\":\"2026-12-01T10:00:00Z\"}],\"Mappings\":[]}");
            server.Answers[PathOf(ServiceTypes.Messages, "StoreDeviceProperties")] = (200, "{}");
            // This sync stores the LastUpdateDate of the one product it receives.
            await SynchronizeFromTheMenu();
            // Empties the queue so that only the requests of the second sync remain to be checked.
            while (server.Requests.TryDequeue(out _))
            {
            }

            await SynchronizeFromTheMenu();

            // Only the day of the stored date is pinned, compared ordinally, so the time part and
            // its format are left open.
            Assert.Contains(server.Requests, r => r.StartsWith(products + "?lastSyncDate=2026-12-01", System.StringComparison.Ordinal));
        }

        [Fact]
        public async Task AFinalizedEventIsPushedAndMarkedSynchronized()
        {
            using (var realm = gate.GetInstance())
            {
                // All seeding happens in one write transaction; Single requires the store to
                // already hold exactly one RDevice, which gets a tracking location here.
                realm.Write(() =>
                {
                    realm.All<RDevice>().Single().TrackingLocation = new RBusinessEntity { Id = 5, Code = "TL1", SystemCode = "BRIVERIA", BusinessEntityTypeId = 1, Name = "Warehouse", IsoCountryCode = "FR" };
                    // E1 is finalized and dated now, with a GTIN 2D tracked item of product P1,
                    // and is dated a minute before E2.
                    var evt = realm.Add(new REvent
                    {
                        EventUid = "E1", EventType = "Receipt", Finalized = true, EventDateTimeUtc = System.DateTimeOffset.UtcNow,
                        Document = new RDocument { DocumentType = "BriveriaDocument", DocumentNumber = "D1", SystemCode = "BRIVERIA" }
                    });
                    evt.Items.Add(new RItem { ItemCode = "010950600013435221ABC123", ItemTypeId = (byte)ItemType.Gtin2DTrackedItem, ProductCode = "P1" });
                    // A later message that the server does not take ends the push.
                    realm.Add(new REvent
                    {
                        EventUid = "E2", EventType = "Disaggregation", Finalized = true, EventDateTimeUtc = System.DateTimeOffset.UtcNow.AddMinutes(1),
                        Document = new RDocument { DocumentType = "BriveriaDocument", DocumentNumber = "D2", SystemCode = "BRIVERIA" }
                    }).Items.Add(new RItem { ItemCode = "106141411234567897", ItemTypeId = (byte)ItemType.GSCode });
                    // Registers the Sgtin item type under the name SGTINItems.
                    realm.Add(new RItemTypeDescriptor { ItemTypeId = (byte)ItemType.Sgtin, Name = "SGTINItems" });
                });
            }

            var storeEvent = PathOf(ServiceTypes.Transmission, "StoreEvent");
            server.Answers[storeEvent] = (200, "{\"Status\":\"Successful\"}");

            await SynchronizeFromTheMenu();

            using var after = gate.GetInstance();
            // SyncState 1 marks E1 as sent, while E2 keeps 0.
            Assert.Equal(1, after.Find<REvent>("E1").SyncState);
            Assert.Equal(0, after.Find<REvent>("E2").SyncState);
            Assert.Contains("010950600013435221ABC123", server.Bodies[storeEvent]);
            // An SGTIN is sent with the product it was resolved to.
            Assert.Contains("\"productCode\":\"P1\"", server.Bodies[storeEvent]);
        }

        /// <summary>
        /// Marking the test obsolete keeps the compiler from warning about the obsolete legacy
        /// members used inside it.
        /// </summary>
        [Fact]
        [System.Obsolete("Writes a legacy SQLite database")]
        public async Task TheFirstSyncPushesTheUnsentEventsOfALegacyDatabase()
        {
            var legacy = new LocalStorageManager(NullLogger<LocalStorageManager>.Instance, Storage);
            // Creates the legacy SQLite database at Storage.GetDbPath(), which the connection
            // below opens.
            legacy.InstantiateDatabase();
            using (var db = new SQLite.SQLiteConnection(Storage.GetDbPath()))
            {
                db.Insert(new BusinessEntity { Id = 5, Code = "TL1", SystemCode = "BRIVERIA", BusinessEntityTypeId = 1, IsoCountryCode = "FR" });
                var document = new Document { DocumentNumber = "D1", DocumentType = "BriveriaDocument", SystemCode = "BRIVERIA" };
                // Relies on sqlite-net filling in the auto-increment Id of document, item and evt
                // on Insert, since later rows reference those ids.
                db.Insert(document);
                var item = new Item { ItemCode = "010950600013435221ABC123", ItemTypeId = (byte)ItemType.Gtin2DTrackedItem, Quantity = 1, ProductCode = "P1" };
                db.Insert(item);
                var evt = new Event { EventUid = "OLD1", EventType = "Receipt", DocumentId = document.Id, EventDateTimeUtc = System.DateTimeOffset.UtcNow };
                db.Insert(evt);
                db.Insert(new ItemToEvent { EventId = evt.Id, ItemId = item.Id });
            }

            // Closes the manager's own connection before the engine opens the same file and, as
            // the last assertion expects, deletes it.
            legacy.LocalStorage.Dispose();
            var storeEvent = PathOf(ServiceTypes.Transmission, "StoreEvent");
            server.Answers[storeEvent] = (200, "{\"Status\":\"Successful\"}");
            // The engine gets a factory, so it opens its own LocalStorageManager over the same
            // Storage.
            var firstSync = new FirstSyncEngine(NullLogger<FirstSyncEngine>.Instance, context, facade, new TestDevice(), Storage, null,
                () => new LocalStorageManager(NullLogger<LocalStorageManager>.Instance, Storage));

            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => firstSync.GoSynchronize(true));

            Assert.Contains("010950600013435221ABC123", server.Bodies[storeEvent]);
            Assert.False(System.IO.File.Exists(Storage.GetDbPath()));
        }

        [Fact]
        public async Task AnUnauthorizedServerAsksForEnrollmentAgain()
        {
            // Four message methods answer 401 with an empty body.
            foreach (var method in new[] { "GetConfig", "GetCodeFormats", "GetDeviceBusinessEntities", "GetTrackingLocationUsers" })
            {
                server.Answers[PathOf(ServiceTypes.Messages, method)] = (401, "");
            }

            // The Idp Refresh answers 401 too, so renewing the token does not get past the
            // refusal.
            server.Answers[PathOf(ServiceTypes.Idp, "Refresh")] = (401, "");

            await SynchronizeFromTheMenu();

            // The refusal surfaces on the context's last results, not as an exception from the
            // awaited sync.
            Assert.True(context.LastSynchronizationResults.SecurityEnrollmentRequired);
        }

        [Fact]
        public async Task AStepThatFailsLastIsWeighedLikeTheOthers()
        {
            // An ordinary failure is collected; a failure the caller stops on still ends the wait.
            await new[] { Task.CompletedTask, Task.FromException(new System.InvalidOperationException()) }.WaitAllEventually(4);
            // Both failing tasks are already faulted and last in their arrays; the first await
            // passes only if it does not throw, and here the predicate marks TimeoutException as
            // one to stop on.
            await Assert.ThrowsAsync<System.TimeoutException>(() =>
                new[] { Task.CompletedTask, Task.FromException(new System.TimeoutException()) }.WaitAllEventually(4, e => e is System.TimeoutException));
        }
    }
}
