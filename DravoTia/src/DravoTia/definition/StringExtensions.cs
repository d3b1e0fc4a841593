/*
 * String.Replace that ignores case, as ObjectRequest and PCLPrinter use it.
 */
using System.Text.RegularExpressions;

namespace DravoTia.definition
{
    public static class StringExtensions
    {
        public static string ReplaceI(this string text, string oldValue, string newValue)
        {
            return Regex.Replace(text, Regex.Escape(oldValue), newValue.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }
    }
}
