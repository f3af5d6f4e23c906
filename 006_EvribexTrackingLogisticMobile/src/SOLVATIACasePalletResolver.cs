/*
 * Decodes a SOLVATIA case or pallet code with PalletCoder. The decoded list of contained codes
 * becomes the result's item codes, so one scan stands for many items. An empty or missing list
 * yields an unknown item.
 */
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Model;
using PalletCode;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class SOLVATIACasePalletResolver : IItemResolver
    {
        /// <summary>
        /// One coder is created per resolver instance and reused for every Resolve call.
        /// </summary>
        private readonly PalletCoder _palletCoder;

        public SOLVATIACasePalletResolver()
        {
            this._palletCoder = new PalletCoder();
        }

        public ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string code)
        {
            // The first decoded output is discarded; only the content list is used.
            this._palletCoder.Decode(code, out string _, out List<string> palletContent);

            if (palletContent != null && palletContent.Any())
            {
                // ItemCodes holds the decoded contents, while the raw scan is kept as
                // OriginalItemCode.
                return new ResolverResult(ItemType.JalvevoCodePallet)
                {
                    ItemTypeName = itemTypeDescriptor.Name,
                    GTIN = string.Empty,
                    ItemCodes = palletContent,
                    OriginalItemCode = code,
                    ProductCode = string.Empty,
                    BarcodeVariant = string.Empty
                };
            }
            else
            {
                return ResolverResult.UnknownTrackedItem();
            }
        }
    }
}
