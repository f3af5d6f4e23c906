/*
 * Holds a business entity that Realm stores, keyed by Id. It also has links to its properties and
 * to other entities. The two [Ignored] members are not stored and are worked out from the stored
 * fields each time they are read.
 */
using System;
using System.Collections.Generic;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// A business entity (tracking location, stock owner, customer, route, …) as synchronized from the server.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RBusinessEntity : RealmObject
    {
        [PrimaryKey]
        public int Id { get; set; }

        public byte BusinessEntityTypeId { get; set; }

        /// <summary>
        /// Indexed so that lookups by Code don't scan every entity.
        /// </summary>
        [Indexed]
        public string Code { get; set; }

        public string Name { get; set; } = string.Empty;

        public string SystemCode { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        public string Zip { get; set; }

        public string IsoCountryCode { get; set; }

        public string Gln { get; set; }

        public string Tags { get; set; }

        public int Flags { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsActive { get; set; }

        public DateTimeOffset? LastUpdateDate { get; set; }

        /// <summary>
        /// Get-only lists are Realm to-many links; they are filled by adding to the list, not by
        /// assigning it.
        /// </summary>
        public IList<RProperty> Properties { get; }

        public IList<RBusinessEntity> LinkedBusinessEntities { get; }

        /// <summary>
        /// The AND keeps only the bits LocationMask covers, so other bits set in Flags don't change
        /// the location type.
        /// </summary>
        [Ignored]
        public TrackingLocationType TrackingLocationType => (TrackingLocationType)(Flags & (int)TrackingLocationType.LocationMask);

        /// <summary>
        /// With Code "A1" and Name "Depot" this gives "A1 -  Depot" (two spaces after the dash).
        /// With Code only it gives "A1", and with Name only "Depot". With both empty it gives
        /// "Entity not defined".
        /// </summary>
        [Ignored]
        public string EntityDescription =>
            !string.IsNullOrEmpty(Code)
                ? (!string.IsNullOrEmpty(Name) ? Code + " -  " + Name : Code)
                : (!string.IsNullOrEmpty(Name) ? Name : "Entity not defined");

        /// <summary>
        /// Pickers and labels that show the entity's string therefore show this description.
        /// </summary>
        public override string ToString() => EntityDescription;
    }
}
