using System.IO;
using BLL.Program;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.ProgramScheduleCommon;
using Brireria.Bll.Schedule;
using Brireria.Core.Program.DbAccess.DataAccess;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Bll
{
    /// <summary>
    /// Exports a schedule with its programs and their media into the export folder under a chosen folder.
    /// </summary>
    public static class ScheduleExportBLL
    {
        /// <summary>
        /// Copies the media, then writes the schedule file last, so a cancelled or failed export
        /// leaves no schedule to import. A USB-play export first empties the export folder, so the
        /// disk holds only the schedule to play. False on cancel or failure.
        /// </summary>
        public static bool ExportSchedule(ScheduleData schedule, DeviceModel? device, string targetFolder, bool isUDiskPlay,
            Action<ProgressStatus, int, string> progress, CancellationToken token)
        {
            try
            {
                progress(ProgressStatus.Preparing, 0, "");
                var exportPath = ImportExportShared.GetExportPath(targetFolder);
                if (isUDiskPlay && Directory.Exists(exportPath))
                {
                    Directory.Delete(exportPath, true);
                }
                Directory.CreateDirectory(Path.Combine(exportPath, ImportExportShared.MediaFolderName));

                var file = new ScheduleExportFile
                {
                    Schedule = new ScheduleDataAccess().QueryByUuid(schedule.Uuid) ?? throw new InvalidOperationException("schedule not found " + schedule.Uuid),
                    Relations = NormalSingleton<Schedule2PlayListService>.Instance.GetScheduleRelationEntities(schedule.Uuid),
                };
                var playlistDataAccess = new PlaylistDataAccess();
                file.Playlists = file.Relations.Select(r => r.PlaylistUuid ?? "").Distinct()
                    .Select(playlistDataAccess.QueryByUuid).OfType<PlaylistEntity>().ToList();
                var programs = file.Playlists.Select(PlayListService.ToPlayListData).ToList();
                var widgets = programs.SelectMany(ImportExportShared.GetWidgets).Where(w => File.Exists(w.MediaPath)).ToList();
                progress(ProgressStatus.Preparing, 100, "");

                // Each media file is copied once, under a name no other export into the folder uses.
                var copied = new Dictionary<string, string>();
                for (var i = 0; i < widgets.Count; i++)
                {
                    token.ThrowIfCancellationRequested();
                    var source = widgets[i].MediaPath!;
                    if (!copied.TryGetValue(source, out var name))
                    {
                        name = $"{ImportExportShared.MediaFolderName}/{Guid.NewGuid():N}_{Path.GetFileName(source)}";
                        File.Copy(source, Path.Combine(exportPath, name), true);
                        copied[source] = name;
                    }
                    widgets[i].MediaPath = name;
                    progress(ProgressStatus.CopyingMedia, (i + 1) * 100 / widgets.Count, "");
                }

                token.ThrowIfCancellationRequested();
                progress(ProgressStatus.SavingData, 0, "");
                for (var i = 0; i < programs.Count; i++)
                {
                    file.Playlists[i].PlaylistJson = iJsonConvert.SerializeObject(programs[i]);
                }
                File.WriteAllText(Path.Combine(exportPath, $"schedule_{schedule.Uuid}.json"), iJsonConvert.SerializeObject(file));
                NLogHelper.LogInfo(LogModuleType.Schedule, $"schedule {schedule.Uuid} exported to {exportPath} for {device?.Sn ?? "-"}");
                progress(ProgressStatus.Completed, 100, "");
                return true;
            }
            catch (OperationCanceledException)
            {
                NLogHelper.LogInfo(LogModuleType.Schedule, $"schedule {schedule.Uuid} export cancelled");
                return false;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Schedule, "ExportSchedule failed", ex);
                progress(ProgressStatus.Failed, 0, "");
                return false;
            }
        }

        /// <summary>
        /// Writes the command file a device reads from the USB disk: play at once (playMode) or
        /// copy, then play (copyMode), and the device password.
        /// </summary>
        public static bool SetUDiskPlayCommandFile(string commandJsonPath, bool playMode, bool copyMode, string password)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(commandJsonPath)!);
                File.WriteAllText(commandJsonPath, iJsonConvert.SerializeObject(new { playMode, copyMode, password }));
                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Schedule, "SetUDiskPlayCommandFile failed", ex);
                return false;
            }
        }
    }
}
