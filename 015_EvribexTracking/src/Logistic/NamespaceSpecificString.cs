/*
 * Escapes and unescapes URN text in two passes each: a regex pass over characters or %XX
 * sequences, then the Uri data-string call.
 */
using System;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Logistic;

public static class NamespaceSpecificString
{
    private static readonly Regex escapedChars =
        new Regex(@"%([a-fA-F0-9]{2})", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private static readonly Regex contentRegex =
        new Regex(@"([A-Za-z0-9()+,-.:=@;$_!*']|%[a-fA-F0-9]{2})+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private static readonly Regex specialChars =
        new Regex(@"[\uD800-\uDBFF][\uDC00-\uDFFF]|[^a-zA-Z0-9 .,:;?!@()*+'/-]", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public static string Unescape(string input)
    {
        string partlyUnescaped =
            escapedChars.Replace(input, m => ((char)int.Parse(m.Groups[1].Value, System.Globalization.NumberStyles.HexNumber)).ToString());
        string unescaped = Uri.UnescapeDataString(partlyUnescaped);
        return unescaped;
    }


    /// <summary>
    /// Match takes the first run of allowed characters, so the string is valid only if that run
    /// covers all of it; an empty string counts as valid.
    /// </summary>
    public static bool IsValid(string content)
        => contentRegex.Match(content).Value == content;

    public static string Escape(string content)
    {
        // Example: "#" becomes "%23" in the first pass and "%2523" after EscapeDataString;
        // Unescape turns "%25" back into "%", then "%23" into "#".
        string partlyEscaped = specialChars.Replace(content, m => string.Concat(Array.ConvertAll(System.Text.Encoding.UTF8.GetBytes(m.Value), b => "%" + b.ToString("X2"))));
        string escaped = Uri.EscapeDataString(partlyEscaped);
        return escaped;
    }
}
