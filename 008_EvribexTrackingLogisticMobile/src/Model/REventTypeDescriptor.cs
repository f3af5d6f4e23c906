/*
 * A Realm-stored description of an event type, keyed by a byte id, with its stock delta, scanner
 * area, flagging option and legislation properties.
 */
using System;
using System.Collections.Generic;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class REventTypeDescriptor : RealmObject
    {
        [PrimaryKey]
        public byte EventTypeId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; }
        public int StockQuantitiesDelta { get; set; }
        /// <summary>
        /// Not persisted by Realm, so it keeps its default value on objects loaded from the
        /// database.
        /// </summary>
        [Ignored]
        public DateTimeOffset LastUpdateDate { get; set; }
        public bool CanBeFlagged { get; set; }
        public byte ScannerArea { get; set; }
        public IList<RLegislationProperty> Properties { get; }
    }
}
