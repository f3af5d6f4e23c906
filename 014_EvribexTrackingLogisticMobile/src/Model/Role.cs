/*
 * Maps the Roles table: a supplied integer key with a role's name, description and application,
 * each limited in length.
 */
using System;

using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Table("Roles")]
    [Obsolete("Use Realm", true)]
    public class Role
    {
        [PrimaryKey]
        public int Id { get; set; }

        [MaxLength(50)]
        public string Name { get; set; }

        [MaxLength(250)]
        public string Description { get; set; }

        [MaxLength(50)]
        public string Application { get; set; }
    }
}
