using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// A picking line of a dynamic barcode: product code or GTIN, alternative codes and quantity.
    /// </summary>
    public class PickingDefinition
    {
        public string pc { get; set; }

        public string gtin { get; set; }

        public List<string> alt { get; set; }

        public decimal q { get; set; }
    }
}
