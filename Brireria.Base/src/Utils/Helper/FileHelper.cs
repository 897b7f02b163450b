/*
 * Tells whether a file exists at the given path.
 */
using System.IO;

namespace Brireria.Base.Utils.Helper
{
    public static class FileHelper
    {
        public static bool IsExistFile(string path)
        {
            return File.Exists(path);
        }
    }
}
