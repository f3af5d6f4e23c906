using System;

using SQLite;
namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// DTO with only business properties to exchange with server
    /// </summary>
    [Table("Templates")]
    [Obsolete("Use Realm", true)]
    public class Template
    {
        /// <summary>
        /// Key is supplied, not auto-incremented.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        [MaxLength(50)]
        public string Name { get; set; }

        [MaxLength(255)]
        public string Description { get; set; }

        [MaxLength(50)]
        public string Category { get; set; }

        public string Value { get; set; }

        [Indexed]
        public int TemplateType { get; set; }

        public DateTimeOffset RecordDate { get; set; }

        public DateTimeOffset LastUpdateDate { get; set; } // data updated at BL registration + at synchronization

        /// <summary>
        /// Not stored, so rows loaded from this table always read it as false.
        /// </summary>
        [Ignore]
        public bool IsDeleted { get; set; }
    }
}
