/*
 * Pairs a business entity in any BusinessEntityBase form with a relation string marked
 * ValidBusinessEntityRelationType; only data-contract names are set, with no JSON name attributes.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public class BusinessEntityRelation
    {
        [DataMember(Name = "businessEntity", Order = 1)]
        public BusinessEntityBase BusinessEntity { get; set; }

        [DataMember(Name = "relation", Order = 2)]
        [ValidBusinessEntityRelationType]
        public string Relation { get; set; }
    }
}
