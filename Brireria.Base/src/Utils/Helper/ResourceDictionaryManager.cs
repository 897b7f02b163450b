namespace Brireria.Base.Utils.Helper
{
    /// <summary>
    /// Looks up a string in the application's merged resource dictionaries.
    /// </summary>
    public static class ResourceDictionaryManager
    {
        /// <summary>
        /// The string under the key; where the app has none, the default, else the key itself.
        /// </summary>
        public static string GetResource(string key, string? defaultValue = null)
        {
#if WINDOWS
            if (System.Windows.Application.Current?.TryFindResource(key) is string value)
            {
                return value;
            }
#endif
            return defaultValue ?? key;
        }
    }
}
