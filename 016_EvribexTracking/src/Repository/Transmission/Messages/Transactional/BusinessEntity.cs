/*
 * Describes a party or place as a list of keys plus an optional name, address lines, zip and city,
 * each with a romanized twin, and a country, coordinates and extra properties. KnownType lets
 * DataContractSerializer accept a FinancialBusinessEntity wherever this type is declared. The
 * JsonPolymorphic and JsonDerivedType pair lets System.Text.Json write the derived tax number when
 * such an entity sits in a property typed as BusinessEntity. Orders 1 to 13 fix the element
 * sequence.
 */
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.Text.Json.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    [DataContract(Name = "businessEntity")]
    [KnownType(typeof(FinancialBusinessEntity))]
    [JsonPolymorphic]
    [JsonDerivedType(typeof(FinancialBusinessEntity))]
    public class BusinessEntity
    {
        /// <summary>
        /// Required when deserializing but has no initializer, so it stays null until a caller or
        /// the serializer fills it.
        /// </summary>
        [DataMember(Name = "keys", Order = 1, IsRequired = true)]
        public List<string> Keys { get; set; }

        [DataMember(Name = "name", Order = 2, IsRequired = false)]
        public string? Name { get; set; }

        [DataMember(Name = "nameRomanized", Order = 3, IsRequired = false)]
        public string? NameRomanized { get; set; }

        [DataMember(Name = "address1", Order = 4, IsRequired = false)]
        public string? Address1 { get; set; }

        [DataMember(Name = "address1Romanized", Order = 5, IsRequired = false)]
        public string? Address1Romanized { get; set; }

        [DataMember(Name = "address2", Order = 6, IsRequired = false)]
        public string? Address2 { get; set; }

        [DataMember(Name = "address2Romanized", Order = 7, IsRequired = false)]
        public string? Address2Romanized { get; set; }

        [DataMember(Name = "zip", Order = 8, IsRequired = false)]
        public string? Zip { get; set; }

        [DataMember(Name = "zipRomanized", Order = 9, IsRequired = false)]
        public string? ZipRomanized { get; set; }

        [DataMember(Name = "city", Order = 10, IsRequired = false)]
        public string? City { get; set; }

        [DataMember(Name = "cityRomanized", Order = 11, IsRequired = false)]
        public string? CityRomanized { get; set; }

        [DataMember(Name = "country", Order = 12, IsRequired = false)]
        public string? Country { get; set; }

        [DataMember(Name = "coordinates", Order = 13, IsRequired = false)]
        public Coordinates? Coordinates { get; set; }

        /// <summary>
        /// Has no Order, so DataContractSerializer writes it before the ordered members rather than
        /// last.
        /// </summary>
        [DataMember(Name = "properties", IsRequired = false)]
        public Properties[]? Properties { get; set; }
    }
}
