/*
 * Business entity row with address, codes, flags and tags, plus its properties and its links to
 * other entities. Properties load, insert and delete with the entity, and parent and linked
 * entities share the BusinessEntityToBusinessEntity join table. Identity follows Id when it is
 * non-zero and Code with Name otherwise, and ordering, equality and hashing all use that rule.
 */
using System;
using System.Collections.Generic;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Extensions;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Storage.Extensions;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("BusinessEntities")]
    public class BusinessEntity : IComparable, IEquatable<BusinessEntity>, IEncryptable {
        [PrimaryKey]
        public int Id { get; set; }

        [MaxLength(510)]
        public string Address1 { get; set; }

        [MaxLength(510)]
        public string Address2 { get; set; }

        [MaxLength(100)]
        public string Zip { get; set; }

        [MaxLength(200)]
        public string City { get; set; }

        [MaxLength(2)]
        public string IsoCountryCode { get; set; }

        public DateTimeOffset LastUpdateDate { get; set; }

        public byte BusinessEntityTypeId { get; set; }

        /// <summary>
        /// Not a column: keeps only the bits of Flags that fall inside LocationMask and reads them
        /// as a TrackingLocationType.
        /// </summary>
        [Ignore]
        public TrackingLocationType TrackingLocationType => (TrackingLocationType)(Flags & FlagExtensions.AsInt(TrackingLocationType.LocationMask));

        [MaxLength(50)]
        public string SystemCode { get; set; }

        [MaxLength(100)]
        public string Gln { get; set; }

        public bool IsDeleted { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public virtual List<BusinessEntityProperty> BusinessEntityProperties { get; set; }

        /// <summary>
        /// Both sides of the link use the same join table. Parents are read through
        /// BusinessEntityId and linked entities through LinkedBusinessEntityId.
        /// </summary>
        [ManyToMany(typeof(BusinessEntityToBusinessEntity), "BusinessEntityId", "LinkedBusinessEntities")]
        public virtual List<BusinessEntity> ParentBusinessEntities { get; set; }

        [ManyToMany(typeof(BusinessEntityToBusinessEntity), "LinkedBusinessEntityId", "ParentBusinessEntities")]
        public virtual List<BusinessEntity> LinkedBusinessEntities { get; set; }

        /// <summary>
        /// Defaults to the resource text TLCode_NotDefined rather than null, while Name defaults to
        /// an empty string.
        /// </summary>
        [MaxLength(50)]
        public string Code { get; set; } = Resources.TLCode_NotDefined;

        [MaxLength(200)]
        public string Name { get; set; } = string.Empty;

        public int Flags { get; set; }

        public string Tags { get; set; }

        public bool IsActive { get; set; }

        public override string ToString()
        {
            return EntityDescription;
        }

        [Ignore]
        public string EntityDescription =>
            !Code.IsNullOrEmpty() ?
                (!Name.IsNullOrEmpty() ? Code + " -  " + Name : Code)
                : (!Name.IsNullOrEmpty() ? Name : "Entity not defined");

        public int CompareTo(object obj)
        {
            // A null argument or one that is not a BusinessEntity returns 1, so this entity sorts
            // after it.
            if (obj == null)
            {
                return 1;
            }
            // Entities are ordered by Id; entities that both have Id 0 are ordered by Code, then Name.
            var other = obj as BusinessEntity;
            if (other == null)
            {
                return 1;
            }

            int result = Id.CompareTo(other.Id);
            // Example: Id 0 against Id 4 returns a negative value here. The string comparisons run
            // only when both Ids are 0, and they are ordinal, so case matters.
            if (result != 0 || Id != 0)
            {
                return result;
            }

            result = string.CompareOrdinal(Code, other.Code);
            return result != 0 ? result : string.CompareOrdinal(Name, other.Name);
        }

        public bool Equals(BusinessEntity other)
        {
            // When this Id is 0, only Name and Code are compared, using case-sensitive string
            // equality.
            return Id != 0 ? other.Id.Equals(Id) : other.Name.Equals(Name) && other.Code.Equals(Code);
        }

        public override int GetHashCode()
        {
            // Example: Id 7 gives the hash of 7. With Id 0 the hash is Code's hash XOR Name's
            // hash, the same fields that Equals compares.
            return Id != 0 ? Id.GetHashCode() : (Code.GetHashCode() ^ Name.GetHashCode());
        }
    }
}
