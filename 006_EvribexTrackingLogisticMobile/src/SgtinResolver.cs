/*
 * Resolves a GS1 element string that carries both a serial number and a GTIN. Lot, production
 * date, variant and reference number are optional and default to empty. If the lot, serial and
 * reference number have the exact digit counts tested below, the result is BatchNok. Otherwise it
 * is a Gtin2DTrackedItem with every field filled.
 */
using Evribex.Tracking.Logistic.GS1;
using static Evribex.Tracking.Logistic.GS1.AI;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class SgtinResolver : IItemResolver
    {
        public ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string code)
        {
            // The parse checks field lengths and digital signatures, and any failure gives an
            // unknown item.
            if (!ElementString.TryParse(code, out ElementString? result, ParseOptions.CheckLengths | ParseOptions.CheckDigitalSignatures))
            {
                return ResolverResult.UnknownTrackedItem();
            }
            // Serial number is mandatory.
            if (!result.TryGetValue(ApplicationIdentifier.Ser, out IValue? snValue))
            {
                return ResolverResult.UnknownTrackedItem();
            }
            var serialNumber = snValue.Value;
            // GTIN is mandatory as well.
            if (!result.TryGetValue(ApplicationIdentifier.Gtin, out IValue? gtinValue))
            {
                return ResolverResult.UnknownTrackedItem();
            }
            var gtin = gtinValue.Value;
            // The return value is ignored; a missing lot leaves the field empty.
            result.TryGetValue(ApplicationIdentifier.Lot, out IValue? batchValue);
            var batchIdentification = string.Empty;
            if (batchValue != null)
            {
                batchIdentification = batchValue.Value;
            }

            result.TryGetValue(ApplicationIdentifier.ProdDate, out IValue? productionDateValue);
            var productionDate = string.Empty;
            if (productionDateValue != null)
            {
                productionDate = productionDateValue.Value;
            }

            result.TryGetValue(ApplicationIdentifier.Variant, out IValue? variantValue);
            var barcodeVariant = string.Empty;
            if (variantValue != null)
            {
                barcodeVariant = variantValue.Value;
            }

            result.TryGetValue(ApplicationIdentifier.RefNo, out IValue? productCodeValue);
            var productCode = string.Empty;
            if (productCodeValue != null)
            {
                productCode = productCodeValue.Value;
            }
            // validation length
            if (!string.IsNullOrEmpty(gtin) && gtin.Length > 0
                && !string.IsNullOrEmpty(batchIdentification) && batchIdentification.Length == 8 && batchIdentification.IsAllDigits()
                && !string.IsNullOrEmpty(serialNumber) && serialNumber.Length == 6 && serialNumber.IsAllDigits()
                && !string.IsNullOrEmpty(productCode) && productCode.Length == 8 && productCode.IsAllDigits())
            {
                    // This branch names the type after the enum value rather than the descriptor,
                    // and drops variant and production date.
                    return new ResolverResult(ItemType.BatchNok)
                    {
                        ItemTypeName = ItemType.BatchNok.ToString(),
                        GTIN = gtin,
                        OriginalItemCode = code,
                        ItemCodes = new List<string> { code },
                        BarcodeVariant = string.Empty,
                        ProductCode = productCode,
                        BatchIdentification = batchIdentification,
                        SerialNumber = serialNumber,
                        ProductionDate = string.Empty,
                    };
            }

            // Every other valid code keeps the descriptor's name and all parsed fields.
            return new ResolverResult(ItemType.Gtin2DTrackedItem)
            {
                ItemTypeName = itemTypeDescriptor.Name,
                GTIN = gtin,
                OriginalItemCode = code,
                ItemCodes = new List<string> { code },
                ProductCode = productCode,
                BarcodeVariant = barcodeVariant,
                ProductionDate = productionDate,
                BatchIdentification = batchIdentification,
                SerialNumber = serialNumber
            };
        }
    }
}
