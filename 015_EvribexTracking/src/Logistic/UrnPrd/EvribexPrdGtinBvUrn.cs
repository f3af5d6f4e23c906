namespace Evribex.Tracking.Logistic.UrnPrd;

/// <summary>
/// GTIN plus barcode variant URN, for example gtin 123 and bv 01 give
/// urn:evribex:id:prd:gtin:bv:123.01, the form that TryParse reads back.
/// </summary>
public class EvribexPrdGtinBvUrn : EvribexPrdUrn<EvribexPrdGtinBvUrn>, IGtinBvUrn
{
    public EvribexPrdGtinBvUrn(string gtin, string bv)
    {
        Gtin = gtin;
        BarcodeVariant = bv;
    }

    public string Gtin { get; init; }
    public string BarcodeVariant { get; init; }

    public override string ToString() => $"urn:evribex:id:prd:gtin:bv:{NamespaceSpecificString.Escape(Gtin)}.{NamespaceSpecificString.Escape(BarcodeVariant)}";
}
