/*
 * Product URN for an MSku, cut by TruncateDotDigits with argument 1 when constructed and escaped
 * when printed.
 */
namespace Evribex.Tracking.Logistic.UrnPrd;

public class EvribexPrdMSkuUrn : EvribexPrdUrn<EvribexPrdMSkuUrn>, IMSkuUrn
{
    public EvribexPrdMSkuUrn(string msku) => MSku = EvribexPrdUrn.TruncateDotDigits(msku, 1);

    public string MSku { get; init; }

    public override string ToString() => $"urn:evribex:id:prd:msku:{NamespaceSpecificString.Escape(MSku)}";
}
