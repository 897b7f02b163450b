using System.IO;

namespace Config
{
    /// <summary>
    /// Roots every folder of the program (config, caches, logs, database, media) under one root.
    /// </summary>
    public static class CommonFolderHelper
    {
        /// <summary>
        /// The root of all data folders; tests set it to a temporary folder.
        /// </summary>
        public static string RootPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Brireria");

        public static string LogFolder => Path.Combine(RootPath, "Logs");

        /// <summary>
        /// Media the AI page reads and writes (mapped to its virtual host); made on first use.
        /// </summary>
        public static string AiMediaFolder => Directory.CreateDirectory(Path.Combine(RootPath, "AiMedia")).FullName;

        /// <summary>
        /// User data of the embedded browsers; each use takes a subfolder of it.
        /// </summary>
        public static string WebView2DataFolder => Directory.CreateDirectory(Path.Combine(RootPath, "WebView2")).FullName;

        public static string GetLogFilesPath(string fileName, string folderName)
        {
            return Combine(LogFolder, folderName, fileName);
        }

        public static string GetConfigPath(string fileName, string folderName)
        {
            return Combine(Path.Combine(RootPath, "Config"), folderName, fileName);
        }

        /// <summary>
        /// A path under the application's start-up folder; Windows separators in the names are accepted.
        /// </summary>
        public static string GetStartupPath(string fileName, string folderName)
        {
            return Path.Combine(AppContext.BaseDirectory, Normalize(folderName), Normalize(fileName));
        }

        /// <summary>
        /// Builds root/folder/file and makes sure the folder exists.
        /// </summary>
        private static string Combine(string root, string folderName, string fileName)
        {
            var folder = Path.Combine(root, Normalize(folderName));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Normalize(fileName));
        }

        private static string Normalize(string name)
        {
            return name.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
