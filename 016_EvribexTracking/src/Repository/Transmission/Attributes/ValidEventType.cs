/*
 * Passes a value only when IsEnumOf finds it in EventTypes; null fails, and strings match names
 * case-insensitively.
 */
using System;
using Evribex.Tracking.Logistic;
using Evribex.Tracking.Repository.Transmission.Enums;

namespace Evribex.Tracking.Repository.Transmission.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property)]
    public class ValidEventType : Attribute, IValidationAttribute
    {
        public bool Validate(object value) => value.IsEnumOf<EventTypes>();
    }
}
