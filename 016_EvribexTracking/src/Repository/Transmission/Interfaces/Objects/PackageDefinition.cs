/*
 * Packaging level of a product keyed by GTIN, with a name, description and unit count. NbUnits is
 * decimal, so fractional counts such as 0.5 are carried exactly.
 */
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public class PackageDefinition
    {
        [DataMember(Name = "gtin", Order = 1)]
        public string Gtin { get; set; }

        [DataMember(Name = "name", Order = 2)]
        public string Name { get; set; }

        [DataMember(Name = "description", Order = 3)]
        public string Description { get; set; }

        [DataMember(Name = "nbUnits", Order = 4)]
        public decimal NbUnits { get; set; }
    }
}
