/*
 * Stores a notification record in Realm, one per pair of item code and notification type, with
 * BuildKey folding the pair into the string primary key. Each property uses its private backing
 * field while the object is unmanaged, and Realm's GetValue/SetValue once it is managed. When an
 * unmanaged instance is added, RealmHelper.CopyToRealm writes the backing fields into storage and
 * TryGetPrimaryKeyValue gives Realm the Key. Set ItemCode and NotificationType, then call SetKey,
 * before adding an instance.
 */
namespace Evribex.Tracking.Logistic.Mobile.Model;

[Realms.Preserve(AllMembers = true)]
[Realms.Woven(typeof(RNotification.RealmHelper))]
public class RNotification : Realms.RealmObject
{
    /// <summary>
    /// Backing fields hold values only while the object is unmanaged. Once it is managed, the
    /// getters ignore them and read from the realm.
    /// </summary>
    private string _key;
    private string _itemCode;
    private int _notificationType;
    private System.DateTimeOffset _recordDate;
    private string _flaggedItemType;

    /// <summary>
    /// Gets or sets the Key
    /// </summary>
    [Realms.PrimaryKey]
    [PropertyChanged.DoNotNotify]
    [Realms.Preserve]
    [Realms.WovenProperty]
    public string Key
    {
        get
        {
            // IsManaged is true after the object has been added to a realm. Before that, the
            // backing field is the only copy of the value.
            if (IsManaged)
            {
                return (string)GetValue("Key");
            }
            return _key;
        }
        set
        {
            if (!IsManaged)
            {
                _key = value;
                // Unmanaged setters raise PropertyChanged themselves, and the DoNotNotify
                // attribute keeps the PropertyChanged weaver from adding a second notification.
                RaisePropertyChanged("Key");
                return;
            }
            // The primary key is written with SetValueUnique rather than SetValue, the Realm call
            // used for primary-key properties.
            SetValueUnique("Key", value);
        }
    }
    /// <summary>
    /// Gets or sets the ItemCode
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Realms.Preserve]
    [Realms.WovenProperty]
    public string ItemCode
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("ItemCode");
            }
            return _itemCode;
        }
        set
        {
            if (!IsManaged)
            {
                _itemCode = value;
                RaisePropertyChanged("ItemCode");
                return;
            }
            SetValue("ItemCode", value);
        }
    }
    /// <summary>
    /// Gets or sets the NotificationType
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Realms.Preserve]
    [Realms.WovenProperty]
    public int NotificationType
    {
        get
        {
            if (IsManaged)
            {
                return (int)GetValue("NotificationType");
            }
            return _notificationType;
        }
        set
        {
            if (!IsManaged)
            {
                _notificationType = value;
                RaisePropertyChanged("NotificationType");
                return;
            }
            SetValue("NotificationType", value);
        }
    }
    /// <summary>
    /// Gets or sets the RecordDate
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Realms.Preserve]
    [Realms.WovenProperty]
    public System.DateTimeOffset RecordDate
    {
        get
        {
            if (IsManaged)
            {
                return (System.DateTimeOffset)GetValue("RecordDate");
            }
            return _recordDate;
        }
        set
        {
            if (!IsManaged)
            {
                _recordDate = value;
                RaisePropertyChanged("RecordDate");
                return;
            }
            SetValue("RecordDate", value);
        }
    }
    /// <summary>
    /// Gets or sets the FlaggedItemType
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Realms.Preserve]
    [Realms.WovenProperty]
    public string FlaggedItemType
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("FlaggedItemType");
            }
            return _flaggedItemType;
        }
        set
        {
            if (!IsManaged)
            {
                _flaggedItemType = value;
                RaisePropertyChanged("FlaggedItemType");
                return;
            }
            SetValue("FlaggedItemType", value);
        }
    }

    /// <summary>
    /// Builds a key given an item code and a notification type.
    /// Any place this key is used must call this method - if changed, the database will need to be deleted
    /// </summary>
    /// <param name="itemCode"></param>
    /// <param name="notificationType"></param>
    /// <returns></returns>
    public static string BuildKey(string itemCode, int notificationType)
    {
        // Joins the two parts with a hyphen, so itemCode "A100" and type 3 give "A100-3". A null
        // itemCode formats as empty and gives "-3".
        return string.Format("{0}-{1}", itemCode, notificationType);
    }

    /// <summary>
    /// Setting key is required when notification is added.
    /// </summary>
    /// <returns></returns>
    public RNotification SetKey()
    {
        // Reads the current ItemCode and NotificationType, so both must be set before this call.
        // Changing either afterwards leaves Key out of date until SetKey runs again. Returns this
        // so the call can be chained.
        Key = BuildKey(ItemCode, NotificationType);
        return this;
    }

    /// <summary>Generated accessor for object.</summary>
    [Realms.Preserve]
    public RNotification() : base()
    { }

    /// <summary>
    /// Realm uses this helper to create instances and to copy an unmanaged instance's state into
    /// the database when it is added.
    /// </summary>
    private class RealmHelper : Realms.Weaving.IRealmObjectHelper
    {
        public Realms.IRealmObjectBase CreateInstance() => new RNotification();
        public Realms.ManagedAccessor CreateAccessor() => null!;

        [Realms.Preserve]
        public void CopyToRealm(Realms.IRealmObjectBase instance, bool update, bool skipDefaults)
        {
            var typedInstance = (RNotification)instance;
            // With skipDefaults set, fields still at their type default (a null string or 0) are
            // not written; otherwise every field is written. Key is not copied here because Realm
            // gets it from TryGetPrimaryKeyValue.
            if (!skipDefaults || typedInstance._itemCode is not null)
            {
                typedInstance.ItemCode = typedInstance._itemCode;
            }
            if (!skipDefaults || typedInstance._notificationType != 0)
            {
                typedInstance.NotificationType = typedInstance._notificationType;
            }
            // RecordDate has no default check, so it is written even when it holds
            // default(DateTimeOffset).
            typedInstance.RecordDate = typedInstance._recordDate;
            if (!skipDefaults || typedInstance._flaggedItemType is not null)
            {
                typedInstance.FlaggedItemType = typedInstance._flaggedItemType;
            }
        }

        [Realms.Preserve]
        public bool TryGetPrimaryKeyValue(Realms.IRealmObjectBase instance, out Realms.RealmValue value)
        {
            value = ((RNotification)instance).Key;
            return true;
        }

        [Realms.Preserve]
        public RealmHelper()
        { }
    }
}
