/*
 * Manages the separate database that holds RToken rows, which RealmGate's migration writes the old
 * refresh token into. Its configuration has that single type at schema version 1, the migration
 * only logs, and the opening ceremony returns the realm unchanged. RemoveAll empties every table,
 * the token included, in one write.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Microsoft.Extensions.Logging;
using Realms;
using Serilog;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class RealmTokenGate : BaseRealmGate
    {
        public const int Version = 1;

        public RealmTokenGate(IStorageService storageService, ILogger<RealmTokenGate> logger, IDeviceInfo deviceInfo)
            : base(logger, deviceInfo, storageService.GetRealmTokenPath())
        {
        }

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
                    typeof(RToken)
                },
                EncryptionKey = key
            };

            return config;
        }

        private void PerfomMigrations(Migration migration, ulong oldSchemaVersion)
        {
            logger.LogInformation("BriveriaToken PerfomMigrations, starting from {oldSchemaVersion}", oldSchemaVersion);
        }

        protected override Realm OpeningCeremony(Realm realm)
        {
            return realm;
        }

        /// <summary>
        /// Settable flag kept on the gate; nothing in this class reads or sets it.
        /// </summary>
        public bool HasTokenBaseBeenRecreated { get; set; }

        public void RemoveAll()
        {
            using (var realm = GetInstance())
            {
                realm.Write(() =>
                {
                    foreach (var type in realm.Schema)
                    {
                        realm.DynamicApi.RemoveAll(type.Name);
                    }
                });
            }
        }
    }
}
