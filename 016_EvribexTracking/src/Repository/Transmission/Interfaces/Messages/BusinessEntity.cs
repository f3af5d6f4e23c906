/*
 * Data contract for a business entity record, exchanged under its exact member names. Id,
 * BusinessEntityTypeId, IsDeleted and Flags are required, so a data contract deserializer throws
 * when any of them is missing. Every other member may be absent and then stays null.
 */
using System;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Messages
{
    [DataContract]
    public class BusinessEntity
    {
        [DataMember(Name = "Id", IsRequired = true)]
        public int Id { get; set; }

        [DataMember(Name = "Code", IsRequired = false)]
        public string Code { get; set; }

        [DataMember(Name = "Name", IsRequired = false)]
        public string Name { get; set; }

        [DataMember(Name = "Address1", IsRequired = false)]
        public string Address1 { get; set; }

        [DataMember(Name = "Address2", IsRequired = false)]
        public string Address2 { get; set; }

        [DataMember(Name = "Zip", IsRequired = false)]
        public string Zip { get; set; }

        [DataMember(Name = "City", IsRequired = false)]
        public string City { get; set; }

        [DataMember(Name = "IsoCountryCode", IsRequired = false)]
        public string IsoCountryCode { get; set; }
        
        /// <summary>
        /// LastUpdateDate is carried as raw text; nothing here parses it.
        /// </summary>
        [DataMember(Name = "LastUpdateDate", IsRequired = false)]
        public string LastUpdateDate { get; set; }
        
        [DataMember(Name = "TrackingLocationId", IsRequired = false)]
        public int? TrackingLocationId { get; set; }

        /// <summary>
        /// The byte type matches BusinessEntityTypes, whose values run from 1 to 19; no attribute
        /// here checks the value.
        /// </summary>
        [DataMember(Name = "BusinessEntityTypeId", IsRequired = true)]
        public byte BusinessEntityTypeId { get; set; }

        [DataMember(Name = "SystemCode", IsRequired = false)]
        public string SystemCode { get; set; }

        [DataMember(Name = "Gln", IsRequired = false)]
        public string Gln { get; set; }

        [DataMember(Name = "IsDeleted", IsRequired = true)]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Plain int with no attribute limiting which bits it holds.
        /// </summary>
        [DataMember(Name = "Flags", IsRequired = true)]
        public int Flags { get; set; }
    }
}
