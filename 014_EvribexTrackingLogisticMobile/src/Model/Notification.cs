using System;

using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// This class represent a unique flagged or unknown item.
    /// </summary>
    [Table("Notifications")]
    [Obsolete("Use Realm", true)]
    public class Notification
    {
        /// <summary>
        /// Local auto-incremented key; NotificationType is a plain int and FlaggedItemType free
        /// text.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string ItemCode { get; set; }
        public DateTimeOffset RecordDate { get; set; }
        public int NotificationType { get; set; }

        public string FlaggedItemType { get; set; }
    }
}
