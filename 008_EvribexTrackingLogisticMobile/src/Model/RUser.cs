/*
 * Persists a user record in Realm, keyed by its integer Id. Display text is built from the name
 * and email fields. FullName and Initials are marked Ignored, so Realm computes them on read and
 * never stores them.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MongoDB.Bson;
using Newtonsoft.Json;
using Realms;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Options;
using PropertyChanged;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Preserve(AllMembers = true)]
    public class RUser : RealmObject
    {
        [PrimaryKey]
        [DoNotNotify]
        public int Id { get; set; }
        [DoNotNotify]
        public string LoginName { get; set; }
        [DoNotNotify]
        public string FirstName { get; set; }
        [DoNotNotify]
        public string LastName { get; set; }
        [DoNotNotify]
        public string EmailAddress { get; set; }
        [DoNotNotify]
        public string PINCode { get; set; }
        [DoNotNotify]
        public int RoleId { get; set; }
        [DoNotNotify]
        public bool IsAdmin { get; set; }
        [DoNotNotify]
        public int Flags { get; set; }
        [DoNotNotify]
        public DateTimeOffset? SelectedDate { get; set; }
        [DoNotNotify]
        public DateTimeOffset? LastUpdateDate { get; set; }

        /// <summary>
        /// A null FirstName or LastName interpolates as empty text, so the separating space is
        /// always present.
        /// </summary>
        public override string ToString()
        {
            var email = string.Empty;
            // The email is appended only when it is non-empty; a null or empty address leaves the
            // name line alone.
            if (!string.IsNullOrEmpty(EmailAddress))
                email = "\n(" + EmailAddress + ")";
            // For example, FirstName "X", LastName "Y" and EmailAddress "e" give "X Y\n(e)";
            // without an email the result is "X Y".
            return $"{FirstName} {LastName}{email}";
        }

        /// <summary>
        /// Kullanicinin ad soyad bilgisini dondurur
        /// </summary>
        [Ignored]
        public string FullName => FirstName + " " + LastName; 

        /// <summary>
        /// Kullanicinin Adi ve Soyadinin ilk harflerini dondurur (Orn: ACE KULLANICI = AK)
        /// </summary>
        [Ignored]
        public string Initials => string.Format("{0}{1}", FirstName?.Substring(0, Math.Min(1, FirstName.Length)), LastName?.Substring(0, Math.Min(1, LastName.Length)));
    }
}
