namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Kinds of codes, named as the server's item type descriptors name them (parsed ignoring case); a descriptor's id
    /// is the value. The order of the values is the resolvers' priority.
    /// </summary>
    public enum ItemType : byte
    {
        Unknown = 0,
        Sgtin,
        Sscc,
        Regex,
        TpdPack,
        JalvevoPallet,
        JALVEVOMasterCase,
        JALVEVOCarton,
        Gtin,
        DorveraCard,
        DigitalLink,
        JalberexSparePart,
        Supi12,
        LORVARENMasterCase,
        CCTMasterCase,
        CCTBundle,
        CNMasterCase,
        CNBundle,
        CNPack,
        LORVARENCarton,
        CNCarton,
        CNMasterPack,
        DorveraCardV1,
        GSCode,
        Gtin1DTrackedItem,
        Gtin2DTrackedItem,
        BatchNok,
        JalvevoCodePallet,
        SOLVATIAPallet,
        EpcClass,

        /// <summary>
        /// A descriptor whose name is no known type.
        /// </summary>
        Undefined = byte.MaxValue,

        // Other spellings of the same types.
        Unidentified = Unknown,
        JALVEVOPallet = JalvevoPallet
    }
}
