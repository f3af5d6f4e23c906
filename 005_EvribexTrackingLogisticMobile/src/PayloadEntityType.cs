/*
 * Pairs an entity kind with an integer subtype. InputTypeConverter passes a business entity type
 * value as the subtype and otherwise leaves the default of -1.
 */
namespace Evribex.Tracking.Logistic.Mobile
{
    public class PayloadEntityType
    {
        /// <summary>
        /// Byte-backed with fixed values; None is 6, not zero.
        /// </summary>
        public enum EntityType : byte
        {
            Document = 0,
            DeliveryNoteDocument = 1,
            InvoiceDocument = 2,
            BusinessEntity = 3,
            Shipment = 4,
            Product = 5,
            None = 6,
            UnitType = 7,
        }

        public EntityType Type { get; private set; }

        public int SubType { get; private set; }

        public PayloadEntityType(EntityType type, int subType = -1)
        {
            Type = type;
            SubType = subType;
        }
    }
}
