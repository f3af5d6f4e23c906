// Stand-in for Realm's schema types (Realms.Schema) and the store's own description of a model class.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Realms.Weaving;

namespace Realms.Schema
{
    /// <summary>
    /// Holds only the class name. Realm's ObjectSchema is also a collection of the class's
    /// properties.
    /// </summary>
    public class ObjectSchema
    {
        internal ObjectSchema(string name) => Name = name;

        public string Name { get; }

        public class Builder
        {
            private readonly Type type;

            public Builder(Type type) => this.type = type;

            public ObjectSchema Build() => new ObjectSchema(type.Name);
        }
    }

    public class RealmSchema : IEnumerable<ObjectSchema>
    {
        internal RealmSchema(IEnumerable<Type> types) => Types = types.ToArray();

        internal Type[] Types { get; }

        /// <summary>
        /// Each enumeration builds new name-only schemas, one for each type. Realm's RealmSchema
        /// also gives a Count.
        /// </summary>
        public IEnumerator<ObjectSchema> GetEnumerator() => Types.Select(t => new ObjectSchema(t.Name)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator RealmSchema(Type[] types) => new RealmSchema(types);
    }
}

namespace Realms
{
    internal enum PropertyKind
    {
        Value,
        Link,
        List
    }

    internal sealed class ModelProperty
    {
        public string Name;
        public PropertyInfo Info;
        public FieldInfo ListField;
        public PropertyKind Kind;
        public Type ValueType;
    }

    /// <summary>
    /// What the store knows of a model class: its stored properties, primary key, lists and backlinks.
    /// </summary>
    internal sealed class ModelInfo
    {
        private static readonly ConcurrentDictionary<Type, ModelInfo> cache = new ConcurrentDictionary<Type, ModelInfo>();

        public Type Type;
        public bool IsEmbedded;
        public IRealmObjectHelper Helper;
        public ModelProperty PrimaryKey;
        public List<ModelProperty> Properties = new List<ModelProperty>();
        public List<(FieldInfo field, Type source, string property)> Backlinks = new List<(FieldInfo, Type, string)>();

        public static ModelInfo Get(Type type) => cache.GetOrAdd(type, Build);

        public static bool IsModel(Type type) => typeof(RealmObjectBase).IsAssignableFrom(type);

        private static ModelInfo Build(Type type)
        {
            var info = new ModelInfo { Type = type, IsEmbedded = typeof(EmbeddedObject).IsAssignableFrom(type) };
            if (type.GetCustomAttribute<WovenAttribute>() is { } woven)
            {
                info.Helper = (IRealmObjectHelper)Activator.CreateInstance(woven.HelperType, true);
            }

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var t = type; t != null && t != typeof(RealmObjectBase) && t != typeof(RealmObject) && t != typeof(EmbeddedObject); t = t.BaseType)
            {
                foreach (var p in t.GetProperties(flags | BindingFlags.DeclaredOnly))
                {
                    if (p.GetIndexParameters().Length > 0 || p.IsDefined(typeof(IgnoredAttribute))) continue;
                    var backingField = t.GetField($"<{p.Name}>k__BackingField", flags | BindingFlags.DeclaredOnly);

                    if (p.GetCustomAttribute<BacklinkAttribute>() is { } backlink)
                    {
                        if (backingField != null)
                            info.Backlinks.Add((backingField, p.PropertyType.GetGenericArguments()[0], backlink.Property));
                        continue;
                    }

                    var listElement = ListElementType(p.PropertyType);
                    if (listElement != null && p.GetMethod != null && (p.SetMethod != null || backingField != null))
                    {
                        info.Properties.Add(new ModelProperty { Name = p.Name, Info = p, ListField = backingField, Kind = PropertyKind.List, ValueType = listElement });
                        continue;
                    }

                    if (p.GetMethod == null || p.SetMethod == null) continue;
                    if (IsModel(p.PropertyType))
                    {
                        info.Properties.Add(new ModelProperty { Name = p.Name, Info = p, Kind = PropertyKind.Link, ValueType = p.PropertyType });
                    }
                    else if (IsStorable(p.PropertyType))
                    {
                        var prop = new ModelProperty { Name = p.Name, Info = p, Kind = PropertyKind.Value, ValueType = p.PropertyType };
                        info.Properties.Add(prop);
                        if (p.IsDefined(typeof(PrimaryKeyAttribute))) info.PrimaryKey = prop;
                    }
                }
            }

            return info;
        }

        private static Type ListElementType(Type type) =>
            type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>) ? type.GetGenericArguments()[0] : null;

        internal static bool IsStorable(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTimeOffset)
                   || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(MongoDB.Bson.ObjectId);
        }

        public object Get(RealmObjectBase obj, ModelProperty p) =>
            Helper != null && obj.values != null ? obj.values.GetValueOrDefault(p.Name) : p.Info.GetValue(obj);

        public void Set(RealmObjectBase obj, ModelProperty p, object value)
        {
            if (Helper != null && obj.values != null) obj.values[p.Name] = value;
            else p.Info.SetValue(obj, value);
        }

        public IList GetList(RealmObjectBase obj, ModelProperty p) => (IList)p.Info.GetValue(obj);

        /// <summary>
        /// The primary key, with every integer type as long so that int, byte and long keys compare.
        /// </summary>
        public object GetPrimaryKey(RealmObjectBase obj)
        {
            if (Helper != null)
            {
                if (!Helper.TryGetPrimaryKeyValue(obj, out var value)) return null;
                return NormalizeKey(value.Value);
            }

            return PrimaryKey == null ? null : NormalizeKey(PrimaryKey.Info.GetValue(obj));
        }

        public static object NormalizeKey(object key) => key switch
        {
            null => null,
            byte or sbyte or short or ushort or int or uint or long => Convert.ToInt64(key),
            _ => key
        };
    }
}
