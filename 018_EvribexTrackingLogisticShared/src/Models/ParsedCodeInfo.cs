/*
 * Result of parsing a code. It holds the family, the intent, the legacy type, and any alternate
 * codes, product identifiers, production date and batch data found.
 */
using Evribex.Tracking.Logistic.Shared.Enums;

namespace Evribex.Tracking.Logistic.Shared.Models
{
    public class ParsedCodeInfo
    {
        public CodeFamily CodeFamily { get; set; }

        public CodeIntent CodeIntent { get; set; }

        /// <summary>
        /// The null! initialisers only silence nullable warnings. These strings are still null
        /// until the parser assigns them.
        /// </summary>
        public string CodeInFamily { get; set; } = null!;

        public string Code { get; set; } = null!;

        public string CustomizationSource { get; set; } = null!;

        public LegacyItemType LegacyItemType { get; set; }

        public AlternateCodes Alternates { get; set; }

        public ProductIdentifiers ProductIds { get; set; }

        public string ProductionDate { get; set; }

        public string BatchIdentification { get; set; }
    }
}
