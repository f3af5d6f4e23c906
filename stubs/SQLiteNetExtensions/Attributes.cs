// Stand-in for SQLiteNetExtensions' relationship attributes: a relation property is ignored by sqlite-net itself.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>
    /// Marks the property that holds the primary key of a row of the foreign type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType) => ForeignType = foreignType;

        public Type ForeignType { get; }
    }

    /// <summary>
    /// A list of the rows of the element type whose foreign key to this type holds this row's key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// The row whose key this row's foreign key to the property's type holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ManyToOneAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// A list of the rows linked to this one through the rows of an intermediate table; inverseForeignKey names its
    /// column that holds the linked row's key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType, string inverseForeignKey = null, string inverseProperty = null)
        {
            IntermediateType = intermediateType;
            InverseForeignKey = inverseForeignKey;
            InverseProperty = inverseProperty;
        }

        public Type IntermediateType { get; }

        public string InverseForeignKey { get; }

        public string InverseProperty { get; }
    }
}
