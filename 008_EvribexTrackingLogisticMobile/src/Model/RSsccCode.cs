using System;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// This class is for the Local storage of codes
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RSsccCode : RealmObject
    {
        #region Managed Proeprties

        /// <summary>
        /// Value of the code to be stored on the device
        /// </summary>
        [PrimaryKey]
        public string Code { get; set; } = string.Empty;

        /// <summary>
        /// Value of the code that is human readable, so the encoding\decoding is done but the value is meningfull
        /// </summary>
        public string HumanCode { get; set; } = string.Empty;

        /// <summary>
        /// True if the code is reserved for the next operation, so no-other code is going to be used for that operation
        /// </summary>
        [Indexed]
        public bool Reserved { get; set; }

        
        /// <summary>
        /// The date that the value was reserved for later usage
        /// </summary>
        public DateTimeOffset ReservedDate { get; set; }

        #endregion


    }
}
