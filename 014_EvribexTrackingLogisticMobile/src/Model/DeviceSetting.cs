/*
 * Device setting table where Name is the primary key, so each setting name holds a single Value.
 */
using System;
using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("DeviceSettings")]
    public class DeviceSetting {

        [PrimaryKey]
        [MaxLength(50)]
        public string Name { get; set; }

        [MaxLength(200)]
        public string Value { get; set; }
    }
}
