/*
 * Quantity element that adds the tracked quantity as a decimal and the unit type as text.
 */
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public class QuantityElementWithTracking : QuantityElement
    {
        [DataMember(Name = "trackedQuantity")]
        public decimal TrackedQuantity { get; set; }

        [DataMember(Name = "unitType")]
        public string UnitType { get; set; }
    }
}
