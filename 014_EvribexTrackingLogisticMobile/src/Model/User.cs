/*
 * Maps the Users table and builds display strings from a user's names. The login, name, email and
 * PIN columns carry the storage Encryptable attribute, and the class implements IEncryptable.
 */
using System;
using System.Linq;

using Evribex.Tracking.Logistic.Mobile.Storage.Extensions;

using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// DTO with only business properties to exchange with server
    /// </summary>
    [Table("Users")]
    [Obsolete("Use Realm", true)]
    public class User : IEncryptable
    {
        [PrimaryKey]
        public int Id { get; set; }

        [MaxLength(256)]
        [Storage.Attributes.Encryptable]
        public string LoginName { get; set; }

        [MaxLength(100)]
        [Storage.Attributes.Encryptable]
        public string FirstName { get; set; }

        [MaxLength(100)]
        [Storage.Attributes.Encryptable]
        public string LastName { get; set; }

        [MaxLength(256)]
        [Storage.Attributes.Encryptable]
        public string EmailAddress { get; set; }

        [MaxLength(512)]
        [Storage.Attributes.Encryptable]
        public string PINCode { get; set; }

        public int RoleId { get; set; }

        public bool IsAdmin { get; set; }

        public int Flags { get; set; }

        public DateTimeOffset? LastUpdateDate { get; set; }


        #region Constructors

        public override string ToString()
        {
            // When there is an email, it is added on a new line in parentheses; otherwise only the
            // two names are returned.
            string emailLine = string.Empty;
            if (!string.IsNullOrEmpty(EmailAddress))
                emailLine = $"\n({EmailAddress})";

            return $"{FirstName} {LastName}{emailLine}";
        }

        #endregion

        #region Helper properties
        [Ignore]
        public string FullName => $"{FirstName} {LastName}";
        
        /// <summary>
        /// Takes at most the first character of each name, and a null or empty name adds nothing.
        /// So "Anna" and "Lee" give "AL", and a missing last name gives "A".
        /// </summary>
        [Ignore]
        public string Initials => $"{FirstName?.Substring(0, Math.Min(1, FirstName.Length))}{LastName?.Substring(0, Math.Min(1, LastName.Length))}";
        #endregion
    }
}
