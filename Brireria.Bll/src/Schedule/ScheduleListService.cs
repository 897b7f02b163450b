using System.IO;
using BLL.Program;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.ProgramScheduleCommon;
using Brireria.Core.Program.DbAccess.DataAccess;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Bll.Schedule
{
    /// <summary>
    /// The stored schedules; each call returns fresh objects the caller may change before saving.
    /// </summary>
    public class ScheduleListService
    {
        private readonly ScheduleDataAccess _dataAccess = new();

        private static Schedule2PlayListService Relations => NormalSingleton<Schedule2PlayListService>.Instance;

        public List<ScheduleData> GetScheduleDatas()
        {
            return _dataAccess.QueryAll().Select(ToScheduleData).ToList();
        }

        /// <summary>
        /// The schedule with its relations and their playlists; null when unknown.
        /// </summary>
        public ScheduleData? GetScheduleDataByUuid(string uuid)
        {
            var entity = _dataAccess.QueryByUuid(uuid);
            if (entity == null)
            {
                return null;
            }

            var data = ToScheduleData(entity);
            foreach (var relation in Relations.GetScheduleRelationEntities(uuid).Select(Schedule2PlayListService.ToRelation))
            {
                relation.PlayListModel = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(relation.PlaylistUuid);
                data.RelationList.Add(relation);
            }
            return data;
        }

        public bool CheckScheduleNameIsExists(string name)
        {
            return _dataAccess.QueryBySql<int>("SELECT COUNT(1) FROM Schedule WHERE Name = @Name;", new { Name = name }).First() > 0;
        }

        /// <summary>
        /// Saves the schedule's name and size.
        /// </summary>
        public bool UpdateScheduleData(ScheduleData scheduleData)
        {
            var entity = _dataAccess.QueryByUuid(scheduleData.Uuid);
            if (entity == null)
            {
                return false;
            }

            entity.Name = scheduleData.Name;
            entity.Width = scheduleData.Width;
            entity.Height = scheduleData.Height;
            entity.UpdateTime = DateTime.Now;
            return _dataAccess.Update(entity);
        }

        /// <summary>
        /// Deletes the schedule and its relations; false when there was no such schedule.
        /// </summary>
        public bool DeleteScheduleData(string uuid)
        {
            Relations.DeleteScheduleRelations(uuid);
            return _dataAccess.Delete(uuid);
        }

        /// <summary>
        /// True when the schedule holds no playlist.
        /// </summary>
        public bool CheckScheduleIsNull(string uuid)
        {
            return Relations.GetScheduleRelationEntities(uuid).Count == 0;
        }

        /// <summary>
        /// Stores a new empty schedule of the given size, named "Schedule_New" and the time.
        /// </summary>
        public bool CreateDefaultScheduleData(int width, int height, out ScheduleData scheduleData)
        {
            var now = DateTime.Now;
            var entity = new ScheduleEntity
            {
                Uuid = Guid.NewGuid().ToString(),
                Name = ResourceDictionaryManager.GetResource("Schedule_New") + now.ToString("yyyyMMddHHmmss"),
                Width = width,
                Height = height,
                CreatedTime = now,
                UpdateTime = now,
            };
            scheduleData = ToScheduleData(entity);
            return _dataAccess.Insert(entity);
        }

        /// <summary>
        /// Stores a copy of the schedule under its (new) name with a new uuid and copies of its
        /// relations; on success scheduleData is the copy.
        /// </summary>
        public bool CopyScheduleData(ref ScheduleData scheduleData)
        {
            var now = DateTime.Now;
            var entity = new ScheduleEntity
            {
                Uuid = Guid.NewGuid().ToString(),
                Name = scheduleData.Name,
                Width = scheduleData.Width,
                Height = scheduleData.Height,
                CreatedTime = now,
                UpdateTime = now,
            };
            if (!_dataAccess.Insert(entity))
            {
                return false;
            }

            foreach (var relation in Relations.GetScheduleRelationEntities(scheduleData.Uuid).Select(Schedule2PlayListService.ToRelation))
            {
                relation.Uuid = Guid.NewGuid().ToString();
                relation.ScheduleUuid = entity.Uuid;
                Relations.SaveScheduleRelation(relation);
            }
            scheduleData = GetScheduleDataByUuid(entity.Uuid)!;
            return true;
        }

        private ScheduleData ToScheduleData(ScheduleEntity e)
        {
            return new ScheduleData
            {
                Uuid = e.Uuid,
                Name = e.Name ?? "",
                Width = e.Width,
                Height = e.Height,
                DesktopCreateTime = e.CreatedTime,
                DesktopUpdateTime = e.UpdateTime,
                FileSize = GetFileSize(e.Uuid),
            };
        }

        /// <summary>
        /// Bytes of the existing media files the schedule's playlists use, each file counted once.
        /// </summary>
        private static long GetFileSize(string scheduleUuid)
        {
            return Relations.GetScheduleRelationEntities(scheduleUuid).Select(r => r.PlaylistUuid ?? "").Distinct()
                .Select(NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid).OfType<PlayListData>()
                .SelectMany(ImportExportShared.GetWidgets).Select(w => w.MediaPath).OfType<string>().Distinct()
                .Where(File.Exists).Sum(p => new FileInfo(p).Length);
        }
    }
}
