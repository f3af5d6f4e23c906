// Stand-in for Realm's storage engine: one store per database path, shared by every Realm opened on it, kept in
// the file at that path (written at each commit, read when the path is first opened).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using Realms.Exceptions;

namespace Realms
{
    internal sealed class RealmStore
    {
        private static readonly Dictionary<string, RealmStore> stores = new Dictionary<string, RealmStore>();

        private readonly object sync = new object();
        private readonly Dictionary<Type, List<RealmObjectBase>> objects = new Dictionary<Type, List<RealmObjectBase>>();
        private readonly Dictionary<(Type, object), RealmObjectBase> byKey = new Dictionary<(Type, object), RealmObjectBase>();
        private readonly SemaphoreSlim writeGate = new SemaphoreSlim(1, 1);
        private readonly AsyncLocal<Transaction> flowTransaction = new AsyncLocal<Transaction>();
        private Realm owner;
        private static readonly List<Action> subscribers = new List<Action>();
        private Transaction current;
        private Snapshot snapshot;
        private long nextId = 1;

        private RealmStore(string path, RealmConfigurationBase config)
        {
            Path = path;
            // Only a SHA-256 hash of the encryption key is kept, and it is used just to compare
            // keys; the stored data is never encrypted, unlike Realm, which encrypts the database
            // file with the key.
            KeyHash = HashKey(config.EncryptionKey);
            foreach (var type in config.Schema?.Types ?? Array.Empty<Type>()) Register(type);
            SharedRealm = new Realm(this, config);
        }

        public string Path { get; }

        public string KeyHash { get; private set; }

        public ulong SchemaVersion { get; private set; }

        public Realm SharedRealm { get; }

        public IEnumerable<Type> Types
        {
            get { lock (sync) return objects.Keys.ToList(); }
        }

        public static RealmStore Open(RealmConfigurationBase config, out bool existedOnDisk, out ulong storedVersion)
        {
            var path = System.IO.Path.GetFullPath(config.DatabasePath);
            lock (stores)
            {
                existedOnDisk = File.Exists(path);
                if (stores.TryGetValue(path, out var store) && existedOnDisk)
                {
                    if (store.KeyHash != HashKey(config.EncryptionKey))
                        throw new RealmMismatchedConfigException($"Realm at path '{path}' already opened with a different encryption key");
                    storedVersion = store.SchemaVersion;
                    foreach (var type in config.Schema?.Types ?? Array.Empty<Type>()) store.Register(type);
                    existedOnDisk = false;
                    return store;
                }

                store = new RealmStore(path, config);
                storedVersion = 0;
                if (existedOnDisk)
                {
                    storedVersion = store.Load(config);
                }
                else
                {
                    store.SchemaVersion = config.SchemaVersion;
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
                    store.Persist();
                }

                stores[path] = store;
                return store;
            }
        }

        public void SetSchemaVersion(ulong version) => SchemaVersion = version;

        private static string HashKey(byte[] key) => key == null ? null : Convert.ToHexString(SHA256.HashData(key));

        private List<RealmObjectBase> ListOf(Type type)
        {
            if (!objects.TryGetValue(type, out var list)) objects[type] = list = new List<RealmObjectBase>();
            return list;
        }

        private void Register(Type type)
        {
            lock (sync) ListOf(type);
        }

        // ---- reading ----

        public RealmObjectBase[] All(Type type)
        {
            lock (sync)
            {
                return objects.Where(p => type.IsAssignableFrom(p.Key)).SelectMany(p => p.Value).ToArray();
            }
        }

        public RealmObjectBase Find(Type type, object key)
        {
            lock (sync)
            {
                return byKey.GetValueOrDefault((type, ModelInfo.NormalizeKey(key)));
            }
        }

        /// <summary>
        /// The objects of the source type whose link or list property points at the target.
        /// </summary>
        public IEnumerable<RealmObjectBase> Referrers(RealmObjectBase target, Type sourceType, string property)
        {
            var info = ModelInfo.Get(sourceType);
            var prop = info.Properties.FirstOrDefault(p => p.Name == property)
                       ?? throw new MissingMemberException(sourceType.Name, property);
            foreach (var source in All(sourceType))
            {
                if (prop.Kind == PropertyKind.Link ? ReferenceEquals(info.Get(source, prop), target)
                    : info.GetList(source, prop)?.Cast<object>().Any(o => ReferenceEquals(o, target)) == true)
                    yield return source;
            }
        }

        // ---- transactions ----

        public bool IsInTransaction => current != null && flowTransaction.Value == current;

        /// <summary>
        /// A write belongs to the code flow that began it and to the Realm instance it was begun on, as a Realm
        /// instance holds its transaction whatever awaits happen between its calls; the instances one thread opens
        /// on a file share that thread's transaction.
        /// </summary>
        public bool IsInTransactionFor(Realm realm) => IsInTransaction || (current != null && (ReferenceEquals(owner, realm)
            || (owner.ThreadId == realm.ThreadId && Environment.CurrentManagedThreadId == realm.ThreadId)));

        public Transaction Begin(Realm realm)
        {
            if (IsInTransactionFor(realm)) throw new RealmInvalidTransactionException("The Realm is already in a write transaction on this thread");
            writeGate.Wait();
            return Started(realm);
        }

        public async Task<Transaction> BeginAsync(Realm realm, CancellationToken cancellationToken)
        {
            if (IsInTransactionFor(realm)) throw new RealmInvalidTransactionException("The Realm is already in a write transaction on this thread");
            await writeGate.WaitAsync(cancellationToken).ConfigureAwait(false);
            return Started(realm);
        }

        private Transaction Started(Realm realm)
        {
            lock (sync)
            {
                snapshot = Capture();
                current = new Transaction(this);
                owner = realm;
            }
            flowTransaction.Value = current;
            return current;
        }

        public void EnsureInTransaction(Realm realm = null)
        {
            if (!(realm == null ? IsInTransaction : IsInTransactionFor(realm)))
                throw new RealmInvalidTransactionException("Cannot modify managed objects outside of a write transaction.");
        }

        public void Commit(Transaction transaction)
        {
            if (current != transaction) throw new RealmInvalidTransactionException("The transaction is no longer active");
            List<Action> toNotify;
            try
            {
                lock (sync)
                {
                    AdoptReachable();
                    // The whole store is rewritten as JSON text at every commit, unlike Realm,
                    // whose database file is a binary format written incrementally.
                    Persist();
                    lock (subscribers) toNotify = subscribers.ToList();
                }
            }
            finally
            {
                End();
            }

            // Callbacks run synchronously on the committing thread right after the commit, and
            // they run for a commit to any store; Realm itself delivers change notifications
            // later, through the thread's run loop or synchronization context.
            foreach (var notify in toNotify) notify();
        }

        public void Rollback(Transaction transaction)
        {
            if (current != transaction) return;
            lock (sync)
            {
                Restore(snapshot);
            }
            End();
        }

        private void End()
        {
            snapshot = null;
            current = null;
            owner = null;
            flowTransaction.Value = null;
            writeGate.Release();
        }

        /// <summary>
        /// Calls back after each commit of any store.
        /// </summary>
        public static IDisposable Subscribe(Action callback)
        {
            lock (subscribers) subscribers.Add(callback);
            return new Unsubscriber(() =>
            {
                lock (subscribers) subscribers.Remove(callback);
            });
        }

        private sealed class Unsubscriber : IDisposable
        {
            private Action action;

            public Unsubscriber(Action action) => this.action = action;

            public void Dispose()
            {
                action?.Invoke();
                action = null;
            }
        }

        // ---- writing ----

        /// <summary>
        /// Manages the object and every object it reaches through links and lists; with update, an object whose primary
        /// key is already stored has its values copied onto the stored one, which is returned.
        /// </summary>
        public RealmObjectBase Add(RealmObjectBase obj, bool update)
        {
            lock (sync)
            {
                return AddGraph(obj, update, new Dictionary<RealmObjectBase, RealmObjectBase>(ReferenceEqualityComparer.Instance));
            }
        }

        /// <summary>
        /// An object put into the list of a managed object joins the realm.
        /// </summary>
        public RealmObjectBase AdoptFromList(RealmObjectBase obj)
        {
            if (obj.store == this) return obj;
            return Add(obj, update: true);
        }

        private RealmObjectBase AddGraph(RealmObjectBase obj, bool update, Dictionary<RealmObjectBase, RealmObjectBase> seen)
        {
            if (obj.store == this) return obj;
            if (obj.store != null) throw new RealmException("Cannot add an object that belongs to another realm");
            if (seen.TryGetValue(obj, out var already)) return already;

            var type = obj.GetType();
            var info = ModelInfo.Get(type);
            var key = info.GetPrimaryKey(obj);
            var existing = key == null ? null : byKey.GetValueOrDefault((type, key));
            if (existing != null && !update)
                throw new RealmDuplicatePrimaryKeyValueException($"Attempting to create an object of type '{type.Name}' with an existing primary key value '{key}'.");

            var target = existing ?? obj;
            seen[obj] = target;

            if (info.Helper != null)
            {
                // A woven object keeps its values in the store once managed; another instance with the same key shares them.
                var values = existing?.values ?? new Dictionary<string, object>();
                obj.values = values;
                obj.store = this;
                if (info.PrimaryKey != null) values[info.PrimaryKey.Name] = info.PrimaryKey.Info.PropertyType == typeof(string) ? key : Convert.ChangeType(key, Nullable.GetUnderlyingType(info.PrimaryKey.Info.PropertyType) ?? info.PrimaryKey.Info.PropertyType);
                info.Helper.CopyToRealm(obj, update, false);
                if (existing != null) obj.store = this;
            }

            if (existing == null)
            {
                obj.store = this;
                obj.removed = false;
                obj.id = nextId++;
                ListOf(type).Add(obj);
                if (key != null) byKey[(type, key)] = obj;
            }

            foreach (var p in info.Properties)
            {
                if (p.Kind == PropertyKind.Link)
                {
                    var link = (RealmObjectBase)info.Get(obj, p);
                    var managed = link == null ? null : AddGraph(link, update, seen);
                    if (!ReferenceEquals(target, obj) || !ReferenceEquals(managed, link)) info.Set(target, p, managed);
                }
                else if (p.Kind == PropertyKind.List)
                {
                    var list = info.GetList(obj, p);
                    if (list == null) continue;
                    var items = list.Cast<object>().Select(o => o is RealmObjectBase r ? AddGraph(r, update, seen) : o).ToList();
                    var targetList = info.GetList(target, p);
                    if (targetList == null) continue;
                    targetList.Clear();
                    foreach (var item in items) Raw(targetList).Add(item);
                }
                else if (existing != null && info.Helper == null && p != info.PrimaryKey)
                {
                    info.Set(target, p, info.Get(obj, p));
                }
            }

            return target;
        }

        // The list beneath a RealmList, so that putting managed objects back does not adopt them again.
        private static IList Raw(IList list) =>
            list.GetType().IsGenericType && list.GetType().GetGenericTypeDefinition() == typeof(RealmList<>)
                ? (IList)list.GetType().GetField("items", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(list)
                : list;

        public void Remove(IEnumerable<RealmObjectBase> toRemove)
        {
            lock (sync)
            {
                var doomed = new HashSet<RealmObjectBase>(ReferenceEqualityComparer.Instance);
                var pending = new Stack<RealmObjectBase>(toRemove.Where(o => o != null && o.store == this && !o.removed));
                while (pending.Count > 0)
                {
                    var obj = pending.Pop();
                    if (!doomed.Add(obj)) continue;
                    // Embedded objects go with their owner.
                    var info = ModelInfo.Get(obj.GetType());
                    foreach (var p in info.Properties.Where(p => p.Kind != PropertyKind.Value))
                    {
                        var children = p.Kind == PropertyKind.Link ? new[] { info.Get(obj, p) } : info.GetList(obj, p)?.Cast<object>() ?? Enumerable.Empty<object>();
                        foreach (var child in children.OfType<EmbeddedObject>()) pending.Push(child);
                    }
                }

                if (doomed.Count == 0) return;
                foreach (var obj in doomed)
                {
                    var info = ModelInfo.Get(obj.GetType());
                    ListOf(obj.GetType()).Remove(obj);
                    var key = info.GetPrimaryKey(obj);
                    if (key != null && byKey.TryGetValue((obj.GetType(), key), out var indexed) && ReferenceEquals(indexed, obj))
                        byKey.Remove((obj.GetType(), key));
                    obj.removed = true;
                }

                // Links to a removed object become null, and lists drop it.
                foreach (var list in objects)
                {
                    var info = ModelInfo.Get(list.Key);
                    var refs = info.Properties.Where(p => p.Kind != PropertyKind.Value).ToList();
                    if (refs.Count == 0) continue;
                    foreach (var obj in list.Value)
                    {
                        foreach (var p in refs)
                        {
                            if (p.Kind == PropertyKind.Link)
                            {
                                if (info.Get(obj, p) is RealmObjectBase linked && doomed.Contains(linked)) info.Set(obj, p, null);
                            }
                            else if (info.GetList(obj, p) is { } items)
                            {
                                var raw = Raw(items);
                                for (var i = raw.Count - 1; i >= 0; i--)
                                    if (raw[i] is RealmObjectBase item && doomed.Contains(item)) raw.RemoveAt(i);
                            }
                        }
                    }
                }
            }
        }

        public void RemoveAll(Type type) => Remove(All(type));

        /// <summary>
        /// The managed object whose link or list holds the given embedded object, or null.
        /// </summary>
        internal RealmObjectBase OwnerOf(RealmObjectBase child)
        {
            foreach (var list in objects)
            {
                var refs = ModelInfo.Get(list.Key).Properties.Where(p => p.Kind != PropertyKind.Value).ToList();
                foreach (var obj in list.Value)
                {
                    foreach (var p in refs)
                    {
                        var info = ModelInfo.Get(list.Key);
                        if (p.Kind == PropertyKind.Link ? ReferenceEquals(info.Get(obj, p), child) : info.GetList(obj, p) is { } items && Raw(items).Contains(child))
                            return obj;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Objects put into links or lists of managed objects join the realm; embedded objects no longer owned are dropped.
        /// </summary>
        private void AdoptReachable()
        {
            var owned = new HashSet<RealmObjectBase>(ReferenceEqualityComparer.Instance);
            foreach (var list in objects.ToList())
            {
                var info = ModelInfo.Get(list.Key);
                var refs = info.Properties.Where(p => p.Kind != PropertyKind.Value).ToList();
                if (refs.Count == 0) continue;
                foreach (var obj in list.Value.ToList())
                {
                    foreach (var p in refs)
                    {
                        if (p.Kind == PropertyKind.Link)
                        {
                            if (info.Get(obj, p) is RealmObjectBase linked)
                            {
                                var managed = linked.store == this && !linked.removed ? linked : linked.removed ? null : Add(linked, true);
                                if (!ReferenceEquals(managed, linked)) info.Set(obj, p, managed);
                                if (managed != null) owned.Add(managed);
                            }
                        }
                        else if (info.GetList(obj, p) is { } items)
                        {
                            var raw = Raw(items);
                            for (var i = raw.Count - 1; i >= 0; i--)
                            {
                                if (raw[i] is not RealmObjectBase item) continue;
                                if (item.removed) { raw.RemoveAt(i); continue; }
                                if (item.store != this) raw[i] = item = Add(item, true);
                                owned.Add(item);
                            }
                        }
                    }
                }
            }

            var orphans = objects.Where(p => typeof(EmbeddedObject).IsAssignableFrom(p.Key))
                .SelectMany(p => p.Value).Where(o => !owned.Contains(o)).ToList();
            if (orphans.Count > 0) Remove(orphans);
        }

        // ---- snapshots for rollback ----

        private sealed class Snapshot
        {
            public Dictionary<Type, List<RealmObjectBase>> Objects;
            public Dictionary<(Type, object), RealmObjectBase> ByKey;
            public Dictionary<RealmObjectBase, object[]> Values;
            public long NextId;
        }

        private Snapshot Capture()
        {
            var values = new Dictionary<RealmObjectBase, object[]>(ReferenceEqualityComparer.Instance);
            foreach (var list in objects)
            {
                var info = ModelInfo.Get(list.Key);
                foreach (var obj in list.Value)
                {
                    values[obj] = info.Properties.Select(p => p.Kind == PropertyKind.List
                        ? (object)(info.GetList(obj, p)?.Cast<object>().ToArray())
                        : info.Get(obj, p)).ToArray();
                }
            }

            return new Snapshot
            {
                Objects = objects.ToDictionary(p => p.Key, p => p.Value.ToList()),
                ByKey = new Dictionary<(Type, object), RealmObjectBase>(byKey),
                Values = values,
                NextId = nextId
            };
        }

        private void Restore(Snapshot s)
        {
            foreach (var added in objects.SelectMany(p => p.Value).Where(o => !s.Values.ContainsKey(o)).ToList())
            {
                added.store = null;
                if (added.values != null) added.values = null;
            }

            objects.Clear();
            foreach (var p in s.Objects) objects[p.Key] = p.Value;
            byKey.Clear();
            foreach (var p in s.ByKey) byKey[p.Key] = p.Value;
            nextId = s.NextId;
            foreach (var (obj, values) in s.Values)
            {
                obj.removed = false;
                obj.store = this;
                var info = ModelInfo.Get(obj.GetType());
                for (var i = 0; i < info.Properties.Count; i++)
                {
                    var p = info.Properties[i];
                    if (p.Kind != PropertyKind.List)
                    {
                        info.Set(obj, p, values[i]);
                    }
                    else if (info.GetList(obj, p) is { } list && values[i] is object[] items)
                    {
                        var raw = Raw(list);
                        raw.Clear();
                        foreach (var item in items) raw.Add(item);
                    }
                }
            }
        }

        // ---- the file ----

        public void Persist() => WriteFile(Path, KeyHash);

        public void WriteFile(string path, string keyHash)
        {
            lock (sync)
            {
                var all = objects.SelectMany(p => p.Value).ToList();
                var records = new JsonArray();
                foreach (var obj in all)
                {
                    var info = ModelInfo.Get(obj.GetType());
                    var values = new JsonObject();
                    foreach (var p in info.Properties)
                    {
                        values[p.Name] = p.Kind switch
                        {
                            PropertyKind.Link => Ref(info.Get(obj, p)),
                            PropertyKind.List => new JsonArray((info.GetList(obj, p)?.Cast<object>() ?? Enumerable.Empty<object>())
                                .Select(o => o is RealmObjectBase ? Ref(o) : ToJson(o)).ToArray()),
                            _ => ToJson(info.Get(obj, p))
                        };
                    }

                    records.Add(new JsonObject { ["class"] = obj.GetType().Name, ["id"] = obj.id, ["values"] = values });
                }

                var root = new JsonObject
                {
                    ["schemaVersion"] = SchemaVersion,
                    ["key"] = keyHash,
                    ["objects"] = records
                };
                var temp = path + ".tmp";
                // The JSON goes to a temporary file first, and that file then replaces the
                // database file in one move.
                File.WriteAllText(temp, root.ToJsonString());
                File.Move(temp, path, overwrite: true);
            }
        }

        private static JsonNode Ref(object o) => o is RealmObjectBase r && !r.removed ? new JsonObject { ["$ref"] = r.id } : null;

        private static JsonNode ToJson(object value) => value switch
        {
            null => null,
            string s => JsonValue.Create(s),
            bool b => JsonValue.Create(b),
            DateTimeOffset d => JsonValue.Create(d.ToString("O", CultureInfo.InvariantCulture)),
            DateTime d => JsonValue.Create(d.ToString("O", CultureInfo.InvariantCulture)),
            decimal m => JsonValue.Create(m.ToString(CultureInfo.InvariantCulture)),
            ObjectId id => JsonValue.Create(id.ToString()),
            Guid g => JsonValue.Create(g.ToString()),
            Enum e => JsonValue.Create(Convert.ToInt64(e)),
            double d => JsonValue.Create(d),
            float f => JsonValue.Create(f),
            _ => JsonValue.Create(Convert.ToInt64(value))
        };

        private static object FromJson(JsonNode node, Type type)
        {
            if (node == null) return null;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(object)) return node.GetValue<JsonElement>().ToString();
            if (t == typeof(string)) return node.GetValue<string>();
            if (t == typeof(bool)) return node.GetValue<bool>();
            if (t == typeof(DateTimeOffset)) return DateTimeOffset.Parse(node.GetValue<string>(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (t == typeof(DateTime)) return DateTime.Parse(node.GetValue<string>(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (t == typeof(decimal)) return decimal.Parse(node.GetValue<string>(), CultureInfo.InvariantCulture);
            if (t == typeof(ObjectId)) return ObjectId.Parse(node.GetValue<string>());
            if (t == typeof(Guid)) return Guid.Parse(node.GetValue<string>());
            if (t == typeof(double)) return node.GetValue<double>();
            if (t == typeof(float)) return node.GetValue<float>();
            if (t.IsEnum) return Enum.ToObject(t, node.GetValue<long>());
            return Convert.ChangeType(node.GetValue<long>(), t, CultureInfo.InvariantCulture);
        }

        private ulong Load(RealmConfigurationBase config)
        {
            JsonObject root;
            try
            {
                root = JsonNode.Parse(File.ReadAllText(Path)) as JsonObject ?? throw new JsonException();
            }
            catch (Exception e) when (e is JsonException or FormatException or InvalidOperationException)
            {
                throw new RealmException($"Realm file at path '{Path}' is invalid or corrupted: {e.Message}");
            }

            var fileKey = (string)root["key"];
            // A wrong key is found by comparing the stored key hash, and the file is plain JSON
            // either way; Realm instead finds a wrong key when decrypting the file fails.
            if (fileKey != KeyHash)
            {
                if (fileKey == null)
                    throw new RealmException($"Attempt to open unencrypted file with encryption key: '{Path}'");
                throw new RealmException($"Decryption failed: the file '{Path}' was written with another encryption key");
            }

            SchemaVersion = (ulong)root["schemaVersion"];
            var records = ((JsonArray)root["objects"]).OfType<JsonObject>().ToList();
            var byId = new Dictionary<long, RealmObjectBase>();
            var created = new List<(RealmObjectBase obj, JsonObject values)>();
            foreach (var record in records)
            {
                var type = ResolveType((string)record["class"], config);
                if (type == null) continue;
                var obj = (RealmObjectBase)Activator.CreateInstance(type, nonPublic: true);
                obj.id = (long)record["id"];
                obj.store = this;
                if (ModelInfo.Get(type).Helper != null) obj.values = new Dictionary<string, object>();
                byId[obj.id] = obj;
                created.Add((obj, (JsonObject)record["values"]));
                nextId = Math.Max(nextId, obj.id + 1);
            }

            foreach (var (obj, values) in created)
            {
                var info = ModelInfo.Get(obj.GetType());
                foreach (var p in info.Properties)
                {
                    if (!values.TryGetPropertyValue(p.Name, out var node)) continue;
                    switch (p.Kind)
                    {
                        case PropertyKind.Link:
                            info.Set(obj, p, node is JsonObject link ? byId.GetValueOrDefault((long)link["$ref"]) : null);
                            break;
                        case PropertyKind.List:
                            var list = info.GetList(obj, p);
                            if (list == null || node is not JsonArray items) break;
                            var raw = Raw(list);
                            foreach (var item in items)
                            {
                                var value = item is JsonObject r && r.ContainsKey("$ref") ? byId.GetValueOrDefault((long)r["$ref"]) : FromJson(item, p.ValueType);
                                if (value != null) raw.Add(value);
                            }
                            break;
                        default:
                            info.Set(obj, p, FromJson(node, p.ValueType));
                            break;
                    }
                }

                ListOf(obj.GetType()).Add(obj);
                var key = info.GetPrimaryKey(obj);
                if (key != null) byKey[(obj.GetType(), key)] = obj;
            }

            return SchemaVersion;
        }

        private Type ResolveType(string name, RealmConfigurationBase config) =>
            config.Schema?.Types.FirstOrDefault(t => t.Name == name)
            ?? objects.Keys.FirstOrDefault(t => t.Name == name)
            ?? AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
                })
                .FirstOrDefault(t => t.Name == name && ModelInfo.IsModel(t) && !t.IsAbstract);
    }
}
