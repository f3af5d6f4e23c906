namespace Evribex.Tracking.Logistic.Shared.Enums
{
    /// <summary>
    /// Item types of the legacy item-type table; the serialized ones keep the ids of MinimalSerializedCode.KnownItemTypes.
    /// </summary>
    public enum LegacyItemType
    {
        UnknownTrackedItem = 0,
        QuantityItems = 1,
        SGTINItems = 0x2,
        SSCCItems = 0x3,
        Gtin = 0x4,
        JALVEVOMasterCase = 0xb,
        DigitalLinkSgtin = 0x13,
        Supi12 = 0x17,
        TpxGtin = 0x19,
        SolvatiaOldMasterCase = 0x1a
    }
}
