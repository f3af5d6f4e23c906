// Stand-in for Realm's RealmValue: a value of any type the store keeps.
using System;
using MongoDB.Bson;

namespace Realms
{
    public readonly struct RealmValue
    {
        private RealmValue(object value) => Value = value;

        internal object Value { get; }

        public static RealmValue Null => default;

        public bool IsNull => Value == null;

        internal static RealmValue From(object value) => new RealmValue(value);

        public override string ToString() => Value?.ToString() ?? string.Empty;

        public static implicit operator RealmValue(string value) => new RealmValue(value);
        public static implicit operator RealmValue(int value) => new RealmValue(value);
        public static implicit operator RealmValue(int? value) => new RealmValue(value);
        public static implicit operator RealmValue(long value) => new RealmValue(value);
        public static implicit operator RealmValue(long? value) => new RealmValue(value);
        public static implicit operator RealmValue(byte value) => new RealmValue(value);
        public static implicit operator RealmValue(bool value) => new RealmValue(value);
        public static implicit operator RealmValue(bool? value) => new RealmValue(value);
        public static implicit operator RealmValue(double value) => new RealmValue(value);
        public static implicit operator RealmValue(double? value) => new RealmValue(value);
        public static implicit operator RealmValue(float value) => new RealmValue(value);
        public static implicit operator RealmValue(decimal value) => new RealmValue(value);
        public static implicit operator RealmValue(decimal? value) => new RealmValue(value);
        public static implicit operator RealmValue(DateTimeOffset value) => new RealmValue(value);
        public static implicit operator RealmValue(DateTimeOffset? value) => new RealmValue(value);
        public static implicit operator RealmValue(ObjectId value) => new RealmValue(value);
        public static implicit operator RealmValue(ObjectId? value) => new RealmValue(value);

        public static explicit operator string(RealmValue value) => (string)value.Value;
        /// <summary>
        /// A null value gives 0 here, and any value that Convert accepts is converted. Realm's
        /// RealmValue instead throws an InvalidCastException when the stored value is not of the
        /// cast's type. The other casts to non-nullable types here likewise turn null into 0,
        /// false, default or ObjectId.Empty.
        /// </summary>
        public static explicit operator int(RealmValue value) => Convert.ToInt32(value.Value ?? 0);
        public static explicit operator int?(RealmValue value) => value.Value == null ? null : Convert.ToInt32(value.Value);
        public static explicit operator long(RealmValue value) => Convert.ToInt64(value.Value ?? 0L);
        public static explicit operator byte(RealmValue value) => Convert.ToByte(value.Value ?? 0);
        public static explicit operator bool(RealmValue value) => value.Value != null && (bool)value.Value;
        public static explicit operator bool?(RealmValue value) => (bool?)value.Value;
        public static explicit operator double(RealmValue value) => Convert.ToDouble(value.Value ?? 0d);
        public static explicit operator double?(RealmValue value) => value.Value == null ? null : Convert.ToDouble(value.Value);
        public static explicit operator decimal(RealmValue value) => Convert.ToDecimal(value.Value ?? 0m);
        public static explicit operator decimal?(RealmValue value) => value.Value == null ? null : Convert.ToDecimal(value.Value);
        public static explicit operator DateTimeOffset(RealmValue value) => value.Value == null ? default : (DateTimeOffset)value.Value;
        public static explicit operator DateTimeOffset?(RealmValue value) => (DateTimeOffset?)value.Value;
        public static explicit operator ObjectId(RealmValue value) => value.Value == null ? ObjectId.Empty : (ObjectId)value.Value;
        public static explicit operator ObjectId?(RealmValue value) => (ObjectId?)value.Value;
    }
}
