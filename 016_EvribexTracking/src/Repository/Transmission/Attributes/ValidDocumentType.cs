/*
 * Unlike the other enum checks, treats null or a value whose text is empty as valid. Anything else
 * must be a DocumentTypes member, so "invoice" or 255 pass and 15 fails.
 */
using System;
using Evribex.Tracking.Logistic;
using Evribex.Tracking.Repository.Transmission.Enums;

namespace Evribex.Tracking.Repository.Transmission.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property)]
    public class ValidDocumentType : Attribute, IValidationAttribute
    {
        public bool Validate(object value)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return true;
            return value.IsEnumOf<DocumentTypes>();
        }
    }
}
