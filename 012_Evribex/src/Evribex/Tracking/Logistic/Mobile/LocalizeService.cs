/*
 * Sets the calling thread's formatting culture and UI culture from an application language setting
 * name, mapping each known name to a culture code and falling back to English for anything else.
 */
using System.Globalization;
using System.Threading;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static class LocalizeService
    {
        /// <summary>
        /// Both cultures are set only on the current thread; a null or unrecognised name ends up as
        /// "en".
        /// </summary>
        public static void SetLocale(string applicationLanguage)
        {
            var culture = new CultureInfo(GetLanguageFromSettings(applicationLanguage));
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "french" falls to the default "en"; English_TPD
        /// maps to "en-GB", and a null string also takes the default branch.
        /// </summary>
        private static string GetLanguageFromSettings(string language)
        {
            switch (language)
            {
                default:
                    return "en";
                case "French":
                    return "fr";
                case "Chinese":
                    return "zh-CN";
                case "English_TPD":
                    return "en-GB";
                case "Bulgarian":
                    return "bg";
                case "German":
                    return "de";
                case "Russian":
                    return "ru";
                case "Polish":
                    return "pl";
                case "Czech":
                    return "cs";
                case "Spanish":
                    return "es";
                case "Romanian":
                    return "ro";
                case "Ukrainian":
                    return "uk";
                case "Korean":
                    return "ko-KR";
                case "Vietnamese":
                    return "vi-VN";
                case "PortugueseBrazil":
                    return "pt-BR";
                case "Hungarian":
                    return "hu";
                case "ArabicIraq":
                    return "ar-IQ";
                case "Turkish":
                    return "tr";
            }
        }
    }
}
