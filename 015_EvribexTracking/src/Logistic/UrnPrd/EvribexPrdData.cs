/*
 * Record grouping a product's GTIN, barcode variant and MSku.
 */
namespace Evribex.Tracking.Logistic.UrnPrd;

public record EvribexPrdData
{
    public string Gtin { get; init; } = null!;
    public string BarcodeVariant { get; init; } = null!;
    public string MSku { get; init; } = null!;
}
