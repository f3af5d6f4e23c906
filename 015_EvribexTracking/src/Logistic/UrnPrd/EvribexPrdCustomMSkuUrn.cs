/*
 * Builds a product URN whose local name is the hierarchy alias, placed after NamespacePrefix,
 * followed by a colon and the escaped, truncated identifier.
 */
namespace Evribex.Tracking.Logistic.UrnPrd;

public class EvribexPrdCustomMSkuUrn : EvribexPrdUrn<EvribexPrdCustomMSkuUrn>, IMSkuUrn
{
    public EvribexPrdCustomMSkuUrn(string productHierarchyAlias, string productHierarchyIdentifier)
    {
        MSkuLocalName = productHierarchyAlias;
        // The identifier is truncated the same way as in EvribexPrdMSkuUrn.
        MSku = EvribexPrdUrn.TruncateDotDigits(productHierarchyIdentifier, 1);
    }

    public string MSkuLocalName { get; init; }
    public string MSku { get; init; }

    public override string ToString() => $"{NamespacePrefix}{MSkuLocalName}:{NamespaceSpecificString.Escape(MSku)}";
}
