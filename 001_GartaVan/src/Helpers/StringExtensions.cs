/*
 * SanitizePhoneNumber keeps only characters that char.IsDigit accepts, so "+1 (555) 010" becomes
 * "1555010". IsNullOrWhiteSpace forwards to the framework and, as an extension, accepts a null
 * string.
 */
using System.Linq;

namespace GartaVan.Helpers
{
    public static class StringExtensions
    {
        public static string SanitizePhoneNumber(this string value)
        {
            return new string(value.ToCharArray().Where(char.IsDigit).ToArray());
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
