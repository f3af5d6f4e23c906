/*
 * Passes only values that IsEnumOf finds in BusinessEntityTypes, such as "route" in any case or 9;
 * null, 0 and 20 fail.
 */
using System;
using Evribex.Tracking.Logistic;
using Evribex.Tracking.Repository.Transmission.Enums;

namespace Evribex.Tracking.Repository.Transmission.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property)]
    public class ValidBusinessEntityRelationType : Attribute, IValidationAttribute
    {
        public bool Validate(object value) => value.IsEnumOf<BusinessEntityTypes>();
    }
}
