namespace Brireria.Base.Utils.Helper
{
    public static class StringHelper
    {
        /// <summary>
        /// True only when the dotted numeric version a is strictly greater than b; false when either does not parse.
        /// </summary>
        public static bool IsVersionGreater(string? a, string? b)
        {
            if (!Version.TryParse(a, out var left) || !Version.TryParse(b, out var right))
            {
                return false;
            }

            return left > right;
        }
    }
}
