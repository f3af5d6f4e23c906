/*
 * Maps the SsccCodes table, keyed by the code string itself, with its human-readable form.
 */
using System;

using SQLite;
namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Table("SsccCodes")]
    [Obsolete("Use Realm", true)]
    public class SsccCode
    {
        [PrimaryKey]
        public string Code { get; set; }
        public string HumanCode { get; set; }
    }
}
