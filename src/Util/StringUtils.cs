/*
 * Strips every whitespace character from a string and passes null through unchanged.
 */
using System.Text.RegularExpressions;

namespace DraneVo.Util
{
    class StringUtils
    {
        public static string RemoveAllWhitespace( string orig)
        {
            if (orig == null)
            {
                return orig;
            }
            return Regex.Replace( orig, @"\s", string.Empty);
        }
        
    }
}
