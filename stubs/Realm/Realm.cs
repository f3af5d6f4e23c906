// Stand-in for Realm's Realm class: a handle on the store of one database path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using Realms.Exceptions;
using Realms.Schema;

namespace Realms
{
    public delegate bool ShouldCompactDelegate(ulong totalBytes, ulong bytesUsed);

    public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

    public abstract class RealmConfigurationBase
    {
        protected RealmConfigurationBase(string path)
        {
            // A null or relative path resolves against the process's current directory here. Realm
            // places the default file and relative paths in its own default storage folder.
            DatabasePath = Path.GetFullPath(path ?? Path.Combine(Environment.CurrentDirectory, "default.realm"));
        }

        public string DatabasePath { get; }

        public ulong SchemaVersion { get; set; }

        public RealmSchema Schema { get; set; }

        public byte[] EncryptionKey { get; set; }
    }

    public class RealmConfiguration : RealmConfigurationBase
    {
        public RealmConfiguration(string optionalPath = null) : base(optionalPath)
        {
        }

        public ShouldCompactDelegate ShouldCompactOnLaunch { get; set; }

        public MigrationCallbackDelegate MigrationCallback { get; set; }
    }

    public class Migration
    {
        internal Migration(Realm oldRealm, Realm newRealm)
        {
            OldRealm = oldRealm;
            NewRealm = newRealm;
        }

        public Realm OldRealm { get; }

        public Realm NewRealm { get; }
    }

    /// <summary>
    /// A write transaction: Commit keeps its changes, Dispose without Commit rolls them back.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly RealmStore store;
        private bool done;

        internal Transaction(RealmStore store) => this.store = store;

        public void Commit()
        {
            if (done) throw new RealmInvalidTransactionException("The transaction has already ended");
            done = true;
            store.Commit(this);
        }

        public void Rollback()
        {
            if (done) throw new RealmInvalidTransactionException("The transaction has already ended");
            done = true;
            store.Rollback(this);
        }

        public void Dispose()
        {
            if (done) return;
            done = true;
            store.Rollback(this);
        }
    }

    public class Realm : IDisposable
    {
        private readonly RealmStore store;

        /// <summary>
        /// The thread that opened the instance.
        /// </summary>
        internal int ThreadId { get; } = Environment.CurrentManagedThreadId;

        internal Realm(RealmStore store, RealmConfigurationBase config)
        {
            this.store = store;
            Config = config;
        }

        public static Realm GetInstance(RealmConfigurationBase config)
        {
            var store = RealmStore.Open(config, out var existedOnDisk, out var storedVersion);
            var realm = new Realm(store, config);
            if (config is RealmConfiguration rc)
            {
                if (rc.ShouldCompactOnLaunch != null)
                {
                    // Both arguments get the file size and the delegate's answer is ignored, so
                    // the file is never compacted. Realm passes total and used bytes separately
                    // and compacts when the delegate returns true.
                    var size = (ulong)new FileInfo(store.Path).Length;
                    rc.ShouldCompactOnLaunch(size, size);
                }

                // A stored version above the configured one opens without error here, where Realm
                // refuses to open the file.
                if (existedOnDisk && storedVersion < config.SchemaVersion)
                {
                    using (var transaction = realm.BeginWrite())
                    {
                        // OldRealm and NewRealm are the same handle, so data as it was under the
                        // old schema cannot be read separately. In Realm, OldRealm is a dynamic
                        // view of the data before migration.
                        rc.MigrationCallback?.Invoke(new Migration(realm, realm), storedVersion);
                        store.SetSchemaVersion(config.SchemaVersion);
                        transaction.Commit();
                    }
                }
            }

            return realm;
        }

        public static Task<Realm> GetInstanceAsync(RealmConfigurationBase config, CancellationToken cancellationToken = default)
        {
            try
            {
                return Task.FromResult(GetInstance(config));
            }
            catch (Exception e)
            {
                return Task.FromException<Realm>(e);
            }
        }

        public RealmConfigurationBase Config { get; }

        public RealmSchema Schema => new RealmSchema(Config.Schema?.Types ?? store.Types);

        public bool IsClosed { get; private set; }

        public bool IsInTransaction => store.IsInTransactionFor(this);

        public Dynamic DynamicApi => new Dynamic(this);

        public IQueryable<T> All<T>() where T : IRealmObjectBase => RealmQuery<T>.Of(new Live<T>(store));

        public T Find<T>(string primaryKey) where T : IRealmObject => (T)(object)store.Find(typeof(T), primaryKey);

        public T Find<T>(long? primaryKey) where T : IRealmObject => (T)(object)store.Find(typeof(T), primaryKey);

        public T Find<T>(ObjectId? primaryKey) where T : IRealmObject => (T)(object)store.Find(typeof(T), primaryKey);

        public T Add<T>(T obj, bool update = false) where T : IRealmObject
        {
            store.EnsureInTransaction(this);
            return (T)(object)store.Add((RealmObjectBase)(object)obj ?? throw new ArgumentNullException(nameof(obj)), update);
        }

        public void Add<T>(IEnumerable<T> objs, bool update = false) where T : IRealmObject
        {
            foreach (var obj in objs) Add(obj, update);
        }

        public void Remove(IRealmObjectBase obj)
        {
            store.EnsureInTransaction(this);
            if (obj is not RealmObjectBase managed || managed.store == null)
                throw new ArgumentException("Object is not managed by Realm, so it cannot be removed.", nameof(obj));
            if (managed.removed) throw new RealmInvalidObjectException("This object has already been removed from the realm");
            store.Remove(new[] { managed });
        }

        public void RemoveRange<T>(IQueryable<T> range) where T : IRealmObjectBase
        {
            store.EnsureInTransaction(this);
            store.Remove(range.ToList().Cast<RealmObjectBase>());
        }

        public void RemoveAll<T>() where T : IRealmObject
        {
            store.EnsureInTransaction(this);
            store.RemoveAll(typeof(T));
        }

        public void RemoveAll()
        {
            store.EnsureInTransaction(this);
            foreach (var type in store.Types) store.RemoveAll(type);
        }

        public Transaction BeginWrite() => store.Begin(this);

        public void Write(Action action)
        {
            using var transaction = BeginWrite();
            action();
            transaction.Commit();
        }

        public T Write<T>(Func<T> function)
        {
            using var transaction = BeginWrite();
            var result = function();
            transaction.Commit();
            return result;
        }

        public async Task WriteAsync(Action action, CancellationToken cancellationToken = default)
        {
            using var transaction = await store.BeginAsync(this, cancellationToken);
            action();
            transaction.Commit();
        }

        public async Task<T> WriteAsync<T>(Func<T> function, CancellationToken cancellationToken = default)
        {
            using var transaction = await store.BeginAsync(this, cancellationToken);
            var result = function();
            transaction.Commit();
            return result;
        }

        /// <summary>
        /// Every handle of a path sees the same data at once, so there is nothing to catch up on.
        /// </summary>
        public bool Refresh() => true;

        public Task<bool> RefreshAsync() => Task.FromResult(true);

        /// <summary>
        /// Writes the data to another file, with the configuration's encryption key.
        /// </summary>
        public void WriteCopy(RealmConfigurationBase config)
        {
            if (File.Exists(config.DatabasePath)) throw new RealmFileAccessErrorException($"File at path '{config.DatabasePath}' already exists");
            Directory.CreateDirectory(Path.GetDirectoryName(config.DatabasePath)!);
            store.WriteFile(config.DatabasePath, config.EncryptionKey == null ? null : Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(config.EncryptionKey)));
        }

        /// <summary>
        /// Dispose only sets IsClosed. The other members shown do not check it, so later calls on
        /// this handle still work, whereas Realm throws when a closed instance is used.
        /// </summary>
        public void Dispose() => IsClosed = true;

        /// <summary>
        /// Objects by class name, as a migration reads them.
        /// </summary>
        public readonly struct Dynamic
        {
            private readonly Realm realm;

            internal Dynamic(Realm realm) => this.realm = realm;

            private Type TypeOf(string className) => realm.store.Types.FirstOrDefault(t => t.Name == className);

            public IQueryable<IRealmObjectBase> All(string className) =>
                TypeOf(className) is { } type ? realm.store.All(type).Cast<IRealmObjectBase>().AsQueryable() : Enumerable.Empty<IRealmObjectBase>().AsQueryable();

            public IRealmObjectBase Find(string className, long? primaryKey) => TypeOf(className) is { } type ? realm.store.Find(type, primaryKey) : null;

            public IRealmObjectBase Find(string className, string primaryKey) => TypeOf(className) is { } type ? realm.store.Find(type, primaryKey) : null;

            public void RemoveAll(string className)
            {
                realm.store.EnsureInTransaction(realm);
                if (TypeOf(className) is { } type) realm.store.RemoveAll(type);
            }
        }

        /// <summary>
        /// The objects of a class, read anew at each enumeration.
        /// </summary>
        private sealed class Live<T> : IEnumerable<T>
        {
            private readonly RealmStore store;

            public Live(RealmStore store) => this.store = store;

            public IEnumerator<T> GetEnumerator() => store.All(typeof(T)).Cast<T>().GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
