using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// The older JSON form of a dynamic barcode: header properties, quantities and picking lists.
    /// </summary>
    public class DynamicBarcode
    {
        public List<Dictionary<string, object>> properties { get; set; }

        public List<Dictionary<string, decimal>> quantities { get; set; }

        public List<List<PickingDefinition>> picking { get; set; }

        public bool CreateDeliveryNote { get; set; }
    }
}
