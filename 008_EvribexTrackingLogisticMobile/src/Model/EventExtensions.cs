/*
 * Parses an event type name case-insensitively, falling back to NotApplicable when parsing fails.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public static class EventExtensions
    {
        public static EventTypes ToEventType(this String eventType) => Enum.TryParse(eventType, true, out EventTypes type) ? type : EventTypes.NotApplicable;
    }
}
