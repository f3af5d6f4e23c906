/*
 * Describes a full business entity record for exchange through both DataContractSerializer and
 * System.Text.Json: identity, name, two address lines, postal code, city, country, coordinates and
 * extra properties. Each property fixes its wire name twice, once for each serializer. Each also
 * has a DataMember Order from 1 to 16 that sets element order in data-contract output, and
 * MobileBusinessEntity continues that numbering from 17. Most strings carry MaxLength values, but
 * the Romanized companions of name, address, zip and city carry none.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract(Name = "BusinessEntity")]
    public class BusinessEntity : BusinessEntityBase
    {
        /// <summary>
        /// Overrides the abstract Key from BusinessEntityBase but has no DataMember, so
        /// DataContractSerializer leaves it out of this contract; of the three forms, only
        /// BusinessEntityKey puts a key member on the wire.
        /// </summary>
        public override string Key { get; set; }

        [JsonPropertyName("systemCode")]
        [DataMember(Name = "systemCode", Order = 1)]
        [MaxLength(50)]
        public string SystemCode { get; set; }

        [JsonPropertyName("code")]
        [DataMember(Name = "code", Order = 2)]
        [MaxLength(50)]
        public string Code { get; set; }

        [JsonPropertyName("gln")]
        [DataMember(Name = "gln", Order = 3)]
        [MaxLength(100)]
        public string Gln { get; set; }

        [JsonPropertyName("name")]
        [DataMember(Name = "name", Order = 4)]
        [MaxLength(100)]
        public string Name { get; set; }

        [JsonPropertyName("nameRomanized")]
        [DataMember(Name = "nameRomanized", Order = 5)]
        public string NameRomanized { get; set; }

        [JsonPropertyName("address1")]
        [DataMember(Name = "address1", Order = 6)]
        [MaxLength(255)]
        public string Address1 { get; set; }

        [JsonPropertyName("address1Romanized")]
        [DataMember(Name = "address1Romanized", Order = 7)]
        public string Address1Romanized { get; set; }

        [JsonPropertyName("address2")]
        [DataMember(Name = "address2", Order = 8)]
        [MaxLength(255)]
        public string Address2 { get; set; }

        [JsonPropertyName("address2Romanized")]
        [DataMember(Name = "address2Romanized", Order = 9)]
        public string Address2Romanized { get; set; }

        [JsonPropertyName("zip")]
        [DataMember(Name = "zip", Order = 10)]
        [MaxLength(50)]
        public string Zip { get; set; }

        [JsonPropertyName("zipRomanized")]
        [DataMember(Name = "zipRomanized", Order = 11)]
        public string ZipRomanized { get; set; }

        [JsonPropertyName("city")]
        [DataMember(Name = "city", Order = 12)]
        [MaxLength(100)]
        public string City { get; set; }

        [JsonPropertyName("cityRomanized")]
        [DataMember(Name = "cityRomanized", Order = 13)]
        public string CityRomanized { get; set; }

        /// <summary>
        /// MaxLength(2) allows only a two-character value here, the tightest limit in the class.
        /// </summary>
        [JsonPropertyName("country")]
        [DataMember(Name = "country", Order = 14)]
        [MaxLength(2)]
        public string Country { get; set; }

        [JsonPropertyName("coordinates")]
        [DataMember(Name = "coordinates", Order = 15)]
        public Coordinates Coordinates { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null unless it is set or present in the input.
        /// </summary>
        [JsonPropertyName("properties")]
        [DataMember(Name = "properties", Order = 16)]
        public Properties[] Properties { get; set; }
    }
}
