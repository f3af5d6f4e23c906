namespace Evribex.Tracking.Logistic.UrnPrd
{
    /// <summary>
    /// A product URN that names a GTIN.
    /// </summary>
    public interface IGtinUrn
    {
        string Gtin { get; }
    }

    /// <summary>
    /// A product URN that names a GTIN and its barcode variant.
    /// </summary>
    public interface IGtinBvUrn : IGtinUrn
    {
        string BarcodeVariant { get; }
    }

    /// <summary>
    /// A product URN that names a master SKU.
    /// </summary>
    public interface IMSkuUrn
    {
        string MSku { get; }
    }
}
