using System.IO;
using System.Text;

namespace Brireria.Base.Utils.Helper
{
    public static class FileManager
    {
        /// <summary>
        /// Writes Base64 of the UTF-8 text, replacing the file.
        /// </summary>
        public static void WriteToFileWithBase64(string path, string content)
        {
            File.WriteAllText(path, Convert.ToBase64String(Encoding.UTF8.GetBytes(content)));
        }

        /// <summary>
        /// The file's text, or null when it is missing or unreadable.
        /// </summary>
        public static string? StringFromFile(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reverses WriteToFileWithBase64 and parses the JSON; null when missing or invalid.
        /// </summary>
        public static T? ObjectFromFileByBase64<T>(string path)
        {
            var text = StringFromFile(path);
            if (string.IsNullOrEmpty(text))
            {
                return default;
            }

            try
            {
                return iJsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
            }
            catch (FormatException)
            {
                return default;
            }
        }
    }
}
