/*
 * Manages the main Realm database of the app: it builds the configuration with the full object
 * schema, version and encryption key, upgrades older files step by step, and prepares the database
 * the first time an instance is opened. Migration steps run in ascending order of the version they
 * target, each guarded by the stored schema version, and one of them copies the refresh token into
 * the separate token database through RealmTokenGate. The opening ceremony runs once per gate
 * inside a write transaction. It creates default rows, deletes orphaned settings, features and
 * roles, and releases SSCC reservations. RemoveAll wipes most data while keeping a fixed set of
 * types and rebuilding the defaults, and WriteEx hands out one semaphore per database file so
 * callers can serialize writes on the same file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Microsoft.Extensions.Logging;
using Realms;
using Serilog;
using Xamarin.Forms;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Application;
using Realms.Schema;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class RealmGate : BaseRealmGate
    {
        /// <summary>
        /// Schema version stored in the file; when an existing file has a lower one, Realm calls
        /// PerfomMigrations with that old value, so each new migration step must come with a higher
        /// number here.
        /// </summary>
        public const int Version = 30;

        /// <summary>
        /// Schema names of the types RemoveAll leaves in place when it empties every other table;
        /// each one also appears in the Schema list of GetRealmConfiguration, otherwise it would
        /// never match a realm.Schema name.
        /// </summary>
        private static readonly List<string> objectsToKeep =
            new List<string>(GetTypeSchemaName(typeof(RProperty),
                typeof(RDocQuantity),
                typeof(RApplicationData),
                typeof(RBusinessEntity),
                typeof(RDocument),
                typeof(RLegislationProperty),
                typeof(RScanTime)));

        /// <summary>
        /// Static, so every gate shares it: a semaphore looked up by a Realm instance is the same
        /// for all instances opened on the same database path.
        /// </summary>
        public static MultiWriteEx WriteEx { get; } = new MultiWriteEx();

        private readonly IDeviceInfo deviceInfo;

        /// <summary>
        /// Set once the first opening ceremony commits and never reset in this class, so later
        /// calls to OpeningCeremony on this gate return the realm untouched.
        /// </summary>
        private bool opened = false;

        [Obsolete]
        public RealmGate(IStorageService storageService, ILogger<RealmGate> logger, IDeviceInfo deviceInfo)
            : base(logger, deviceInfo, storageService.GetRealmPath())
        {
            this.deviceInfo = deviceInfo;
        }

        /// <inheritdoc/>
        public override RealmConfiguration GetRealmConfiguration(string path, byte[] key)
        {
            // The explicit Schema list limits this database to these types. RToken is absent
            // because its data lives in the token database, and the migration below reads it from
            // the old file by name.
            var config = new RealmConfiguration(path)
            {
                ShouldCompactOnLaunch = ShouldCompactOnLaunch,
                SchemaVersion = Version,
                MigrationCallback = PerfomMigrations,
                Schema = new[]
                {
                typeof(RApplicationData),
                typeof(RBusinessEntity),
                typeof(RCodeFormat),
                typeof(RDevice),
                typeof(RDeviceSetting),
                typeof(RDocument),
                typeof(RDocQuantity),
                typeof(REvent),
                typeof(REventTypeDescriptor),
                typeof(RFeature),
                typeof(RItem),
                typeof(RItemTypeDescriptor),
                typeof(RNotification),
                typeof(RProduct),
                typeof(RProductMapping),
                typeof(RProperty),
                typeof(RLegislationProperty),
                typeof(RRole),
                typeof(RSsccCode),
                typeof(RTemplate),
                typeof(RTransmissionStatus),
                typeof(RUser),
                typeof(RScanTime)
                },
                EncryptionKey = key
            };

            return config;
        }

        /// <summary>
        /// Steps run in order, each only if the stored version is below its threshold. A file at
        /// version 12 gets all of them (token, device dates, application data, then 24, 25 and 28),
        /// while a file at version 26 only gets the version 28 step.
        /// </summary>
        private void PerfomMigrations(Migration migration, ulong oldSchemaVersion)
        {
            logger.LogInformation("Briveria PerfomMigrations, starting from {oldSchemaVersion}", oldSchemaVersion);

            if (oldSchemaVersion < 13)
            {
                //Token migration

                var token = migration.OldRealm.DynamicApi.Find("RToken", 1);
                // The old file still holds the RToken table, found by primary key 1 through the
                // dynamic API; its RefreshToken is written to the token database as id 1,
                // replacing a row already there.
                if (token != null)
                {
                    // Resolved at migration time; if no RealmTokenGate is registered, the refresh
                    // token is not carried over and the migration goes on.
                    var gate = DependencyService.Resolve<RealmTokenGate>();

                    if (gate != null)
                    {
                        var rToken = gate.GetInstance();
                        rToken.Write(() =>
                        {
                            return rToken.Add(new RToken()
                            {
                                Id = 1,
                                RefreshToken = token.DynamicApi.Get<string>("RefreshToken")
                            }, update: true);
                        });
                    }

                }
            }

            if (oldSchemaVersion < 14)
            {
                // SingleOrDefault expects at most one device row and throws if there are more.
                var newDevice = migration.NewRealm.All<RDevice>().SingleOrDefault();
                // The last sync date is set to five days before now and the two server dates are
                // cleared; Add with update writes the changed row back.
                newDevice.LastSynchronizationDate = DateTimeOffset.UtcNow.AddDays(-5);
                newDevice.LastServerPreparationEventDate = null;
                newDevice.LastServerBusinessEntityDate = null;
                migration.NewRealm.Add(newDevice, update: true);
            }

            if (oldSchemaVersion < 16)
            {
                // ToList takes a fixed copy of the results, so the loop is not affected by
                // re-adding each row.
                foreach (var applicationData in migration.NewRealm.All<RApplicationData>().ToList())
                {
                    // Only the RealmPostMigration entry survives RemoveAll(true); every other
                    // existing entry is marked removable.
                    if (applicationData.Key != "RealmPostMigration")
                    {
                        applicationData.KeepOnUnregister = false;
                    }
                    else
                    {
                        applicationData.KeepOnUnregister = true;
                    }
                    migration.NewRealm.Add(applicationData, update: true);
                }

                // Copies each non-empty label template setting from the app settings into an
                // RApplicationData entry with KeepOnUnregister set, so RemoveAll(true) leaves it
                // in place; for example LabelCaseTemplate becomes the key template.casetemplate.
                try
                {
                    var settingManager = DependencyService.Resolve<IAppSettingsManager>();
                    var templateParent = settingManager.Value("LabelParentTemplate");
                    if (templateParent != string.Empty)
                    {
                        migration.NewRealm.Add(
                        new RApplicationData()
                        {
                            Key = "template.parenttemplate".ToLower(),
                            Value = templateParent,
                            KeepOnUnregister = true,
                        }, update: true);
                    }
                    var templateCase = settingManager.Value("LabelCaseTemplate");
                    if (templateCase != string.Empty)
                    {
                        migration.NewRealm.Add(
                        new RApplicationData()
                        {
                            Key = "template.casetemplate",
                            Value = templateCase,
                            KeepOnUnregister = true,
                        }, update: true);
                    }
                    var templateCarton = settingManager.Value("LabelCartonTemplate");
                    if (templateCarton != string.Empty)
                    {
                        migration.NewRealm.Add(
                        new RApplicationData()
                        {
                            Key = "template.cartontemplate",
                            Value = templateCarton,
                            KeepOnUnregister = true,
                        }, update: true);
                    }
                    var templatePallet = settingManager.Value("LabelPalletTemplate");
                    if (templatePallet != string.Empty)
                    {
                        migration.NewRealm.Add(
                        new RApplicationData()
                        {
                            Key = "template.pallettemplate",
                            Value = templatePallet,
                            KeepOnUnregister = true,
                        }, update: true);
                    }

                    var templateSSCC = settingManager.Value("LabelSSCCTemplate");
                    if (templateSSCC != string.Empty)
                    {
                        migration.NewRealm.Add(
                        new RApplicationData()
                        {
                            Key = "template.sscctemplate",
                            Value = templateSSCC,
                            KeepOnUnregister = true,
                        }, update: true);
                    }

                    var templateCopies = settingManager.Value("LabelNumberCopies");
                    if (templateCopies != string.Empty)
                    {
                        migration.NewRealm.Add(
                        new RApplicationData()
                        {
                            Key = "template.labelnumbercopies",
                            Value = templateCopies,
                            KeepOnUnregister = true,
                        }, update: true);
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is logged and swallowed: entries added before it stay, and
                    // the later migration steps still run.
                    Log.Error(ex, $"Setting migration failed!");
                }
            }

            // These run after the older steps on the same migration, and each checks its own
            // threshold.
            MigrateToVersion24(migration.NewRealm, oldSchemaVersion);
            MigrateToVersion25(migration, oldSchemaVersion);
            MigrateToVersion28(migration.NewRealm, oldSchemaVersion);
            logger.LogInformation("PerfomMigrations, ended to {newSchemaVersion}", Version);
        }

        [Obsolete]
        private void InitialImport(Realm realm)
        {
            // Any existing device row means the database has already been initialized.
            var any = realm.All<RDevice>().Any();

            if (any) //If we somehow accidentally deleted all data then we shouldn't initialize it for the second time
            {
                return;
            }
            logger.LogInformation("InitialImport");
            InitializeData(realm);
        }

        /// <summary>
        /// Checks opened once cheaply, then again after the write transaction has begun, so a
        /// caller that waited for another caller's setup does not import or clean up a second time.
        /// An early return inside the using block disposes the transaction without committing it,
        /// and nothing has been written at that point.
        /// </summary>
        protected override Realm OpeningCeremony(Realm realm)
        {
            //WARNING. FOR when non async/threaded executions are necessary in UI thread we are using opened
            if (opened)
            {
                return realm;
            }

            logger.LogInformation("Realm Opening ceremony {ManagedThreadId}", Thread.CurrentThread.ManagedThreadId);

            using (var tx = realm.BeginWriteEx())
            {
                // Full fence so the flag read below is not a stale value from before the
                // transaction began.
                System.Threading.Interlocked.MemoryBarrier();
                //WARNING. FOR when non async/threaded executions are necessary in UI thread we are using opened
                if (opened)
                {
                    return realm;
                }

                // Defaults are created first, then orphans are deleted and SSCC reservations
                // released, all within one transaction.
                InitialImport(realm);
                RemoveOrphans(realm);
                HandleReservedSsccNotUsed(realm);

                // If any step throws, the transaction is disposed uncommitted and opened stays
                // false, so the next opening tries again.
                tx.Commit();

                opened = true;
                return realm;
            }
        }

        /// <summary>
        /// Deletes each device setting, feature and role whose Orphaned flag is set. AsEnumerable
        /// makes the filter run in memory over every object instead of as a Realm query. It changes
        /// data, so it must run inside a write transaction, which the opening ceremony provides.
        /// </summary>
        private void RemoveOrphans(Realm realm)
        {
            void removeOrphans<TREntity>() where TREntity : RealmObject, ICanBeOrphaned
            {
                foreach (var entity in realm.All<TREntity>()
                    .AsEnumerable()
                    .Where(e => e.Orphaned))
                {
                    realm.Remove(entity);
                }
            }
            removeOrphans<RDeviceSetting>();
            removeOrphans<RFeature>();
            removeOrphans<RRole>();
        }

        /// <summary>
        /// Clears the database in a single write: every table not in objectsToKeep is emptied,
        /// devices included. With removeToken true, application data not marked KeepOnUnregister,
        /// all documents and all business entities are also removed. Otherwise only Invoice and
        /// PaymentReceipt documents stay, along with the business entities they refer to.
        /// </summary>
        public void RemoveAll(bool removeToken)
        {
            using (var realm = GetInstance())
            {
                realm.Write(() =>
                {
                    foreach (var type in realm.Schema.Where(t => !objectsToKeep.Contains(t.Name)))
                    {
                        realm.DynamicApi.RemoveAll(type.Name);
                    }

                    if (removeToken)
                    {
                        foreach (var app in realm.All<RApplicationData>()
                        .Where(a => a.KeepOnUnregister == false)
                        .ToList())
                        {
                            realm.Remove(app);
                        }

                        realm.RemoveAll<RDocument>();
                        realm.RemoveAll<RBusinessEntity>();
                    }
                    else
                    {
                        // Example: with one Invoice and one Dispatch document, the Dispatch is
                        // removed; a business entity linked only from it is removed below, while
                        // one linked from the Invoice stays.
                        var docs = realm.All<RDocument>()
                        .Where(d => d.DocumentType != "Invoice" && d.DocumentType != "PaymentReceipt");
                        realm.RemoveRange(docs);

                        // Ids of business entities still linked from the remaining documents,
                        // duplicates included; the ToList calls make the projection run in memory.
                        var used = realm.All<RDocument>().ToList()
                        .SelectMany(d => d.BusinessEntities.Select(be => be.Id)).ToList();

                        foreach (var be in realm.All<RBusinessEntity>().ToList())
                        {
                            if (!used.Contains(be.Id))
                            {
                                realm.Remove(be);
                            }
                        }
                    }

                    // RDevice was emptied above because it is not in objectsToKeep, so the dummy
                    // device can be added again without a clash.
                    InitializeData(realm);
                });

                // Refreshes MainUiRealm after the write commits so that instance sees the
                // removals.
                MainUiRealm.Refresh();
            }
        }

        /// <summary>
        /// Releases every SSCC code still marked reserved when the database is opened and sets its
        /// ReservedDate to default(DateTimeOffset), the minimum value. It changes managed objects,
        /// so it relies on the opening ceremony's write transaction.
        /// </summary>
        private void HandleReservedSsccNotUsed(Realm realm)
        {
            var haveNotUsedSsccCodes = realm.All<RSsccCode>().Where(c => c.Reserved);
            foreach (var notUsed in haveNotUsedSsccCodes)
            {
                logger.LogInformation("Unused SSCC reservation {code}", notUsed.Code);
                notUsed.Reserved = false;
                notUsed.ReservedDate = new DateTimeOffset();
            }
        }
        private void InitializeData(Realm realm)
        {
            CreateDummyDevice(realm);
            CreateVirtualRoute(realm);
        }

        /// <summary>
        /// Placeholder device with id -1 and a last sync date ten days before now. It is added with
        /// update false, so callers run it only when no RDevice rows remain: InitialImport checks
        /// for any, and RemoveAll has just emptied the table.
        /// </summary>
        private void CreateDummyDevice(Realm realm)
        {
            realm.Add(new RDevice()
            {
                Key = 1,
                Code = "0",
                Id = -1,
                Name = "Uninitialized",
                LastSynchronizationDate = DateTimeOffset.UtcNow.AddDays(-10),
            }, update: false);
        }

        internal static void CreateVirtualRoute(Realm realm)
        {
            // Fixed id 9 catch-all route meaning every destination; a row with that id kept by an
            // unregister is updated in place.
            realm.Add(new RBusinessEntity()
            {
                Id = 9,
                Code = "ALL_DESTINATIONS",
                Name = Resources.AllDestinationsRouteName,
                SystemCode = "BRIVERIA",
                BusinessEntityTypeId = 9,
                IsActive = true,
            }, update: true);
        }

        /// <summary>
        /// For files older than version 24, deletes the first device setting named
        /// DispatchAdviceStrictMode, if there is one.
        /// </summary>
        private void MigrateToVersion24(Realm newRealm, ulong oldSchemaVersion)
        {
            if (oldSchemaVersion < 24)
            {
                var dispatchAdviceSetting = newRealm.All<RDeviceSetting>().FirstOrDefault(x => x.Name == "DispatchAdviceStrictMode");
                if (dispatchAdviceSetting != null)
                {
                    newRealm.Remove(dispatchAdviceSetting);
                }
            }
        }

        /// <summary>
        /// For files older than version 25, copies TrackedQuantity and OrderedQuantity from the old
        /// double fields into the new decimal fields. Old and new documents, and their quantity
        /// lists, are paired by position, so the step relies on both sides listing items in the
        /// same order. Convert.ToDecimal turns 2.5 into 2.5m and throws on NaN, infinity or values
        /// outside the decimal range.
        /// </summary>
        private void MigrateToVersion25(Migration migration, ulong oldSchemaVersion)
        {
            if (oldSchemaVersion < 25)
            {
                var newRDocuments = migration.NewRealm.All<RDocument>();
                var oldRDocuments = migration.OldRealm.DynamicApi.All("RDocument");

                for (var idx = 0; idx < newRDocuments.Count(); idx++)
                {
                    var oldRDocument = oldRDocuments.ElementAt(idx);
                    var rDocument = newRDocuments.ElementAt(idx);
                    // Read as embedded objects through the dynamic API; a null list skips the copy
                    // for every quantity of that document.
                    var docQuantitiesList = oldRDocument.DynamicApi.GetList<IEmbeddedObject>("Quantities");

                    for (var idz = 0; idz < rDocument.Quantities.Count(); idz++)
                    {
                        var rDocQuantity = rDocument.Quantities[idz];

                        //No ToString() nor docQuantity.Backlink.Count() methods allowed here!
                        var docQuantity = docQuantitiesList?.ElementAt(idz);
                        if (docQuantity != null)
                        {
                            var trackedQty = docQuantity.DynamicApi.Get<double>("TrackedQuantity");
                            var orderedQty = docQuantity.DynamicApi.Get<double>("OrderedQuantity");

                            rDocQuantity.TrackedQuantity = Convert.ToDecimal(trackedQty);
                            rDocQuantity.OrderedQuantity = Convert.ToDecimal(orderedQty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This migration is to fix the 'LastServerEventTypeDate' property
        /// </summary>
        /// <param name="newRealm"></param>
        /// <param name="oldSchemaVersion"></param>
        private void MigrateToVersion28(Realm newRealm, ulong oldSchemaVersion)
        {
            // For example, a migration run at noon on day 10 sets the last sync to noon on day 5
            // and clears the event type date; SingleOrDefault throws if there is more than one
            // device row.
            if (oldSchemaVersion < 28)
            {
                var newDevice = newRealm.All<RDevice>().SingleOrDefault();

                //Set Device sync dates
                newDevice.LastServerEventTypeDate = null;
                newDevice.LastSynchronizationDate = DateTimeOffset.UtcNow.AddDays(-5);
                newRealm.Add(newDevice, update: true);
            }
        }

        /// <summary>
        /// Keeps one SemaphoreSlim with a single slot per database path. GetOrAdd may build a spare
        /// semaphore during a race, but every caller gets the one that is stored.
        /// </summary>
        public class MultiWriteEx
        {
            private readonly ConcurrentDictionary<string, SemaphoreSlim> semaphores =
                new ConcurrentDictionary<string, SemaphoreSlim>();

            public SemaphoreSlim this[Realm instance]
            {
                get
                {
                    // Keyed on Config.DatabasePath, so different Realm instances of the same file
                    // share one semaphore.
                    return semaphores.GetOrAdd(instance.Config.DatabasePath, _ => new SemaphoreSlim(1, 1));
                }
            }
        }
    }
}
