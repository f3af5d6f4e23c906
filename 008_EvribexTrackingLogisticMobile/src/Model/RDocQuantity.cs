/*
 * Embedded Realm record pairing an ordered quantity with a tracked quantity for one product code,
 * plus an optional comment, stored inside its owning object.
 */
using MongoDB.Bson;
using PropertyChanged;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Preserve(AllMembers = true)]
    public class RDocQuantity : EmbeddedObject
    {
        [DoNotNotify]
        public ObjectId Id { get; set; } = ObjectId.GenerateNewId();

        [DoNotNotify]
        public decimal OrderedQuantity { get; set; }

        [DoNotNotify]
        public decimal TrackedQuantity { get; set; }

        [DoNotNotify]
        public string ProductCode { get; set; } = "Unknown";

        [DoNotNotify]
        public string Comment { get; set; }
    }
}
