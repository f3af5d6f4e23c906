/*
 * Product URN for a GTIN alone, escaped through NamespaceSpecificString after the gtin prefix.
 */
namespace Evribex.Tracking.Logistic.UrnPrd;

public class EvribexPrdGtinUrn : EvribexPrdUrn<EvribexPrdGtinUrn>, IGtinUrn
{
    public EvribexPrdGtinUrn(string gtin) => Gtin = gtin;

    public string Gtin { get; init; }

    public override string ToString() => $"urn:evribex:id:prd:gtin:{NamespaceSpecificString.Escape(Gtin)}";
}
