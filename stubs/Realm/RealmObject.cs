// Stand-in for Realm's model base classes: a model object lives unmanaged until it is added to a realm.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Realms
{
    public interface IRealmObjectBase
    {
        bool IsManaged { get; }
        bool IsValid { get; }
        Realm Realm { get; }
        RealmObjectBase.Dynamic DynamicApi { get; }
    }

    public interface IRealmObject : IRealmObjectBase
    {
    }

    public interface IEmbeddedObject : IRealmObjectBase
    {
    }

    public abstract class RealmObjectBase : IRealmObjectBase, INotifyPropertyChanged
    {
        internal RealmStore store;
        internal long id;
        internal bool removed;
        // The values of a woven object once it is managed.
        internal Dictionary<string, object> values;

        protected RealmObjectBase()
        {
            var info = ModelInfo.Get(GetType());
            foreach (var list in info.Properties.Where(p => p.Kind == PropertyKind.List && p.ListField != null))
            {
                if (list.ListField.GetValue(this) == null)
                    list.ListField.SetValue(this, Activator.CreateInstance(typeof(RealmList<>).MakeGenericType(list.ValueType), this));
            }

            foreach (var (field, source, property) in info.Backlinks)
            {
                var backlinks = Activator.CreateInstance(typeof(Backlinks<>).MakeGenericType(source), this, property);
                field.SetValue(this, typeof(RealmQuery<>).MakeGenericType(source).GetMethod(nameof(RealmQuery<object>.Of)).Invoke(null, new[] { backlinks }));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsManaged => store != null;

        public bool IsValid => store == null || !removed;

        public Realm Realm => store?.SharedRealm;

        public Dynamic DynamicApi => new Dynamic(this);

        protected RealmValue GetValue(string propertyName)
        {
            if (values == null) return RealmValue.Null;
            lock (values)
            {
                return RealmValue.From(values.GetValueOrDefault(propertyName));
            }
        }

        protected void SetValue(string propertyName, RealmValue value)
        {
            values ??= new Dictionary<string, object>();
            lock (values)
            {
                values[propertyName] = value.Value;
            }
            RaisePropertyChanged(propertyName);
        }

        protected void SetValueUnique(string propertyName, RealmValue value)
        {
            if (values != null && values.TryGetValue(propertyName, out var current) && !Equals(current, value.Value) && store != null)
                throw new InvalidOperationException($"Once set, the primary key {propertyName} of a managed object cannot change");
            SetValue(propertyName, value);
        }

        protected virtual void RaisePropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Reads stored properties by name, as a migration reads the objects of an older schema.
        /// </summary>
        public readonly struct Dynamic
        {
            private readonly RealmObjectBase owner;

            internal Dynamic(RealmObjectBase owner) => this.owner = owner;

            public T Get<T>(string propertyName)
            {
                var info = ModelInfo.Get(owner.GetType());
                var property = info.Properties.FirstOrDefault(p => p.Name == propertyName)
                               ?? throw new MissingMemberException(owner.GetType().Name, propertyName);
                var value = info.Get(owner, property);
                if (value == null) return default;
                return value is T typed ? typed : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }

            public IList<T> GetList<T>(string propertyName)
            {
                var info = ModelInfo.Get(owner.GetType());
                var property = info.Properties.FirstOrDefault(p => p.Name == propertyName && p.Kind == PropertyKind.List);
                // The result is a copied list, so adding to or removing from it does not change
                // the object, unlike Realm, whose GetList returns the object's live list.
                return property == null ? null : info.GetList(owner, property)?.Cast<T>().ToList();
            }
        }
    }

    public abstract class RealmObject : RealmObjectBase, IRealmObject
    {
    }

    public abstract class EmbeddedObject : RealmObjectBase, IEmbeddedObject
    {
        /// <summary>
        /// The managed object that holds this one; null while unmanaged.
        /// </summary>
        public IRealmObjectBase Parent => store?.OwnerOf(this);
    }

    /// <summary>
    /// A list property of a model; items put into the list of a managed object are added to its realm.
    /// </summary>
    internal sealed class RealmList<T> : IList<T>, IList
    {
        private readonly RealmObjectBase owner;
        private readonly List<T> items = new List<T>();

        public RealmList(RealmObjectBase owner) => this.owner = owner;

        private T Adopt(T item)
        {
            if (owner.store != null && item is RealmObjectBase obj)
                return (T)(object)owner.store.AdoptFromList(obj);
            return item;
        }

        public T this[int index]
        {
            get => items[index];
            set => items[index] = Adopt(value);
        }

        public int Count => items.Count;

        public bool IsReadOnly => false;

        public void Add(T item) => items.Add(Adopt(item));

        public void Clear() => items.Clear();

        public bool Contains(T item) => items.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => items.ToList().GetEnumerator();

        public int IndexOf(T item) => items.IndexOf(item);

        public void Insert(int index, T item) => items.Insert(index, Adopt(item));

        public bool Remove(T item) => items.Remove(item);

        public void RemoveAt(int index) => items.RemoveAt(index);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        object IList.this[int index]
        {
            get => this[index];
            set => this[index] = (T)value;
        }

        bool IList.IsFixedSize => false;

        int IList.Add(object value)
        {
            Add((T)value);
            return items.Count - 1;
        }

        bool IList.Contains(object value) => value is T item && Contains(item);

        int IList.IndexOf(object value) => value is T item ? IndexOf(item) : -1;

        void IList.Insert(int index, object value) => Insert(index, (T)value);

        void IList.Remove(object value)
        {
            if (value is T item) Remove(item);
        }

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => items;

        void ICollection.CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
    }

    /// <summary>
    /// The objects of type T whose named link or list property points at the owner; read anew at each enumeration.
    /// </summary>
    internal sealed class Backlinks<T> : IEnumerable<T> where T : RealmObjectBase
    {
        private readonly RealmObjectBase owner;
        private readonly string property;

        public Backlinks(RealmObjectBase owner, string property)
        {
            this.owner = owner;
            this.property = property;
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (owner.store == null) return Enumerable.Empty<T>().GetEnumerator();
            if (owner.removed) throw new Exceptions.RealmInvalidObjectException("This object has been removed from the realm");
            return owner.store.Referrers(owner, typeof(T), property).Cast<T>().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
