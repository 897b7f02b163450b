/*
 * Reads every exported schedule file in the folder, then imports in two passes. The first pass
 * imports all programs, copying their media and giving each a new uuid and a free name. The second
 * imports the schedules, with their relations pointed at the new program uuids. Progress goes
 * through the callback in the stages Preparing, CopyingMedia, SavingData and Completed, or Failed.
 * Any exception is logged and reported as Failed, and rows inserted before it stay in the
 * database.
 */
using System.IO;
using BLL.Program;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.ProgramScheduleCommon;
using Brireria.Bll.Schedule;
using Brireria.Core.Program.DbAccess.DataAccess;

namespace Brireria.Bll
{
    /// <summary>
    /// Imports the schedules of an export folder, with their programs and media, as new ones.
    /// </summary>
    public static class ScheduleImportBLL
    {
        /// <summary>
        /// Imports every schedule file found in the folder (or in the export folder under it).
        /// Schedules and programs get new uuids; names that clash with the given ones (or with each
        /// other) are renamed "name(n)"; media are copied into the media folder.
        /// </summary>
        public static bool ImportSchedule(string folderPath, List<string> existingScheduleNames, List<string> existingProgramNames,
            Action<ProgressStatus, int, string> progress)
        {
            try
            {
                progress(ProgressStatus.Preparing, 0, "");
                var exportPath = ImportExportShared.GetExportPath(folderPath);
                // Falls back to the given folder itself when it has no export subfolder.
                var importPath = Directory.Exists(exportPath) ? exportPath : folderPath;
                // Files that are empty or not valid JSON deserialize to null and are dropped by
                // OfType, so they are skipped without an error.
                var files = Directory.GetFiles(importPath, ImportExportShared.ScheduleFilePattern)
                    .Select(f => iJsonConvert.DeserializeObject<ScheduleExportFile>(File.ReadAllText(f))).OfType<ScheduleExportFile>().ToList();
                if (files.Count == 0)
                {
                    progress(ProgressStatus.Failed, 0, "");
                    return false;
                }
                progress(ProgressStatus.Preparing, 100, "");

                var mediaFolder = Path.Combine(global::Config.CommonFolderHelper.RootPath, "Media");
                Directory.CreateDirectory(mediaFolder);
                // Copied so the caller's list is left as it was.
                var programNames = new HashSet<string>(existingProgramNames);
                var playlistDataAccess = new PlaylistDataAccess();
                // A program several schedules share is imported once: old uuid to new uuid.
                var newPlaylistUuids = new Dictionary<string, string>();
                // A media file several widgets share is copied once: exported name to new path.
                var copiedMedia = new Dictionary<string, string>();
                var playlists = files.SelectMany(f => f.Playlists).ToList();
                for (var i = 0; i < playlists.Count; i++)
                {
                    var playlist = playlists[i];
                    // A program that appears in several files is imported only once; later copies
                    // reuse the first new uuid.
                    if (newPlaylistUuids.ContainsKey(playlist.Uuid))
                    {
                        continue;
                    }
                    var program = PlayListService.ToPlayListData(playlist);
                    // Only relative media paths are resolved against the export; rooted paths are
                    // left as they are.
                    foreach (var widget in ImportExportShared.GetWidgets(program).Where(w => !string.IsNullOrEmpty(w.MediaPath) && !Path.IsPathRooted(w.MediaPath)))
                    {
                        var source = Path.Combine(importPath, widget.MediaPath!);
                        // A source already copied reuses its target. A missing source leaves
                        // target null, and the widget keeps its relative path.
                        if (!copiedMedia.TryGetValue(source, out var target) && File.Exists(source))
                        {
                            // The GUID prefix keeps files of the same name apart, e.g. two
                            // different "a.png" sources get distinct targets.
                            target = copiedMedia[source] = Path.Combine(mediaFolder, $"{Guid.NewGuid():N}_{Path.GetFileName(source)}");
                            File.Copy(source, target);
                        }
                        widget.MediaPath = target ?? widget.MediaPath;
                    }
                    // The new uuid goes into the map, the export record and the program data
                    // together, so the row and its JSON agree.
                    newPlaylistUuids[playlist.Uuid] = playlist.Uuid = program.Uuid = Guid.NewGuid().ToString();
                    playlist.Name = program.Name = ImportExportShared.GetUniqueName(program.Name, programNames);
                    // The JSON is rewritten after the media paths, uuid and name change, so the
                    // stored program carries them.
                    playlist.PlaylistJson = iJsonConvert.SerializeObject(program);
                    playlist.CreatedTime = playlist.UpdateTime = DateTime.Now;
                    playlistDataAccess.Insert(playlist);
                    // Progress counts programs, e.g. the 3rd of 4 reports 75. Skipped duplicates
                    // report nothing.
                    progress(ProgressStatus.CopyingMedia, (i + 1) * 100 / playlists.Count, "");
                }

                var scheduleNames = new HashSet<string>(existingScheduleNames);
                var scheduleDataAccess = new ScheduleDataAccess();
                for (var i = 0; i < files.Count; i++)
                {
                    var schedule = files[i].Schedule;
                    // Each import creates new schedules, even when the same export is imported
                    // twice.
                    schedule.Uuid = Guid.NewGuid().ToString();
                    schedule.Name = ImportExportShared.GetUniqueName(schedule.Name ?? "", scheduleNames);
                    schedule.CreatedTime = schedule.UpdateTime = DateTime.Now;
                    scheduleDataAccess.Insert(schedule);
                    foreach (var relation in files[i].Relations.Select(Schedule2PlayListService.ToRelation))
                    {
                        relation.Uuid = Guid.NewGuid().ToString();
                        relation.ScheduleUuid = schedule.Uuid;
                        // A relation whose program was not in the export keeps its old playlist
                        // uuid.
                        relation.PlaylistUuid = newPlaylistUuids.GetValueOrDefault(relation.PlaylistUuid, relation.PlaylistUuid);
                        NormalSingleton<Schedule2PlayListService>.Instance.SaveScheduleRelation(relation);
                    }
                    // Progress counts schedule files, e.g. 1 of 2 reports 50.
                    progress(ProgressStatus.SavingData, (i + 1) * 100 / files.Count, "");
                }

                progress(ProgressStatus.Completed, 100, "");
                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Schedule, "ImportSchedule failed", ex);
                progress(ProgressStatus.Failed, 0, "");
                return false;
            }
        }
    }
}
