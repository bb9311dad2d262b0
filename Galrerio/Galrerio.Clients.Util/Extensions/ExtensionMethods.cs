/*
 * Changes a string's case by a numeric code passed as text, using the current culture's casing
 * rules.
 */
using System;
using System.Globalization;

namespace Galrerio.Clients.Util.Extensions
{
    public static class ExtensionMethods
    {
        public static string CasedString(this string str, string caseType)
        {
            // Null or empty input returns an empty string, so callers never get null back.
            if (String.IsNullOrEmpty(str))
                return String.Empty;
            // "1" upper-cases, "2" lower-cases and "3" title-cases; any other number, or text that
            // isn't a number, returns the string unchanged.
            if (!string.IsNullOrWhiteSpace(caseType) && int.TryParse(caseType, out int parseResult))
            {
                var textInfo = CultureInfo.CurrentCulture.TextInfo;
                if (parseResult == 1)
                {
                    return textInfo.ToUpper(str);
                }
                else if (parseResult == 2)
                {
                    return textInfo.ToLower(str);
                }
                else if (parseResult == 3)
                {
                    return textInfo.ToTitleCase(str);
                }
                else
                    return str;
            }
            return str;
        }
    }
}
