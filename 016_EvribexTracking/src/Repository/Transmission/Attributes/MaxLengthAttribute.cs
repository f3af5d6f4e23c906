/*
 * Validation attribute that caps string length. Null and non-string values pass, and a string
 * passes up to the limit, so MaxLength(255) accepts 255 characters and rejects 256.
 */
using System;

namespace Evribex.Tracking.Repository.Transmission.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property)]
    internal class MaxLengthAttribute : Attribute, IValidationAttribute
    {
        private readonly uint _length;

        public MaxLengthAttribute(uint length)
        {
            _length = length;
        }

        public bool Validate(object value)
        {
            if (!(value is string b))
                return true;

            return b.Length <= _length;
        }
    }
}
