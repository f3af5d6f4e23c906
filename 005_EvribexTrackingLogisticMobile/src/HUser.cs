using System;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// A user of the device's tracking location as the server sends it.
    /// </summary>
    public class HUser
    {
        public int Id { get; set; }
        public string LoginName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string PINCode { get; set; }
        public int RoleId { get; set; }
        public bool IsAdmin { get; set; }
        public int Flags { get; set; }
        public DateTimeOffset? LastUpdateDate { get; set; }
    }

    /// <summary>
    /// A code format (a regular expression of a country's codes) as the server sends it.
    /// </summary>
    public class HCodeFormat
    {
        public int CodeFormatId { get; set; }
        public string IsoCountryCode { get; set; }
        public string RegularExpression { get; set; }
        public bool IsDeleted { get; set; }
    }
}
