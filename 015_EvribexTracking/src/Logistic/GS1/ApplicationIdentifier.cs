/*
 * Numbers the GS1 Application Identifiers as integers, so an AI's digits can be read as its
 * member. Leading zeros are lost, so the value does not carry the AI's length: Sscc is 0 for AI 00
 * and Gtin is 1 for AI 01.
 */
namespace Evribex.Tracking.Logistic.GS1
{
    /// <summary>
    /// GS1 Application Identifiers; each value equals the numeric AI (the first id of a multi-id AI).
    /// </summary>
    public enum ApplicationIdentifier
    {
        /// <summary>
        /// Negative so it cannot collide with a real AI, the lowest of which, 00, is 0 here.
        /// </summary>
        Unknown = -1,
        Sscc = 0, Gtin = 1, Content = 2, Lot = 10, ProdDate = 11, DueDate = 12, PackDate = 13,
        BestBeforeDate = 15, SellByDate = 16, ExpiryDate = 17,
        Variant = 20, Ser = 21, Cpv = 22, TpxCode = 235, AdditionalProductId = 240, CustPartNo = 241,
        MtoVariant = 242, Pcn = 243, SecondarySerial = 250, RefToSource = 251, Gdti = 253, Glnx = 254,
        Gcn = 255, VarCount = 30, Count = 37,
        /// <summary>
        /// The fourth digit of these AIs gives the decimal point position, so 3100 stands for 3100
        /// to 3105; the same holds for the 33nn and 39nn rows.
        /// </summary>
        NetWeightVmti = 3100, LengthVmti = 3110, WidthVmti = 3120, DepthVmti = 3130, AreaVmti = 3140,
        NetVolumeVmti = 3150,
        GrossWeight = 3300, LogisticLength = 3310, LogisticWidth = 3320, LogisticDepth = 3330,
        LogisticArea = 3340, LogisticVolume = 3350, MassPerUnitAreaVmti = 3370,
        Amount = 3900, AmountIso = 3910, Price = 3920, PriceIso = 3930, PercentOff = 3940,
        OrderNumber = 400, Ginc = 401, Gsin = 402, Route = 403, ShipTo = 410, BillTo = 411,
        PurchasedFrom = 412, ShipFor = 413, Gln = 414, PayTo = 415, GlnProd = 416, PGln = 417,
        ShipToPost = 420, ShipToPostIso = 421, Origin = 422, CountryInitialProcess = 423,
        CountryProcess = 424, CountryDisassembly = 425, CountryFullProcess = 426, OriginSubdivision = 427,
        NhrnPzn = 710, NhrnCip = 711, NhrnCn = 712, NhrnDrn = 713, NhrnAim = 714,
        Nsn = 7001, MeatCut = 7002, ExpiryTime = 7003, ActivePotency = 7004, CatchArea = 7005,
        FirstFreezeDate = 7006, HarvestDate = 7007, AquaticSpecies = 7008, FishingGearType = 7009,
        ProdMethod = 7010, RefurbLot = 7020, FuncStat = 7021, RevStat = 7022, GiaiAssembly = 7023,
        Processor = 7030, UicExt = 7040, CertificationRef = 7230,
        Dimensions = 8001, CmtNo = 8002, Grai = 8003, Giai = 8004, PricePerUnit = 8005, Itip = 8006,
        Iban = 8007, ProdTime = 8008, OpticalSensor = 8009, Cpid = 8010, Cpsn = 8011, Version = 8012,
        Gmn = 8013, Gsrnp = 8017, Gsrn = 8018, Srin = 8019, RefNo = 8020, ItipContent = 8026,
        CouponIdna = 8110, Points = 8111, PaperlessCouponIdna = 8112,
        /// <summary>
        /// 91 is the first of the company internal AIs, 91 to 99, which share this one member.
        /// </summary>
        Mutual = 90, Internal = 91
    }
}
