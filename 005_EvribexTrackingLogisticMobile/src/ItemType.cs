namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Kinds of codes, named as the server's item type descriptors name them (parsed ignoring case); a descriptor's id
    /// is the value, as MinimalSerializedCode.KnownItemTypes numbers the server's types. The order of the values is the
    /// resolvers' priority.
    /// </summary>
    public enum ItemType : byte
    {
        Unknown = 0,
        Sgtin = 2,
        Sscc,
        Regex,
        TpdPack,
        JalvevoPallet,
        JALVEVOMasterCase = 11,
        JALVEVOCarton,
        Gtin,
        DorveraCard = 15,
        DigitalLink = 19,
        JalberexSparePart,
        Supi12 = 23,
        LORVARENMasterCase,
        TpxGtin,
        SolvatiaOldMasterCase,
        CCTMasterCase,
        CCTBundle,
        CNMasterCase,
        CNBundle,
        CNPack,
        LORVARENCarton,
        CNCarton,
        CNMasterPack,
        DorveraCardV1,
        BatchNok,
        JalvevoCodePallet,
        SOLVATIAPallet,
        EpcClass,

        /// <summary>
        /// A descriptor whose name is no known type.
        /// </summary>
        Undefined = byte.MaxValue,

        // Other spellings of the same types: the server's names, and the kinds the resolvers give the items of a
        // descriptor's type (an item's type id is its descriptor's id).
        Unidentified = Unknown,
        JALVEVOPallet = JalvevoPallet,
        SGTINItems = Sgtin,
        Gtin2DTrackedItem = Sgtin,
        GSCode = Sscc,
        Gtin1DTrackedItem = Regex,
        DigitalLinkSgtin = DigitalLink
    }
}
