/*
 * Persists a mapping between a master product code and an alternate product code for a given
 * customer. It is stored in Realm under a string key that BuildKey composes from those three
 * codes. All three codes are indexed, and every stored string starts as "DEFAULT". Properties use
 * backing fields while unmanaged and Realm storage once managed, and RealmHelper copies the fields
 * in on add and gives Realm the Key. No method here fills Key from the codes, so callers set it
 * themselves, for example with BuildKey.
 */
namespace Evribex.Tracking.Logistic.Mobile.Model;

[Realms.Preserve(AllMembers = true)]
[Realms.Woven(typeof(RProductMapping.RealmHelper))]
public class RProductMapping : Realms.RealmObject
{
    /// <summary>
    /// If it is left as "DEFAULT", every mapping added without an explicit Key shares that one
    /// primary-key value.
    /// </summary>
    private string _key = "DEFAULT";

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
            // Before the mapping is added to a realm the value lives in _key; afterwards it is
            // read from storage.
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
                RaisePropertyChanged("Key");
                return;
            }
            // Primary-key writes on a managed object use SetValueUnique rather than SetValue.
            SetValueUnique("Key", value);
        }
    }


    /// <summary>
    /// Because of the "DEFAULT" seeds, CopyToRealm writes these codes even with skipDefaults,
    /// unless a caller has set one to null.
    /// </summary>
    private string _masterProductCode = "DEFAULT";

    /// <summary>
    /// Gets or sets the MasterProductCode
    /// </summary>
    [Realms.Indexed]
    [PropertyChanged.DoNotNotify]
    [Realms.Preserve]
    [Realms.WovenProperty]
    public string MasterProductCode
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("MasterProductCode");
            }
            return _masterProductCode;
        }
        set
        {
            // Unmanaged writes raise PropertyChanged directly, and DoNotNotify keeps the weaver
            // from adding its own notification.
            if (!IsManaged)
            {
                _masterProductCode = value;
                RaisePropertyChanged("MasterProductCode");
                return;
            }
            SetValue("MasterProductCode", value);
        }
    }


    private string _alternateProductCode = "DEFAULT";

    /// <summary>
    /// Gets or sets the AlternateProductCode
    /// </summary>
    [Realms.Indexed]
    [PropertyChanged.DoNotNotify]
    [Realms.Preserve]
    [Realms.WovenProperty]
    public string AlternateProductCode
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("AlternateProductCode");
            }
            return _alternateProductCode;
        }
        set
        {
            if (!IsManaged)
            {
                _alternateProductCode = value;
                RaisePropertyChanged("AlternateProductCode");
                return;
            }
            SetValue("AlternateProductCode", value);
        }
    }

    private string _customerCode = "DEFAULT";

    /// <summary>
    /// Gets or sets the CustomerCode
    /// </summary>
    [Realms.Indexed]
    [PropertyChanged.DoNotNotify]
    [Realms.Preserve]
    [Realms.WovenProperty]
    public string CustomerCode
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("CustomerCode");
            }
            return _customerCode;
        }
        set
        {
            if (!IsManaged)
            {
                _customerCode = value;
                RaisePropertyChanged("CustomerCode");
                return;
            }
            SetValue("CustomerCode", value);
        }
    }

    /// <summary>
    /// The two dates have no seed and stay at default(DateTimeOffset) until they are set.
    /// </summary>
    private System.DateTimeOffset _recordDate;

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

    private System.DateTimeOffset _lastUpdateDate;

    /// <summary>
    /// Gets or sets the LastUpdateDate
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Realms.Preserve]
    [Realms.WovenProperty]
    public System.DateTimeOffset LastUpdateDate
    {
        get
        {
            if (IsManaged)
            {
                return (System.DateTimeOffset)GetValue("LastUpdateDate");
            }
            return _lastUpdateDate;
        }
        set
        {
            if (!IsManaged)
            {
                _lastUpdateDate = value;
                RaisePropertyChanged("LastUpdateDate");
                return;
            }
            SetValue("LastUpdateDate", value);
        }
    }

    /// <summary>
    /// Builds a key given a master product code, an alternate product code and a customer code.
    /// Any place this key is used must call this method - if changed, the database will need to be deleted
    /// </summary>
    /// <param name="masterCode"></param>
    /// <param name="alternateProductCode"></param>
    /// <param name="custormerCode"></param>
    /// <returns></returns>
    public static string BuildKey(string masterCode, string alternateProductCode, string custormerCode)
    {
        // Joins the parts with hyphens in argument order, so master "M1", alternate "A7" and
        // customer "C9" give "M1-A7-C9". A null part concatenates as empty, so BuildKey("M1",
        // null, "C9") is "M1--C9".
        return masterCode + "-" + alternateProductCode + "-" + custormerCode;
    }

    /// <summary>Generated accessor for object.</summary>
    [Realms.Preserve]
    public RProductMapping() : base()
    { }

    /// <summary>
    /// Realm's helper for this type. It creates instances and copies an unmanaged mapping's fields
    /// into storage when the mapping is added.
    /// </summary>
    private class RealmHelper : Realms.Weaving.IRealmObjectHelper
    {
        public Realms.IRealmObjectBase CreateInstance() => new RProductMapping();
        public Realms.ManagedAccessor CreateAccessor() => null!;

        [Realms.Preserve]
        public void CopyToRealm(Realms.IRealmObjectBase instance, bool update, bool skipDefaults)
        {
            var typedInstance = (RProductMapping)instance;
            // A code is skipped only when skipDefaults is set and the field is null. Key is not
            // copied here because Realm reads it through TryGetPrimaryKeyValue.
            if (!skipDefaults || typedInstance._masterProductCode is not null)
            {
                typedInstance.MasterProductCode = typedInstance._masterProductCode;
            }
            if (!skipDefaults || typedInstance._alternateProductCode is not null)
            {
                typedInstance.AlternateProductCode = typedInstance._alternateProductCode;
            }
            if (!skipDefaults || typedInstance._customerCode is not null)
            {
                typedInstance.CustomerCode = typedInstance._customerCode;
            }
            // Both dates are written whatever skipDefaults is.
            typedInstance.RecordDate = typedInstance._recordDate;
            typedInstance.LastUpdateDate = typedInstance._lastUpdateDate;
        }

        [Realms.Preserve]
        public bool TryGetPrimaryKeyValue(Realms.IRealmObjectBase instance, out Realms.RealmValue value)
        {
            // Always reports a key, the current Key value, which is "DEFAULT" if it was never set.
            value = ((RProductMapping)instance).Key;
            return true;
        }

        [Realms.Preserve]
        public RealmHelper()
        { }
    }
}
