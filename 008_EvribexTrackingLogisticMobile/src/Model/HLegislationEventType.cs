/*
 * Maps an event type to a legislation and a property name and value.
 */
namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class HLegislationEventType
    {
        public byte EventTypeId { get; set; }
        /// <summary>
        /// Unset values start empty or "DefaultKey", but PropertyValue starts null.
        /// </summary>
        public string Legislation { get; set; } = string.Empty;
        public string PropertyName { get; set; } = "DefaultKey";
        public string PropertyValue { get; set; }
        public string EventName { get; set; } = string.Empty;
    }
}
