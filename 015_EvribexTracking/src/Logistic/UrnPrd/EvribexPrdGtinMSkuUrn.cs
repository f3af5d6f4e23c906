/*
 * Product URN from a GTIN and an MSku, each escaped on its own and joined by a dot.
 */
namespace Evribex.Tracking.Logistic.UrnPrd;

public class EvribexPrdGtinMSkuUrn : EvribexPrdUrn<EvribexPrdGtinMSkuUrn>, IGtinUrn, IMSkuUrn
{
    public EvribexPrdGtinMSkuUrn(string gtin, string msku)
    {
        Gtin = gtin;
        // Stored as given, without the TruncateDotDigits step that EvribexPrdMSkuUrn applies.
        MSku = msku;
    }

    public string Gtin { get; init; }
    public string MSku { get; init; }

    public override string ToString() => $"urn:evribex:id:prd:gtin:msku:{NamespaceSpecificString.Escape(Gtin)}.{NamespaceSpecificString.Escape(MSku)}";
}
