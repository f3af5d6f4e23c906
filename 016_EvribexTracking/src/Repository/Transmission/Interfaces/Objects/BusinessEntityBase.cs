/*
 * Roots three interchangeable forms of a business entity: a full record, a key only, or a system
 * code plus code. Because all three are registered for both serializers, a property typed as this
 * base can hold any of them.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    [KnownType(typeof(BusinessEntity))]
    [KnownType(typeof(BusinessEntityKey))]
    [KnownType(typeof(BusinessEntityCode))]
    [JsonPolymorphic]
    [JsonDerivedType(typeof(BusinessEntity))]
    [JsonDerivedType(typeof(BusinessEntityKey))]
    [JsonDerivedType(typeof(BusinessEntityCode))]
    public abstract class BusinessEntityBase
    {
        public abstract string Key { get; set; }
    }
}
