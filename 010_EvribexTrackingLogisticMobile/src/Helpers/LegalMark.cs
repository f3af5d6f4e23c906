/*
 * Maps the LegalMarks enum to display text: LegalMarkList gives three options with their labels
 * for selection, and ConvertLegalMark turns a single mark into text for output.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Properties;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    public static class LegalMark
    {
        public static Dictionary<LegalMarks, string> LegalMarkList()
        {
            return new Dictionary<LegalMarks, string>()
            {
                { LegalMarks.None, Resources.Label_None },
                { LegalMarks.TTT, "TTT" },
                { LegalMarks.TTT_EU, "EU TTT" }
            };
        }

        /// <summary>
        /// Null, None and any value not handled below give an empty string, whereas LegalMarkList
        /// shows None with its localized label.
        /// </summary>
        public static string ConvertLegalMark(LegalMarks? mark)
        {
            if (mark != null)
            {
                switch (mark)
                {
                    case LegalMarks.TTT:
                        return "TTT";
                    case LegalMarks.TTT_EU:
                        return "EU TTT";
                }
            }
            return "";
        }
    }
}
