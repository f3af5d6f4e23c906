/*
 * Schema version table: each row is keyed by its version number and records its creation time.
 */
using System;
using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("DbVersion")]
    public class DbVersion {

        [PrimaryKey]
        public int Current { get; set; }

        public DateTimeOffset CreatedDate { get; set; }
    }
}
