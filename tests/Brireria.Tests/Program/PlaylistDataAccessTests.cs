/*
 * Exercises PlaylistDataAccess against the shared Playlist table. It covers listing one program
 * type's metadata and the two backfills that fill in TotalDuration and the JT program id. Tests
 * insert rows with fresh Uuids, and either filter results to those rows or compare counts against
 * a snapshot taken first, because other rows may already exist.
 */
using Brireria.Core.Program.DbAccess.DataAccess;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Tests.Program;

/// <summary>
/// The backfill counts are over the whole Playlist table, so these run apart from parallel tests.
/// </summary>
[CollectionDefinition("ProgramDatabase", DisableParallelization = true)]
public class ProgramDatabaseCollection
{
}

[Collection("ProgramDatabase")]
public class PlaylistDataAccessTests
{
    private readonly PlaylistDataAccess _dal = new PlaylistDataAccess();

    /// <summary>
    /// A totalDuration of -1 is what the duration backfill counts as pending; CreatedTime is set
    /// one day before UpdateTime.
    /// </summary>
    private PlaylistEntity Add(ProgramType type, DateTime updated, long totalDuration = -1)
    {
        var row = new PlaylistEntity
        {
            Uuid = Guid.NewGuid().ToString(), Name = "p", Desc = "d", ProgramType = type, TotalDuration = totalDuration,
            UpdateTime = updated, CreatedTime = updated.AddDays(-1), PlaylistJson = "{}"
        };
        Assert.True(_dal.Insert(row));
        return row;
    }

    [Fact]
    public void QueryPlayListMetaList_GivesOneTypeNewestFirstWithAliasedColumns()
    {
        var older = Add(ProgramType.JT, new DateTime(2024, 1, 1, 8, 0, 0), 4000);
        var newer = Add(ProgramType.JT, new DateTime(2024, 3, 1, 8, 0, 0));
        var other = Add(ProgramType.PlayList, new DateTime(2024, 2, 1, 8, 0, 0));

        // Filtering to this test's three Uuids drops rows left by other tests; other must still be
        // missing because it is a PlayList row.
        var mine = _dal.QueryPlayListMetaList(ProgramType.JT).Where(p => p.Uuid == older.Uuid || p.Uuid == newer.Uuid || p.Uuid == other.Uuid).ToList();

        Assert.Equal(new[] { newer.Uuid, older.Uuid }, mine.Select(p => p.Uuid));
        var olderMeta = mine[1];
        // The stored 4000 comes back as TotalDurationFromDb, and a row never given a JT program id
        // reads -1.
        Assert.Equal((4000L, -1, "d", ProgramType.JT), (olderMeta.TotalDurationFromDb, olderMeta.JTProgramIdFromDb, olderMeta.Desc, olderMeta.ProgramType));
        Assert.Equal((older.UpdateTime, older.CreatedTime), (olderMeta.DesktopUpdatetime, olderMeta.DesktopCreatetime));
    }

    [Fact]
    public void DurationBackfill_TouchesOnlyPendingRowsAndOnlyOnce()
    {
        int before = _dal.CountPendingTotalDurationBackfill();
        var pending = Add(ProgramType.PlayList, DateTime.Now);
        var pendingJt = Add(ProgramType.JT, DateTime.Now);
        var done = Add(ProgramType.PlayList, DateTime.Now, 3000);
        // Both the PlayList row and the JT row without a duration are pending; the row inserted
        // with 3000 is not.
        Assert.Equal(before + 2, _dal.CountPendingTotalDurationBackfill());

        var batch = _dal.FetchPendingTotalDurationBatch(int.MaxValue);
        Assert.Contains(batch, r => r.Uuid == pendingJt.Uuid && r.ProgramType == ProgramType.JT && r.PlaylistJson == "{}");
        Assert.DoesNotContain(batch, r => r.Uuid == done.Uuid);
        // The argument caps the batch size, so a limit of 1 gives exactly one row while any row is
        // pending.
        Assert.Single(_dal.FetchPendingTotalDurationBatch(1));

        Assert.Equal(1, _dal.UpdateTotalDuration(pending.Uuid, 7000));
        // A write only applies while the row is pending. A second value for the same row, or any
        // value for a row that already has one, changes 0 rows, and the first 7000 stays.
        Assert.Equal(0, _dal.UpdateTotalDuration(pending.Uuid, 9000));
        Assert.Equal(0, _dal.UpdateTotalDuration(done.Uuid, 9000));
        Assert.Equal(before + 1, _dal.CountPendingTotalDurationBackfill());
        var stored = _dal.QueryPlayListMetaList(ProgramType.PlayList).ToDictionary(p => p.Uuid);
        Assert.Equal((7000L, 3000L), (stored[pending.Uuid].TotalDurationFromDb, stored[done.Uuid].TotalDurationFromDb));
    }

    [Fact]
    public void JtProgramIdBackfill_IsLimitedToPlayListRowsAndWritesOnce()
    {
        int before = _dal.CountPendingJtProgramIdBackfill();
        var playList = Add(ProgramType.PlayList, DateTime.Now);
        var jt = Add(ProgramType.JT, DateTime.Now);
        // Only the PlayList row raises this count, because JT rows never take part in the program
        // id backfill.
        Assert.Equal(before + 1, _dal.CountPendingJtProgramIdBackfill());

        var batch = _dal.FetchPendingJtProgramIdBatch(int.MaxValue);
        Assert.Contains(batch, r => r.Uuid == playList.Uuid);
        Assert.DoesNotContain(batch, r => r.Uuid == jt.Uuid);

        Assert.Equal(1, _dal.UpdateJtProgramId(playList.Uuid, 12));
        // As with durations, the first id written wins: 13 changes nothing and 12 is read back.
        Assert.Equal(0, _dal.UpdateJtProgramId(playList.Uuid, 13));
        Assert.Equal(before, _dal.CountPendingJtProgramIdBackfill());
        Assert.Equal(12, _dal.QueryPlayListMetaList(ProgramType.PlayList).Single(p => p.Uuid == playList.Uuid).JTProgramIdFromDb);
    }
}
