/*
 * Manages the separate stock database: its configuration holds three stock types at schema version
 * 5 with the given key. The migration only logs the old version, and the opening ceremony does no
 * setup. RemoveAll empties every table except the movement history in one write.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Microsoft.Extensions.Logging;
using Realms;
using Serilog;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class RealmStockGate : BaseRealmGate
    {
        /// <summary>
        /// Raising this makes Realm call PerfomMigrations with the stored older version, which here
        /// only logs it.
        /// </summary>
        public const int Version = 5;

        public RealmStockGate(IStorageService storageService, ILogger<RealmStockGate> logger, IDeviceInfo deviceInfo)
            : base(logger, deviceInfo, storageService.GetRealmStockPath())
        {
        }

        /// <summary>
        /// Schema names of tables RemoveAll leaves intact; only the history table is kept.
        /// </summary>
        private static readonly List<string> objectsToKeep =
            new List<string>(GetTypeSchemaName(typeof(RLastItemStockMovementHistory)));

        /// <inheritdoc/>
        public override RealmConfiguration GetRealmConfiguration(string path, byte[] key)
        {
            var config = new RealmConfiguration(path)
            {
                ShouldCompactOnLaunch = ShouldCompactOnLaunch,
                SchemaVersion = Version,
                MigrationCallback = PerfomMigrations,
                Schema = new[]
                {
                    typeof(RLastItemStockMovement),
                    typeof(RLastItemStockMovementHistory),
                    typeof(RStockSyncInfo)
                },
                EncryptionKey = key
            };

            return config;
        }

        private void PerfomMigrations(Migration migration, ulong oldSchemaVersion)
        {
            logger.LogInformation("BriveriaStock PerfomMigrations, starting from {oldSchemaVersion}", oldSchemaVersion);
        }

        protected override Realm OpeningCeremony(Realm realm)
        {
            return realm;
        }

        public void RemoveAll()
        {
            using (var realm = GetInstance())
            {
                realm.Write(() =>
                {
                    // Compares schema names, so a table is kept only if its name matches an entry
                    // of objectsToKeep exactly.
                    foreach (var type in realm.Schema.Where(t => !objectsToKeep.Contains(t.Name)))
                    {
                        realm.DynamicApi.RemoveAll(type.Name);
                    }
                });
            }
        }
    }
}
