/*
 * Persists a product in Realm under an integer ProductId primary key, with indexed code, barcode,
 * customer and validity-date fields for lookups. Every stored property follows the same pattern:
 * unmanaged instances use private backing fields, several seeded with values such as "Unknown" and
 * string.Empty, and managed instances read and write through Realm. RealmHelper copies those
 * backing fields into the database when an unmanaged product is added and supplies ProductId as
 * the key. ProductDescription builds a display label that is not stored and that ToString returns.
 * Equals and GetHashCode compare products by id, or by code when neither has an id.
 */
using System;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model;

[Preserve(AllMembers = true)]
[Woven(typeof(RProduct.RealmHelper))]
public class RProduct : RealmObject, IEquatable<RProduct>
{
    /// <summary>
    /// Defaults to 0, which Equals and GetHashCode treat as having no id, so they fall back to
    /// ProductCode.
    /// </summary>
    private int _productId;

    /// <summary>
    /// Gets or sets the ProductId
    /// </summary>
    [PrimaryKey]
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public int ProductId
    {
        get
        {
            // Same split as every stored property below: before the product is added the value
            // lives in _productId, and afterwards it is read from the realm.
            if (IsManaged)
            {
                return (int)GetValue("ProductId");
            }
            return _productId;
        }
        // Unmanaged writes raise PropertyChanged directly, and DoNotNotify stops the
        // PropertyChanged weaver from adding its own notification as well.
        set
        {
            if (!IsManaged)
            {
                _productId = value;
                RaisePropertyChanged("ProductId");
                return;
            }
            // Primary-key writes on a managed object go through SetValueUnique instead of
            // SetValue.
            SetValueUnique("ProductId", value);
        }
    }

    /// <summary>
    /// Seeded with "Unknown" so an unmanaged product starts with a non-null code. Because it is
    /// non-null, CopyToRealm stores it even with skipDefaults unless a caller has set it to null.
    /// </summary>
    private string _productCode = "Unknown";
    
    /// <summary>
    /// Gets or sets the ProductCode
    /// </summary>
    [Indexed]
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string ProductCode
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("ProductCode");
            }
            return _productCode;
        }
        set
        {
            if (!IsManaged)
            {
                _productCode = value;
                RaisePropertyChanged("ProductCode");
                return;
            }
            SetValue("ProductCode", value);
        }
    }

    /// <summary>
    /// Starts empty rather than null, so ProductDescription's IsNullOrEmpty checks fall through to
    /// the code alone.
    /// </summary>
    private string _description = string.Empty;
    
    /// <summary>
    /// Gets or sets the Description
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string Description
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("Description");
            }
            return _description;
        }
        set
        {
            if (!IsManaged)
            {
                _description = value;
                RaisePropertyChanged("Description");
                return;
            }
            SetValue("Description", value);
        }
    }

    /// <summary>
    /// "Undefined" is the unit name stored for products that never set one.
    /// </summary>
    private string _unitTypeName = "Undefined";
    
    /// <summary>
    /// Gets or sets the UnitTypeName
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string UnitTypeName
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("UnitTypeName");
            }
            return _unitTypeName;
        }
        set
        {
            if (!IsManaged)
            {
                _unitTypeName = value;
                RaisePropertyChanged("UnitTypeName");
                return;
            }
            SetValue("UnitTypeName", value);
        }
    }

    /// <summary>
    /// BarcodeNumber and BarcodeVariant are indexed and start empty, so an unmanaged product's
    /// barcode fields are non-null until a caller sets them to null.
    /// </summary>
    private string _barcodeNumber = string.Empty;
    
    /// <summary>
    /// Gets or sets the BarcodeNumber
    /// </summary>
    [Indexed]
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string BarcodeNumber
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("BarcodeNumber");
            }
            return _barcodeNumber;
        }
        set
        {
            if (!IsManaged)
            {
                _barcodeNumber = value;
                RaisePropertyChanged("BarcodeNumber");
                return;
            }
            SetValue("BarcodeNumber", value);
        }
    }

    private string _barcodeVariant = string.Empty;
    
    /// <summary>
    /// Gets or sets the BarcodeVariant
    /// </summary>
    [Indexed]
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string BarcodeVariant
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("BarcodeVariant");
            }
            return _barcodeVariant;
        }
        set
        {
            if (!IsManaged)
            {
                _barcodeVariant = value;
                RaisePropertyChanged("BarcodeVariant");
                return;
            }
            SetValue("BarcodeVariant", value);
        }
    }

    /// <summary>
    /// A zero count counts as a default and is skipped by CopyToRealm when skipDefaults is set.
    /// </summary>
    private int _nbUnits;

    /// <summary>
    /// Gets or sets the NbUnits
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public int NbUnits
    {
        get
        {
            if (IsManaged)
            {
                return (int)GetValue("NbUnits");
            }
            return _nbUnits;
        }
        set
        {
            if (!IsManaged)
            {
                _nbUnits = value;
                RaisePropertyChanged("NbUnits");
                return;
            }
            SetValue("NbUnits", value);
        }
    }

    /// <summary>
    /// Unlike the string fields above, CustomerCode, SystemOrigin and the two design-market fields
    /// start as null. With skipDefaults they are written to the realm only once they have been set.
    /// </summary>
    private string _customerCode;
    
    /// <summary>
    /// Gets or sets the CustomerCode
    /// </summary>
    [Indexed]
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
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
    private string _systemOrigin;
    /// <summary>
    /// Gets or sets the SystemOrigin
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string SystemOrigin
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("SystemOrigin");
            }
            return _systemOrigin;
        }
        set
        {
            if (!IsManaged)
            {
                _systemOrigin = value;
                RaisePropertyChanged("SystemOrigin");
                return;
            }
            SetValue("SystemOrigin", value);
        }
    }
    private string _designMarketCode;
    /// <summary>
    /// Gets or sets the DesignMarketCode
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string DesignMarketCode
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("DesignMarketCode");
            }
            return _designMarketCode;
        }
        set
        {
            if (!IsManaged)
            {
                _designMarketCode = value;
                RaisePropertyChanged("DesignMarketCode");
                return;
            }
            SetValue("DesignMarketCode", value);
        }
    }
    private string _designMarketDescription;
    /// <summary>
    /// Gets or sets the DesignMarketDescription
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public string DesignMarketDescription
    {
        get
        {
            if (IsManaged)
            {
                return (string)GetValue("DesignMarketDescription");
            }
            return _designMarketDescription;
        }
        set
        {
            if (!IsManaged)
            {
                _designMarketDescription = value;
                RaisePropertyChanged("DesignMarketDescription");
                return;
            }
            SetValue("DesignMarketDescription", value);
        }
    }

    /// <summary>
    /// ValidFromDate is indexed. Like RecordDate and LastUpdateDate, CopyToRealm writes it whatever
    /// skipDefaults is.
    /// </summary>
    private DateTimeOffset _validFromDate;
    
    /// <summary>
    /// Gets or sets the ValidFromDate
    /// </summary>
    [Indexed]
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public DateTimeOffset ValidFromDate
    {
        get
        {
            if (IsManaged)
            {
                return (DateTimeOffset)GetValue("ValidFromDate");
            }
            return _validFromDate;
        }
        set
        {
            if (!IsManaged)
            {
                _validFromDate = value;
                RaisePropertyChanged("ValidFromDate");
                return;
            }
            SetValue("ValidFromDate", value);
        }
    }

    /// <summary>
    /// Defaults to false, so with skipDefaults CopyToRealm writes it only when it is true.
    /// </summary>
    private bool _isDeleted;
    
    /// <summary>
    /// Gets or sets the IsDeleted
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public bool IsDeleted
    {
        get
        {
            if (IsManaged)
            {
                return (bool)GetValue("IsDeleted");
            }
            return _isDeleted;
        }
        set
        {
            if (!IsManaged)
            {
                _isDeleted = value;
                RaisePropertyChanged("IsDeleted");
                return;
            }
            SetValue("IsDeleted", value);
        }
    }

    /// <summary>
    /// RecordDate and LastUpdateDate are plain stored values; nothing in this type sets them
    /// automatically.
    /// </summary>
    private DateTimeOffset _recordDate;
    /// <summary>
    /// Gets or sets the RecordDate
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public DateTimeOffset RecordDate
    {
        get
        {
            if (IsManaged)
            {
                return (DateTimeOffset)GetValue("RecordDate");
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

    private DateTimeOffset _lastUpdateDate;
    /// <summary>
    /// Gets or sets the LastUpdateDate
    /// </summary>
    [PropertyChanged.DoNotNotify]
    [Preserve]
    [WovenProperty]
    public DateTimeOffset LastUpdateDate
    {
        get
        {
            if (IsManaged)
            {
                return (DateTimeOffset)GetValue("LastUpdateDate");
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

    public override string ToString()
    {
        // Returns ProductDescription, so any string conversion of a product shows the same label.
        return $"{this.ProductDescription}";
    }

    /// <summary>
    /// Marked Ignored, so Realm does not store this label; it is rebuilt from ProductCode and
    /// Description on every read.
    /// </summary>
    [Ignored]
    public string ProductDescription
    {
        get
        {
            // There are four cases. Code "P1" with description "Box" gives "P1 -  Box", with two
            // spaces after the hyphen. Code only gives "P1", description only gives "Box", and
            // neither gives "Product not defined".
            if (this.ProductCode != null && !string.IsNullOrEmpty(this.ProductCode))
            {
                if (!string.IsNullOrEmpty(this.Description))
                {
                    return $"{this.ProductCode} -  {this.Description}";
                }
                else
                {
                    return $"{this.ProductCode}";
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(this.Description))
                {
                    return $"{this.Description}";
                }
                else
                {
                    return "Product not defined";
                }
            }
        }
    }

    /// <summary>
    /// Products with id 5 and id 5 are equal even if their codes differ. A product with id 5 is not
    /// equal to one with id 0, whatever their codes.
    /// </summary>
    public bool Equals(RProduct other)
    {
        // When either ProductId is non-zero, ids are compared and codes are ignored. When both
        // are 0, codes are compared with ordinal, case-sensitive string equality.
        if (this.ProductId != 0 || other.ProductId != 0)
            return other.ProductId.Equals(this.ProductId);

        return string.Equals(other.ProductCode, this.ProductCode);
    }

    public override int GetHashCode()
    {
        // Mirrors Equals: a non-zero id hashes by id alone, so products that are equal by id share
        // a hash whatever their codes.
        if (ProductId != 0)
        {
            return ProductId.GetHashCode();
        }

        // With id 0, equal codes give equal hashes, which matches the code comparison in Equals.
        if (this.ProductCode != null)
            return this.ProductCode.GetHashCode();

        // A null code with id 0 hashes like the string "Unknown", the same value as a product that
        // kept the default code.
        return "Unknown".GetHashCode();
    }

    /// <summary>Generated accessor for object.</summary>
    [Realms.Preserve]
    public RProduct() : base()
    { }

    /// <summary>
    /// Realm's helper for this type. It creates instances and copies an unmanaged product's fields
    /// into storage when the product is added.
    /// </summary>
    private class RealmHelper : Realms.Weaving.IRealmObjectHelper
    {
        public Realms.IRealmObjectBase CreateInstance() => new RProduct();
        public Realms.ManagedAccessor CreateAccessor() => null!;

        [Realms.Preserve]
        public void CopyToRealm(Realms.IRealmObjectBase instance, bool update, bool skipDefaults)
        {
            var typedInstance = (RProduct)instance;
            // Each guarded field is written unless skipDefaults is set and the field holds its
            // type default (null, 0 or false). ProductId is not copied here because Realm takes it
            // from TryGetPrimaryKeyValue.
            if (!skipDefaults || typedInstance._productCode is not null)
            {
                typedInstance.ProductCode = typedInstance._productCode;
            }
            if (!skipDefaults || typedInstance._description is not null)
            {
                typedInstance.Description = typedInstance._description;
            }
            if (!skipDefaults || typedInstance._unitTypeName is not null)
            {
                typedInstance.UnitTypeName = typedInstance._unitTypeName;
            }
            if (!skipDefaults || typedInstance._barcodeNumber is not null)
            {
                typedInstance.BarcodeNumber = typedInstance._barcodeNumber;
            }
            if (!skipDefaults || typedInstance._barcodeVariant is not null)
            {
                typedInstance.BarcodeVariant = typedInstance._barcodeVariant;
            }
            if (!skipDefaults || typedInstance._nbUnits != 0)
            {
                typedInstance.NbUnits = typedInstance._nbUnits;
            }
            if (!skipDefaults || typedInstance._customerCode is not null)
            {
                typedInstance.CustomerCode = typedInstance._customerCode;
            }
            if (!skipDefaults || typedInstance._systemOrigin is not null)
            {
                typedInstance.SystemOrigin = typedInstance._systemOrigin;
            }
            if (!skipDefaults || typedInstance._designMarketCode is not null)
            {
                typedInstance.DesignMarketCode = typedInstance._designMarketCode;
            }
            if (!skipDefaults || typedInstance._designMarketDescription is not null)
            {
                typedInstance.DesignMarketDescription = typedInstance._designMarketDescription;
            }
            // The three DateTimeOffset fields have no default check and are always written.
            typedInstance.ValidFromDate = typedInstance._validFromDate;
            // IsDeleted is tested by its own value, since false is the bool default that
            // skipDefaults skips.
            if (!skipDefaults || typedInstance._isDeleted)
            {
                typedInstance.IsDeleted = typedInstance._isDeleted;
            }
            typedInstance.RecordDate = typedInstance._recordDate;
            typedInstance.LastUpdateDate = typedInstance._lastUpdateDate;
        }

        [Realms.Preserve]
        public bool TryGetPrimaryKeyValue(Realms.IRealmObjectBase instance, out Realms.RealmValue value)
        {
            // Always reports a key, so an unset ProductId supplies 0 as the key value.
            value = ((RProduct)instance).ProductId;
            return true;
        }

        [Realms.Preserve]
        public RealmHelper()
        { }
    }
}
