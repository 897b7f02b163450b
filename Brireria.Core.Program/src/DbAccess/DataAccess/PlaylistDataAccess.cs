/*
 * Reads and updates Playlist rows through Dapper-based helpers inherited from DataAccessBase. One
 * query lists playlist metadata for a program type, newest update first, and logs its row count
 * and elapsed time. Two backfill flows each count pending rows, fetch a limited batch, then update
 * each row by Uuid. One flow fills TotalDuration; the other fills JTProgramId for PlayList
 * programs only. In both, -1 marks a row as still pending.
 */
using Brireria.Base.DB.DAL.DapperData;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;
using Brireria.Base.Log;
using System.Diagnostics;

namespace Brireria.Core.Program.DbAccess.DataAccess
{
    public class PlaylistDataAccess : DataAccessBase<PlaylistEntity>
    {
        public List<PlayListData> QueryPlayListMetaList(ProgramType programType)
        {
            var sw = Stopwatch.StartNew();
            // Columns whose names differ from the PlayListData properties are aliased so the
            // mapper can bind them, e.g. TotalDuration is read into TotalDurationFromDb.
            string sql = @"
SELECT
    Uuid,
    Name,
    PickPolicy,
    Width,
    Height,
    Thumbpath,
    Desc,
    RisplayScreen,
    Series,
    Equipment,
    ProgramType,
    TotalDuration AS TotalDurationFromDb,
    JTProgramId AS JTProgramIdFromDb,
    UpdateTime AS DesktopUpdatetime,
    CreatedTime AS DesktopCreatetime
FROM Playlist
WHERE ProgramType = @ProgramType
ORDER BY UpdateTime DESC;";

            // The enum is cast to int so the parameter compares against the ProgramType column as
            // a number.
            var result = QueryBySql<PlayListData>(sql, new { ProgramType = (int)programType }).ToList();
            sw.Stop();
            NLogHelper.LogInfo(
                LogModuleType.DesktopManager,
                $"[PerfTiming][DB] QueryPlayListMetaList end programType={(int)programType} rows={result.Count} elapsedMs={sw.ElapsedMilliseconds}",
                "QueryPlayListMetaList");
            return result;
        }

        /// <summary>
        /// 需要异步补算 TotalDuration = -1 的节目数（全表计数）。
        /// </summary>
        public int CountPendingTotalDurationBackfill()
        {
            const string sql = "SELECT COUNT(1) FROM Playlist WHERE TotalDuration = -1;";
            // FirstOrDefault yields 0 if the query returns no row.
            return QueryBySql<int>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 拉取一批待补算的节目定义（不含缩略图 BLOB 查询）。
        /// </summary>
        public List<PlaylistDurationBackfillRow> FetchPendingTotalDurationBatch(int limit)
        {
            // There is no ORDER BY, so which pending rows come back is up to the database, and a
            // row keeps appearing in later batches until its TotalDuration is no longer -1.
            const string sql = @"
SELECT Uuid, PlaylistJson, ProgramType
FROM Playlist
WHERE TotalDuration = -1
LIMIT @Limit;";
            return QueryBySql<PlaylistDurationBackfillRow>(sql, new { Limit = limit }).ToList();
        }

        /// <summary>
        /// 写入计算后的 TotalDuration（毫秒）。
        /// </summary>
        public int UpdateTotalDuration(string uuid, long totalDurationMs)
        {
            // The TotalDuration = -1 guard means a row that has already been filled, for example
            // by another pass, is not overwritten.
            const string sql = @"
UPDATE Playlist
SET TotalDuration = @TotalDuration
WHERE Uuid = @Uuid AND TotalDuration = -1;";
            return ExecuteWriteSql(sql, new
            {
                Uuid = uuid,
                TotalDuration = totalDurationMs,
            });
        }

        public int CountPendingJtProgramIdBackfill()
        {
            const string sql = @"
SELECT COUNT(1)
FROM Playlist
WHERE ProgramType = @ProgramType AND JTProgramId = -1;";
            // Only PlayList programs are counted, so this figure matches what
            // FetchPendingJtProgramIdBatch can return.
            return QueryBySql<int>(sql, new { ProgramType = (int)ProgramType.PlayList }).FirstOrDefault();
        }

        public List<PlaylistDurationBackfillRow> FetchPendingJtProgramIdBatch(int limit)
        {
            const string sql = @"
SELECT Uuid, PlaylistJson, ProgramType
FROM Playlist
WHERE ProgramType = @ProgramType AND JTProgramId = -1
LIMIT @Limit;";
            return QueryBySql<PlaylistDurationBackfillRow>(sql, new
            {
                ProgramType = (int)ProgramType.PlayList,
                Limit = limit,
            }).ToList();
        }

        public int UpdateJtProgramId(string uuid, int jtProgramId)
        {
            const string sql = @"
UPDATE Playlist
SET JTProgramId = @JTProgramId
WHERE Uuid = @Uuid AND JTProgramId = -1;";
            return ExecuteWriteSql(sql, new
            {
                Uuid = uuid,
                JTProgramId = jtProgramId,
            });
        }
    }

    /// <summary>
    /// Carries the fields both backfill flows need; PlaylistJson may be null.
    /// </summary>
    public sealed class PlaylistDurationBackfillRow
    {
        public string Uuid { get; set; } = string.Empty;
        public string? PlaylistJson { get; set; }
        public ProgramType ProgramType { get; set; }
    }
}
