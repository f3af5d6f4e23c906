/*
 * Holds three alternative string forms of one code, as filled in by a parser.
 */
namespace Evribex.Tracking.Logistic.Shared.Models
{
    public class AlternateCodes
    {
        public string Gs1ElementStringCode { get; set; }

        public string DisplayCode { get; set; }

        public string IndexableCode { get; set; }
    }
}
