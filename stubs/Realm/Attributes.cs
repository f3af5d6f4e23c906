// Stand-in for Realm's model attributes (Realms namespace).
using System;

namespace Realms
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IndexedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoredAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks an IQueryable property that lists the objects whose named link or list property points at this one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BacklinkAttribute : Attribute
    {
        public BacklinkAttribute(string property) => Property = property;

        public string Property { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;

        public PreserveAttribute()
        {
        }

        public PreserveAttribute(bool allMembers, bool conditional)
        {
            AllMembers = allMembers;
            Conditional = conditional;
        }
    }

    /// <summary>
    /// Names the helper of a class whose properties keep their values in the realm once managed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class WovenAttribute : Attribute
    {
        public WovenAttribute(Type helperType) => HelperType = helperType;

        public Type HelperType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WovenPropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// Accessor of a managed object; values are kept by the store here.
    /// </summary>
    public abstract class ManagedAccessor
    {
    }
}

namespace Realms.Weaving
{
    public interface IRealmObjectHelper
    {
        IRealmObjectBase CreateInstance();

        ManagedAccessor CreateAccessor();

        void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults);

        bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out RealmValue value);
    }
}

namespace Realms.Exceptions
{
    public class RealmException : Exception
    {
        public RealmException(string message) : base(message)
        {
        }
    }

    public class RealmMismatchedConfigException : RealmException
    {
        public RealmMismatchedConfigException(string message) : base(message)
        {
        }
    }

    public class RealmFileAccessErrorException : RealmException
    {
        public RealmFileAccessErrorException(string message) : base(message)
        {
        }
    }

    public class RealmInvalidObjectException : RealmException
    {
        public RealmInvalidObjectException(string message) : base(message)
        {
        }
    }

    public class RealmInvalidTransactionException : RealmException
    {
        public RealmInvalidTransactionException(string message) : base(message)
        {
        }
    }

    public class RealmDuplicatePrimaryKeyValueException : RealmException
    {
        public RealmDuplicatePrimaryKeyValueException(string message) : base(message)
        {
        }
    }
}
