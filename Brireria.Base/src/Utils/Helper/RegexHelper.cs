using System.Text.RegularExpressions;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper
{
    public static class RegexHelper
    {
        /// <summary>
        /// True when the input matches; false on no match, a bad pattern or a timeout (one second).
        /// </summary>
        public static bool IsTryMatch(string input, string pattern, RegexOptions options)
        {
            try
            {
                return Regex.IsMatch(input ?? "", pattern, options, TimeSpan.FromSeconds(1));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("IsTryMatch failed", ex);
                return false;
            }
        }
    }
}
