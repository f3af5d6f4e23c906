/*
 * Exercises the app's data layer, each test against its own empty app-data folder: the Realm
 * database opened through RealmGate (first-open seeding, the device encryption key, the unregister
 * wipe, write transactions, disaggregation), the database clean-up service and its sync guard, and
 * the legacy SQLite LocalStorage. AppDataTest points EVRIBEX_APP_DATA at a fresh temp folder and
 * initialises Forms before each test, and NewGate builds gates over that folder as TestDevice. The
 * assembly attribute runs tests one at a time, which matters because the environment variable and
 * the Forms state are shared by the whole process.
 */
using System;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Microsoft.Extensions.Logging.Abstractions;
using Realms;
using Realms.Exceptions;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evribex.Tests.Mobile
{
    /// <summary>The device the tests run as.</summary>
    public sealed class TestDevice : IDeviceInfo
    {
        /// <summary>
        /// Fixed answers, so every gate built here presents the same device, and the encryption key
        /// that the key test derives from a TestDevice is the same one each time.
        /// </summary>
        public string PackageVersion => "1.0.0";
        public string PackageBuildNumber => "1";
        public string OSVersion() => "13";
        public string OSVersionDetails() => "Android 13";
        public string GetDeviceId() => "test-device";
        public string GetDeviceType() => "TC52";
    }

    /// <summary>Each test gets its own app-data folder, so its databases start empty.</summary>
    public abstract class AppDataTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a new Guid-named folder
        /// and starts with no databases.
        /// </summary>
        protected readonly string AppData = Path.Combine(Path.GetTempPath(), "evribex-tests", Guid.NewGuid().ToString("N"));
        protected readonly StorageService Storage = new StorageService();

        protected AppDataTest()
        {
            // This must happen before any path is read: the Essentials FileSystem.AppDataDirectory
            // reads EVRIBEX_APP_DATA on each access and creates that folder.
            Environment.SetEnvironmentVariable("EVRIBEX_APP_DATA", AppData);
            // Gives Forms a dispatcher, which the tests need to run work through
            // Device.InvokeOnMainThreadAsync.
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
        }

        protected RealmGate NewGate() => new RealmGate(Storage, NullLogger<RealmGate>.Instance, new TestDevice());
    }

    public class DataLayerTests : AppDataTest
    {
        [Fact]
        public void OpeningCeremonySeedsTheDeviceAndTheVirtualRouteOnce()
        {
            // The first open seeds the database; the reopen checks that seeding is not repeated
            // and does not overwrite data written between the two opens.
            using (var realm = NewGate().GetInstance())
            {
                realm.Write(() => realm.Add(new RApplicationData { Key = "LastDbCleanUp", Value = "x" }));
            }

            using var reopened = NewGate().GetInstance();
            // Single() fails if the device or entity 9 was seeded twice.
            Assert.Equal("Uninitialized", reopened.All<RDevice>().Single().Name);
            Assert.Single(reopened.All<RBusinessEntity>().Where(b => b.Id == 9));
            Assert.Equal("x", reopened.Find<RApplicationData>("LastDbCleanUp").Value);
        }

        [Fact]
        public async System.Threading.Tasks.Task ADatabaseWrittenWithTheDeviceKeyIsOpenedWithThatKey()
        {
            var gate = NewGate();
            // Writes the file outside the gate, using the gate's own configuration and the key
            // derived from TestDevice; the async open below only finds "Kept" if it uses the same
            // key.
            using (var old = Realm.GetInstance(gate.GetRealmConfiguration(Storage.GetRealmPath(), BaseRealmGate.GetEncryptionKey(new TestDevice()))))
            {
                old.Write(() => old.Add(new RApplicationData { Key = "Kept", Value = "1" }));
            }

            using var realm = await gate.GetInstanceAsync();
            Assert.Equal("1", realm.Find<RApplicationData>("Kept").Value);
        }

        [Fact]
        public async System.Threading.Tasks.Task AnUnregisterThatKeepsAnInvoiceOnTheVirtualRouteKeepsBoth()
        {
            var gate = NewGate();
            using (var realm = gate.GetInstance())
            {
                // An invoice linked to business entity 9; both are expected to survive
                // RemoveAll(false).
                realm.Write(() => realm.Add(new RDocument { DocumentType = "Invoice" }).BusinessEntities.Add(realm.Find<RBusinessEntity>(9)));
            }

            // The settings screen unregisters from the main thread, whose realm the wipe refreshes.
            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => gate.RemoveAll(false));

            using var wiped = gate.GetInstance();
            Assert.Equal("Invoice", wiped.All<RDocument>().Single().DocumentType);
            Assert.Single(wiped.All<RBusinessEntity>().Where(b => b.Id == 9));
        }

        [Fact]
        public void AddingAnExistingKeyWithoutUpdateIsRefusedAndAnUncommittedWriteLeavesNothing()
        {
            using var realm = NewGate().GetInstance();
            // The device row already exists under RDevice.UniqueKey after seeding, so an Add
            // without update throws.
            Assert.ThrowsAny<RealmException>(() => realm.Write(() => realm.Add(new RDevice { Key = RDevice.UniqueKey })));

            // The transaction is disposed without Commit, so the add inside it is rolled back.
            using (realm.BeginWrite())
            {
                realm.Add(new RApplicationData { Key = "Draft", Value = "1" });
            }

            Assert.Null(realm.Find<RApplicationData>("Draft"));
        }

        [Fact]
        public void DisaggregationDetachesAndDropsTheChildren()
        {
            using var realm = NewGate().GetInstance();
            var parent = new RItem { ItemCode = "(00)012345678901234560", ProductCode = "P1" };
            realm.Write(() =>
            {
                // Add returns the managed object; reassigning parent makes the child additions go
                // into the stored list.
                parent = realm.Add(parent);
                parent.AggregatedChildren.Add(new RItem { ItemCode = "C1" });
                parent.AggregatedChildren.Add(new RItem { ItemCode = "C2" });
            });
            // The event is never added to the realm; it is built only to be passed to
            // ProcessDisaggregation.
            var disaggregation = new REvent { EventUid = "E1", EventType = "Disaggregation" };
            disaggregation.Items.Add(parent);

            // Only C2 is passed in the list; afterwards C1 is expected gone and C2 kept, the
            // parent's children emptied, and its product code reset to "Unknown".
            realm.Write(() => realm.ProcessDisaggregation(disaggregation, realm.All<RItem>().Where(i => i.ItemCode == "C2").ToList()));

            Assert.Empty(realm.Find<RItem>(parent.ItemCode).AggregatedChildren);
            Assert.Null(realm.Find<RItem>("C1"));
            Assert.NotNull(realm.Find<RItem>("C2"));
            Assert.Equal("Unknown", realm.Find<RItem>(parent.ItemCode).ProductCode);
        }

        [Fact]
        public async System.Threading.Tasks.Task CleanUpRemovesSynchronizedEventsPastTheRetentionPeriodOnly()
        {
            var gate = NewGate();
            using var realm = gate.GetInstance();
            realm.Write(() =>
            {
                // Registers Commissioning with CanBeFlagged false, which puts it in the descriptor
                // table the clean-up can consult.
                realm.Add(new REventTypeDescriptor { EventTypeId = 1, Name = "Commissioning", CanBeFlagged = false });
                var document = realm.Add(new RDocument { DocumentType = "BriveriaDocument" });
                // A limited run takes 250 events; events of a type that is kept do not count.
                foreach (var i in Enumerable.Range(0, 250))
                {
                    realm.Add(new REvent { EventUid = $"kept{i}", EventType = "Receipt", EventDateTimeUtc = DateTimeOffset.UtcNow.AddDays(-20), SyncState = SyncState.Synchronized, Document = document });
                }

                realm.Add(new REvent { EventUid = "unsentDestruction", EventType = "Destruction", EventDateTimeUtc = DateTimeOffset.UtcNow.AddDays(-90) });
                // Of these, only "old" is both synchronized and 20 days old; "new" is one day old
                // and "unsent" is still LocallyTracked, so both are expected to stay.
                foreach (var (uid, days, state) in new[] { ("old", -20, SyncState.Synchronized), ("new", -1, SyncState.Synchronized), ("unsent", -20, SyncState.LocallyTracked) })
                {
                    realm.Add(new REvent { EventUid = uid, EventType = "Commissioning", EventDateTimeUtc = DateTimeOffset.UtcNow.AddDays(days), SyncState = state, Document = document });
                }
            });
            // The context has no page provider (() => null), which is enough because no screen is
            // involved.
            var context = new ApplicationContext(() => null, gate, NullLogger<ApplicationContext>.Instance);
            var cleanUp = new DatabaseCleanUpService(NullLogger<DatabaseCleanUpService>.Instance, context, gate,
                new RealmStockGate(Storage, NullLogger<RealmStockGate>.Instance, new TestDevice()));

            // The app runs the clean-up from a screen, on the main thread that the context's realm belongs to.
            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => cleanUp.CleanUpData(UserDialogs.Instance.Progress(new ProgressDialogConfig())));

            // The 250 "kept" events are filtered out and the rest sorted, so the check ignores
            // insertion order; unsentDestruction stays despite being 90 days old because it was
            // never synchronized.
            Assert.Equal(new[] { "new", "unsent", "unsentDestruction" }, realm.All<REvent>().ToList().Select(e => e.EventUid).Where(u => !u.StartsWith("kept")).OrderBy(u => u));
            Assert.NotNull(realm.Find<RApplicationData>("LastDbCleanUpResult"));
        }

        [Fact]
        public void ACleanUpAskedDuringASyncDoesNotBlockTheNextOne()
        {
            var gate = NewGate();
            var context = new ApplicationContext(() => null, gate, NullLogger<ApplicationContext>.Instance);
            var cleanUp = new DatabaseCleanUpService(NullLogger<DatabaseCleanUpService>.Instance, context, gate,
                new RealmStockGate(Storage, NullLogger<RealmStockGate>.Instance, new TestDevice()));

            // With a sync marked as running, the clean-up is expected to return without working,
            // and IsRunning must be false afterwards so a later call is not blocked.
            context.SyncOnGoing = true;
            cleanUp.CleanUpData(UserDialogs.Instance.Progress(new ProgressDialogConfig()));

            Assert.False(cleanUp.IsRunning);
        }

        [Fact]
        [Obsolete("Reads the legacy SQLite store")]
        public void LegacyStoreReadsADocumentWithItsEvents()
        {
            // SQLiteConnection opens a file at the path but does not create missing folders, so
            // the data folder is created first.
            Directory.CreateDirectory(Storage.GetDataFolderPath());
            using var connection = new SQLiteConnection(Storage.GetDbPath());
            // Builds the legacy schema by creating a table for every type in Document's namespace
            // that has a Table attribute or a primary-key property.
            foreach (var table in typeof(LocalStorage).Assembly.GetTypes().Where(t => t.Namespace == typeof(Document).Namespace
                && (t.IsDefined(typeof(TableAttribute), false) || t.GetProperties().Any(p => p.IsDefined(typeof(SQLite.PrimaryKeyAttribute), true)))))
            {
                connection.CreateTable(table);
            }

            var document = new Document { DocumentNumber = "DN-1", DocumentType = "DeliveryNote", SystemCode = "BRIVERIA" };
            connection.Insert(document);
            // Reading document.Id after Insert links the event to the stored document row.
            connection.Insert(new Event { EventUid = "E1", EventType = "Shipment", DocumentId = document.Id });

            // With withChildren true, the document's events are loaded into LocalEvents, which the
            // last assertion checks.
            var found = new LocalStorage(connection, NullLogger.Instance).FindDocument(document.Id, withChildren: true);

            Assert.Equal("DN-1", found.DocumentNumber);
            Assert.Equal("E1", found.LocalEvents.Single().EventUid);
        }
    }
}
