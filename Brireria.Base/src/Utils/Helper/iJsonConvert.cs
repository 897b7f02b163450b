/*
 * Serializes with Newtonsoft defaults and checks for null or empty input before deserializing.
 */
using Newtonsoft.Json;

namespace Brireria.Base.Utils.Helper
{
    /// <summary>
    /// JSON over Newtonsoft.Json; bad input gives null instead of an exception.
    /// </summary>
    public static class iJsonConvert
    {
        public static string? SerializeObject(object? value, Formatting formatting = Formatting.None)
        {
            return JsonConvert.SerializeObject(value, formatting);
        }

        public static T? DeserializeObject<T>(string? json)
        {
            // Null or empty input gives default(T) without calling Newtonsoft, e.g. null for a
            // class and 0 for int.
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                // Only JsonException is caught; any other exception still reaches the caller.
                return default;
            }
        }
    }
}
