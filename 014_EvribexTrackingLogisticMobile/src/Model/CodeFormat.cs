/*
 * Code format row keyed by a composite text built from CodeFormatId and IsoCountryCode, carrying a
 * regular expression, two marker flags and dates.
 */
using System;
using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("CodeFormats")]
    public class CodeFormat {

        public int CodeFormatId { get; set; }

        public string IsoCountryCode { get; set; }

        public string RegularExpression { get; set; }

        public bool IsMarkedMR { get; set; }

        public bool IsMarkedCC { get; set; }

        public DateTimeOffset RecordDate { get; set; }

        public DateTimeOffset LastUpdateDate { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// The key is recomputed from the two fields on every read, and the setter discards its
        /// input. Example: CodeFormatId 12 and IsoCountryCode "FR" give "12_FR".
        /// </summary>
        [PrimaryKey]
        public string CodeFormatInternalId
        {
            get
            {
                return $"{CodeFormatId}_{IsoCountryCode}";
            }
            set
            {
                //nothing, it's make by Code Engine
            }
        }
    }
}
