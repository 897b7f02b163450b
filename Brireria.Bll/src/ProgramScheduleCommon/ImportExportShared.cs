using System.IO;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Bll.ProgramScheduleCommon
{
    /// <summary>
    /// The stages an import or export reports, each with its own percent.
    /// </summary>
    public enum ProgressStatus
    {
        Preparing,
        CopyingMedia,
        SavingData,
        Completed,
        Failed
    }

    /// <summary>
    /// What schedule (and program) import and export share: the export folder and the overall progress.
    /// </summary>
    public static class ImportExportShared
    {
        /// <summary>
        /// The folder an export writes into, under the folder the user chose.
        /// </summary>
        public const string ExportFolderName = "program";

        /// <summary>
        /// Schedule files of an export: one per schedule, named by its uuid.
        /// </summary>
        public const string ScheduleFilePattern = "schedule_*.json";

        public const string MediaFolderName = "media";

        /// <summary>
        /// Start and width of each stage in the overall 0-100 range.
        /// </summary>
        private static readonly Dictionary<ProgressStatus, (double Start, double Width)> _stages = new()
        {
            [ProgressStatus.Preparing] = (0, 10),
            [ProgressStatus.CopyingMedia] = (10, 70),
            [ProgressStatus.SavingData] = (80, 20),
            [ProgressStatus.Completed] = (100, 0),
            [ProgressStatus.Failed] = (0, 0),
        };

        /// <summary>
        /// Converts a stage and its percent (0-100) into one overall percent.
        /// </summary>
        public static double CalculateOverallProgress(ProgressStatus status, int stagePercent)
        {
            var (start, width) = _stages[status];
            return start + width * Math.Clamp(stagePercent, 0, 100) / 100d;
        }

        public static string GetExportPath(string selectedPath)
        {
            return Path.Combine(selectedPath, ExportFolderName);
        }

        /// <summary>
        /// The name itself when it is free, else the first free "name(n)"; the result is added to the taken names.
        /// </summary>
        public static string GetUniqueName(string name, ICollection<string> takenNames)
        {
            var result = name;
            for (var i = 1; takenNames.Contains(result); i++)
            {
                result = $"{name}({i})";
            }
            takenNames.Add(result);
            return result;
        }

        /// <summary>
        /// Every widget of the program: those on its pages and those in their containers.
        /// </summary>
        public static IEnumerable<WidgetData> GetWidgets(PlayListData playListData)
        {
            return playListData.SceneItems.Select(s => s.Page).OfType<PageData>().SelectMany(p =>
                (p.Widgets ?? new List<WidgetData>()).Concat((p.WidgetContainers ?? new List<WidgetContainerData>())
                    .SelectMany(c => c.Contents?.Widgets ?? new List<WidgetData>())));
        }
    }

    /// <summary>
    /// One exported schedule: its row, its relation rows and the rows of the playlists they use,
    /// whose widgets name their media relative to the export folder.
    /// </summary>
    internal class ScheduleExportFile
    {
        public ScheduleEntity Schedule { get; set; } = new();
        public List<Schedule2PlaylistEntity> Relations { get; set; } = new();
        public List<PlaylistEntity> Playlists { get; set; } = new();
    }
}
