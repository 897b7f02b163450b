/*
 * Reads and writes Schedule2Playlist rows through Schedule2PlaylistDataAccess and maps between the
 * stored entity and the Schedule2Playlist model. Reads and bulk deletes use parameterized SQL
 * keyed by schedule uuid, while single rows are deleted or saved through the data access object.
 * ToRelation turns null text into empty strings, while ToEntity copies values unchanged.
 */
using Brireria.Core.Program.DbAccess.DataAccess;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Bll.Schedule
{
    /// <summary>
    /// The stored relations between schedules and playlists.
    /// </summary>
    public class Schedule2PlayListService
    {
        private readonly Schedule2PlaylistDataAccess _dataAccess = new();

        /// <summary>
        /// The schedule's relation rows in the order they were added.
        /// </summary>
        public List<Schedule2PlaylistEntity> GetScheduleRelationEntities(string scheduleUuid)
        {
            // Ordering by rowid returns rows in insertion order, and an update leaves a row in its
            // place.
            return _dataAccess.QueryBySql<Schedule2PlaylistEntity>(
                "SELECT * FROM Schedule2Playlist WHERE ScheduleUuid = @ScheduleUuid ORDER BY rowid;",
                new { ScheduleUuid = scheduleUuid }).ToList();
        }

        public bool DeleteScheduleRelation(string relationUuid)
        {
            return _dataAccess.Delete(relationUuid);
        }

        /// <summary>
        /// Deletes every relation of the schedule that points at the playlist.
        /// </summary>
        public bool DeleteScheduleRelationByPlayListUuid(string scheduleUuid, string playListUuid)
        {
            // A count above 0 becomes true; a pair with no matching rows gives false.
            return _dataAccess.ExecuteWriteSql(
                "DELETE FROM Schedule2Playlist WHERE ScheduleUuid = @ScheduleUuid AND PlaylistUuid = @PlaylistUuid;",
                new { ScheduleUuid = scheduleUuid, PlaylistUuid = playListUuid }) > 0;
        }

        public int DeleteScheduleRelations(string scheduleUuid)
        {
            // Returns the number of rows removed, 0 when the schedule had none.
            return _dataAccess.ExecuteWriteSql("DELETE FROM Schedule2Playlist WHERE ScheduleUuid = @ScheduleUuid;",
                new { ScheduleUuid = scheduleUuid });
        }

        /// <summary>
        /// Stores the relation: updates its row, or adds it when there is none.
        /// </summary>
        public bool SaveScheduleRelation(Schedule2Playlist relation)
        {
            var entity = ToEntity(relation);
            // Update is tried first, and Insert runs only when Update returns false.
            return _dataAccess.Update(entity) || _dataAccess.Insert(entity);
        }

        public static Schedule2Playlist ToRelation(Schedule2PlaylistEntity e)
        {
            // Null text columns become empty strings; dates are copied as stored.
            return new Schedule2Playlist
            {
                Uuid = e.Uuid,
                ScheduleUuid = e.ScheduleUuid ?? "",
                PlaylistUuid = e.PlaylistUuid ?? "",
                ConstraintName = e.ConstraintName ?? "",
                StartDate = e.StartDate,
                EndDate = e.EndDate,
                StartTime = e.StartTime ?? "",
                EndTime = e.EndTime ?? "",
                RepeatDays = e.RepeatDays ?? "",
            };
        }

        private static Schedule2PlaylistEntity ToEntity(Schedule2Playlist r)
        {
            return new Schedule2PlaylistEntity
            {
                Uuid = r.Uuid,
                ScheduleUuid = r.ScheduleUuid,
                PlaylistUuid = r.PlaylistUuid,
                ConstraintName = r.ConstraintName,
                StartDate = r.StartDate,
                EndDate = r.EndDate,
                StartTime = r.StartTime,
                EndTime = r.EndTime,
                RepeatDays = r.RepeatDays,
            };
        }
    }
}
