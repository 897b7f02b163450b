/*
 * Checks a schedule before it is published by reading the stored playlist JSON of every program it
 * uses and inspecting each page. ProgramCheck walks the distinct playlist UUIDs, turns a missing
 * row into a single program-deleted error, and hands each scene of a found playlist to CheckScene.
 * NewPageError wraps a scene's errors and points each error back at its page. The finished
 * collection goes to Publish before it is returned.
 */
using System.Collections.ObjectModel;
using System.IO;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.DbAccess.DataAccess;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.ProgramCheck.Models;

namespace Brireria.Core.Program.ProgramCheck
{
    /// <summary>
    /// The pre-publish check of a schedule: deleted programs, empty pages, empty widget containers
    /// and deleted media in containers, read from the stored playlists. The windows flavour
    /// publishes each result as "ScheduleCheckMessage".
    /// </summary>
    public partial class ProgramCheckManager
    {
        private static readonly ProgramCheckManager _instance = new();
        private readonly PlaylistDataAccess _playlistDataAccess = new();

        public static ProgramCheckManager GetInstance() => _instance;

        /// <summary>
        /// What deleting a check error runs; the last one set replaces the earlier.
        /// </summary>
        public Action<ErrorContent>? ScheduleCheckAction { get; private set; }

        public void SetScheduleCheckAction(Action<ErrorContent> action)
        {
            ScheduleCheckAction = action;
        }

        /// <summary>
        /// Checks every playlist the schedule's relations use and publishes the whole error set;
        /// without a schedule or a device nothing is checked.
        /// </summary>
        public ObservableCollection<ScheduleErrorData> ProgramCheck(ScheduleData? schedule, DeviceModel? device)
        {
            var result = new ObservableCollection<ScheduleErrorData>();
            if (schedule == null || device == null)
            {
                return result;
            }

            // Distinct, so a playlist used by several relations is checked once: relations to A, A
            // and B give two checks and at most two entries.
            foreach (var playListUuid in schedule.RelationList.Select(r => r.PlaylistUuid).Distinct().ToList())
            {
                var entity = _playlistDataAccess.QueryByUuid(playListUuid);
                // A missing row yields one ProgramDeleted error with Guid.Empty as the scene. JSON
                // that yields no playlist or no scene list gives no errors, and scenes with
                // nothing wrong return null and are dropped by OfType.
                var pageErrors = entity == null
                    ? new List<PageErrorData> { NewPageError(schedule.Uuid, playListUuid, Guid.Empty, new ErrorContent { PublishErrorType = PublishErrorType.ProgramDeleted }) }
                    : (iJsonConvert.DeserializeObject<PlayListData>(entity.PlaylistJson)?.SceneItems ?? new List<SceneData>())
                        .Select(scene => CheckScene(schedule.Uuid, playListUuid, scene)).OfType<PageErrorData>().ToList();
                if (pageErrors.Count > 0)
                {
                    // Only playlists with at least one page error are listed; the name is empty
                    // when the row is gone.
                    result.Add(new ScheduleErrorData { ScheduleUuid = schedule.Uuid, PlayListUuid = playListUuid, PlayListName = entity?.Name ?? "", PageErrors = pageErrors });
                }
            }

            Publish(result);
            return result;
        }

        private static PageErrorData? CheckScene(string scheduleUuid, string playListUuid, SceneData scene)
        {
            var errors = new List<ErrorContent>();
            var containers = scene.Page?.WidgetContainers ?? new List<WidgetContainerData>();
            // A missing Page counts as empty. A page with loose widgets and only empty containers
            // is not PageEmpty, but it still reports WidgetContainerEmpty below.
            if ((scene.Page?.Widgets?.Count ?? 0) == 0 && containers.Count == 0)
            {
                errors.Add(new ErrorContent { PublishErrorType = PublishErrorType.PageEmpty });
            }

            var emptyContainers = containers.Where(c => (c.Contents?.Widgets?.Count ?? 0) == 0)
                .Select(c => new ErrorData { WidgetContainerUuid = c.Uuid }).ToList();
            if (emptyContainers.Count > 0)
            {
                errors.Add(new ErrorContent { PublishErrorType = PublishErrorType.WidgetContainerEmpty, ErrorDataLists = emptyContainers });
            }

            // Widgets with no MediaPath are skipped. File.Exists is also false for a path that
            // cannot be accessed or is malformed, so such media counts as deleted too.
            var deletedMedia = containers.SelectMany(c => (c.Contents?.Widgets ?? new List<WidgetData>())
                    .Where(w => !string.IsNullOrEmpty(w.MediaPath) && !File.Exists(w.MediaPath))
                    .Select(w => new ErrorData { WidgetContainerUuid = c.Uuid, WidgetUuid = w.Uuid })).ToList();
            if (deletedMedia.Count > 0)
            {
                errors.Add(new ErrorContent { PublishErrorType = PublishErrorType.PageMediaDeleted, ErrorDataLists = deletedMedia });
            }

            // One page error per scene, with up to three entries in the order empty page, empty
            // containers, deleted media.
            return errors.Count == 0 ? null : NewPageError(scheduleUuid, playListUuid, scene.Uuid, errors.ToArray());
        }

        private static PageErrorData NewPageError(string scheduleUuid, string playListUuid, Guid sceneUuid, params ErrorContent[] errors)
        {
            var page = new PageErrorData { ScheduleUuid = scheduleUuid, PlayListUuid = playListUuid, SceneUuid = sceneUuid, Errors = errors.ToList() };
            // The back link lets code that holds only an ErrorContent find its schedule, playlist
            // and scene.
            foreach (var error in errors)
            {
                error.PageErrorData = page;
            }
            return page;
        }

        /// <summary>
        /// A partial method with no return value: when no body is supplied for it, calls to it are
        /// removed and do nothing.
        /// </summary>
        partial void Publish(ObservableCollection<ScheduleErrorData> errors);
    }
}
