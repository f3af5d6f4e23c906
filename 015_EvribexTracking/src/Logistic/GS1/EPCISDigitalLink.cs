namespace Evribex.Tracking.Logistic.GS1
{
    /// <summary>
    /// Represents a Digital Link with a GTIN (Global Trade Item Number) as the main item identifier.
    /// </summary>
    /// <remarks>
    /// This class extends the base <see cref="DigitalLink"/> class by providing specialized access 
    /// to the GTIN, and optionally, the Case Pack Variant (CPV), Lot, and Serial Number (SSER) 
    /// identifiers associated with the GTIN.
    /// </remarks>
    public class GtinDigitalLink : DigitalLink
    {
        /// <summary>
        /// Gets the GTIN (Global Trade Item Number) of the item.
        /// </summary>
        public string Gtin => this.GetValue(ApplicationIdentifier.Gtin);

        /// <summary>
        /// Gets the optional Case Pack Variant (CPV) for the GTIN.
        /// </summary>
        public string Cpv => this.GetValueOrDefault(ApplicationIdentifier.Cpv);

        /// <summary>
        /// Gets the optional Lot number for the GTIN.
        /// </summary>
        public string Lot => this.GetValueOrDefault(ApplicationIdentifier.Lot);

        /// <summary>
        /// Gets the optional Serial Number (SSER) for the GTIN.
        /// </summary>
        public string Ser => this.GetValueOrDefault(ApplicationIdentifier.Ser);
    }

    /// <summary>
    /// Represents a Digital Link with a SGTIN (Serialized Global Trade Item Number) as the main item identifier.
    /// </summary>
    /// <remarks>
    /// SGTIN is a numeric standard for encoding a unique identifier for every unit of a trade item, 
    /// incorporating serial numbers for uniqueness. This class extends <see cref="GtinDigitalLink"/> 
    /// by requiring the Serial Number of the item. It also implements the <see cref="IGS1SGtin"/> interface 
    /// to reflect its compliance with the SGTIN standard.
    /// </remarks>
    public class SGtinDigitalLink : GtinDigitalLink, IGS1SGtin
    {
        /// <summary>
        /// Hides the optional Ser of GtinDigitalLink with a required lookup, so reading it through
        /// this type throws when the serial is absent, while reading it through a GtinDigitalLink
        /// reference returns null.
        /// </summary>
        public string Ser => this.GetValue(ApplicationIdentifier.Ser);
    }


    /// <summary>
    /// Represents a Digital Link with an ITIP (Individual Trade Item Piece) as the main item identifier.
    /// </summary>
    /// <remarks>
    /// This class extends the base <see cref="DigitalLink"/> class by providing specialized access 
    /// to the ITIP, and optionally, the Case Pack Variant (CPV), Lot, and Serial Number (SSER) 
    /// identifiers associated with the ITIP.
    /// </remarks>
    public class ItipDigitalLink : DigitalLink
    {
        /// <summary>
        /// Gets the ITIP (Individual Trade Item Piece) of the item.
        /// </summary>
        public string Itip => this.GetValue(ApplicationIdentifier.Itip);

        /// <summary>
        /// Gets the optional Case Pack Variant (CPV) for the ITIP.
        /// </summary>
        public string Cpv => this.GetValueOrDefault(ApplicationIdentifier.Cpv);

        /// <summary>
        /// Gets the optional Lot number for the ITIP.
        /// </summary>
        public string Lot => this.GetValueOrDefault(ApplicationIdentifier.Lot);

        /// <summary>
        /// Gets the optional Serial Number (SSER) for the ITIP.
        /// </summary>
        public string Ser => this.GetValueOrDefault(ApplicationIdentifier.Ser);
    }

    /// <summary>
    /// Represents a Digital Link with an SSCC (Serial Shipping Container Code) as the primary container identifier.
    /// </summary>
    /// <remarks>
    /// This class extends the base <see cref="DigitalLink"/> class to provide specialized access 
    /// to the SSCC, which is a unique 18-digit identifier used for tracking logistical units in supply chains.
    /// </remarks>
    public class SsccDigitalLink : DigitalLink
    {
        /// <summary>
        /// Returns null rather than throwing when no SSCC value is present.
        /// </summary>
        public string Sscc => this.GetValueOrDefault(ApplicationIdentifier.Sscc);
    }

    /// <summary>
    /// Represents a Digital Link for a Unique Pack ID (UPUI).
    /// </summary>
    /// <remarks>
    /// This class extends the base <see cref="DigitalLink"/> class by specifically handling GTIN and TPX Code attributes. It provides direct access to these attributes for streamlined usage in contexts that require the specific identification of products.
    /// </remarks>
    public class UpuiDigitalLink : DigitalLink
    {
        /// <summary>
        /// Both values are optional here: a missing GTIN or TPX code yields null instead of an
        /// exception.
        /// </summary>
        public string Gtin => this.GetValueOrDefault(ApplicationIdentifier.Gtin);

        /// <summary>
        /// Read through the same key lookup as the other identifiers, so only the stored value for
        /// this key is returned.
        /// </summary>
        public string TpxCode => this.GetValueOrDefault(ApplicationIdentifier.TpxCode);
    }

}
