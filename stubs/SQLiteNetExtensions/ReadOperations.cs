// Stand-in for SQLiteNetExtensions' extension methods: reads of rows with their related rows, and recursive delete.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        public static T GetWithChildren<T>(this SQLiteConnection conn, object pk, bool recursive = false) where T : new()
        {
            var element = conn.Get<T>(pk);
            conn.GetChildren(element, recursive);
            return element;
        }

        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false)
            where T : new()
        {
            var query = conn.Table<T>();
            var elements = (filter == null ? query : query.Where(filter)).ToList();
            foreach (var element in elements) conn.GetChildren(element, recursive);
            return elements;
        }

        /// <summary>
        /// Fills the relation properties of the element; with recursive, also those of the rows read, along relations
        /// that cascade reads.
        /// </summary>
        public static void GetChildren<T>(this SQLiteConnection conn, T element, bool recursive = false) =>
            Load(conn, element, recursive, new HashSet<(Type, object)>());

        private static void Load(SQLiteConnection conn, object element, bool recursive, HashSet<(Type, object)> visited)
        {
            if (element == null) return;
            var mapping = conn.GetMapping(element.GetType());
            if (!visited.Add((element.GetType(), mapping.PK?.GetValue(element)))) return;

            foreach (var property in Relations(element.GetType()))
            {
                var attribute = property.GetCustomAttribute<RelationshipAttribute>();
                object value = Read(conn, element, mapping, property, attribute);
                property.SetValue(element, value);

                if (!recursive || !attribute.CascadeOperations.HasFlag(CascadeOperation.CascadeRead) || value == null) continue;
                foreach (var child in value is IEnumerable list ? list.Cast<object>() : new[] { value })
                    Load(conn, child, true, visited);
            }
        }

        private static IEnumerable<PropertyInfo> Relations(Type type) =>
            type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.IsDefined(typeof(RelationshipAttribute), true));

        private static object Read(SQLiteConnection conn, object element, TableMapping mapping, PropertyInfo property, RelationshipAttribute attribute)
        {
            var type = element.GetType();
            var key = mapping.PK?.GetValue(element);
            switch (attribute)
            {
                case ManyToOneAttribute:
                {
                    var target = conn.GetMapping(property.PropertyType);
                    // The foreign key is found only through its ForeignKey attribute's type.
                    // SQLiteNetExtensions also accepts a key property named in the ManyToOne
                    // attribute.
                    var foreignKey = ForeignKey(type, property.PropertyType)?.GetValue(element);
                    return foreignKey == null ? null : conn.Find(foreignKey, target);
                }
                case OneToManyAttribute:
                {
                    // Only a generic property type such as List<T> works here. SQLiteNetExtensions
                    // also fills relations declared as arrays.
                    var elementType = property.PropertyType.GetGenericArguments()[0];
                    var target = conn.GetMapping(elementType);
                    var column = Column(target, ForeignKey(elementType, type));
                    return ToList(elementType, conn.Query(target, $"select * from \"{target.TableName}\" where \"{column}\" = ?", key));
                }
                case ManyToManyAttribute manyToMany:
                {
                    var elementType = property.PropertyType.GetGenericArguments()[0];
                    var target = conn.GetMapping(elementType);
                    var intermediate = conn.GetMapping(manyToMany.IntermediateType);
                    var (origin, destination) = IntermediateColumns(manyToMany, type, elementType);
                    var rows = conn.Query(target,
                        $"select t.* from \"{target.TableName}\" t join \"{intermediate.TableName}\" i on t.\"{target.PK.Name}\" = i.\"{Column(intermediate, destination)}\" " +
                        $"where i.\"{Column(intermediate, origin)}\" = ?", key);
                    return ToList(elementType, rows);
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// The intermediate table's column for this row (origin) and for the linked row (destination).
        /// </summary>
        internal static (PropertyInfo origin, PropertyInfo destination) IntermediateColumns(ManyToManyAttribute attribute, Type originType, Type destinationType)
        {
            var columns = attribute.IntermediateType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => !p.IsDefined(typeof(PrimaryKeyAttribute), true)).ToList();
            var destination = attribute.InverseForeignKey != null
                ? columns.Single(p => p.Name == attribute.InverseForeignKey)
                : columns.Single(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == destinationType);
            var origin = columns.FirstOrDefault(p => p != destination && p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == originType)
                         ?? columns.Single(p => p != destination && (p.PropertyType == typeof(long) || p.PropertyType == typeof(int)) && p.IsDefined(typeof(IndexedAttribute), true));
            return (origin, destination);
        }

        internal static PropertyInfo ForeignKey(Type type, Type foreignType) =>
            type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == foreignType);

        internal static string Column(TableMapping mapping, PropertyInfo property) =>
            mapping.Columns.First(c => c.PropertyName == property.Name).Name;

        private static IList ToList(Type elementType, IEnumerable<object> rows)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var row in rows) list.Add(row);
            return list;
        }
    }

    public static class WriteOperations
    {
        /// <summary>
        /// Deletes the element; with recursive, first the related rows along relations that cascade deletes (for a
        /// many-to-many relation, its intermediate rows too).
        /// </summary>
        public static void Delete(this SQLiteConnection conn, object element, bool recursive)
        {
            if (recursive) DeleteChildren(conn, element, new HashSet<object>(ReferenceEqualityComparer.Instance));
            conn.Delete(element);
        }

        private static void DeleteChildren(SQLiteConnection conn, object element, HashSet<object> visited)
        {
            if (element == null || !visited.Add(element)) return;
            var type = element.GetType();
            var key = conn.GetMapping(type).PK?.GetValue(element);
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var attribute = property.GetCustomAttribute<RelationshipAttribute>(true);
                if (attribute == null || !attribute.CascadeOperations.HasFlag(CascadeOperation.CascadeDelete)) continue;
                ReadOperations.GetChildren(conn, element);
                var value = property.GetValue(element);
                var children = value is IEnumerable list ? list.Cast<object>().ToList() : value == null ? new List<object>() : new List<object> { value };

                if (attribute is ManyToManyAttribute manyToMany)
                {
                    var intermediate = conn.GetMapping(manyToMany.IntermediateType);
                    var (origin, _) = ReadOperations.IntermediateColumns(manyToMany, type, property.PropertyType.GetGenericArguments()[0]);
                    conn.Execute($"delete from \"{intermediate.TableName}\" where \"{ReadOperations.Column(intermediate, origin)}\" = ?", key);
                }

                foreach (var child in children)
                {
                    DeleteChildren(conn, child, visited);
                    conn.Delete(child);
                }
            }
        }
    }
}
