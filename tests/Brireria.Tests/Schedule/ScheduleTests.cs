/*
 * Drives schedules end to end through the BLL singletons and the real program database. It covers
 * creating, reading, renaming, copying and deleting schedules with their playlist relations, and
 * updating programs. It also covers export and import with media, U-disk export with cancellation,
 * and the program check. Helpers build playlists whose scenes hold VIDEO widgets in containers,
 * insert them directly through PlaylistDataAccess, and attach them to uniquely named schedules.
 * Media files are small text files whose length is their size, so FileSize values are easy to
 * predict.
 */
using BLL.Program;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll;
using Brireria.Bll.ProgramScheduleCommon;
using Brireria.Bll.Schedule;
using Brireria.Core.Program.DbAccess.DataAccess;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;
using Brireria.Core.Program.ProgramCheck;
using Brireria.Core.Program.ProgramCheck.Models;
using Newtonsoft.Json.Linq;

namespace Brireria.Tests.Schedule;

public class ScheduleTests
{
    private static ScheduleListService Schedules => NormalSingleton<ScheduleListService>.Instance;
    private static Schedule2PlayListService Relations => NormalSingleton<Schedule2PlayListService>.Instance;
    private static PlayListService Programs => NormalSingleton<PlayListService>.Instance;

    /// <summary>
    /// Each call makes a fresh folder under TestRoot, so files from different tests never collide.
    /// </summary>
    private static string NewFolder() => Directory.CreateDirectory(Path.Combine(TestRoot.Path, Guid.NewGuid().ToString())).FullName;

    private static string MediaFile(string content)
    {
        var path = Path.Combine(NewFolder(), "clip.mp4");
        File.WriteAllText(path, content);
        return path;
    }

    private static WidgetContainerData Container(params string?[] media) => new()
    {
        Uuid = Guid.NewGuid(),
        Contents = new() { Widgets = media.Select(m => new WidgetData { Uuid = Guid.NewGuid(), Type = "VIDEO", MediaPath = m }).ToList() }
    };

    private static SceneData Scene(List<WidgetData>? widgets, params WidgetContainerData[] containers) => new()
    {
        Uuid = Guid.NewGuid(),
        Page = new PageData { Widgets = widgets, WidgetContainers = containers.ToList() }
    };

    private static string AddProgram(string name, params SceneData[] scenes)
    {
        var row = new PlaylistEntity
        {
            Uuid = Guid.NewGuid().ToString(), Name = name, CreatedTime = DateTime.Now, UpdateTime = DateTime.Now,
            PlaylistJson = iJsonConvert.SerializeObject(new PlayListData { SceneItems = scenes.ToList() })
        };
        Assert.True(new PlaylistDataAccess().Insert(row));
        return row.Uuid;
    }

    private static ScheduleData AddSchedule(params string[] playlistUuids)
    {
        // The default schedule takes the given width and height; renaming it with its own Uuid
        // keeps its name unique across tests.
        Assert.True(Schedules.CreateDefaultScheduleData(1920, 1080, out var schedule));
        schedule.Name = "s " + schedule.Uuid;
        Assert.True(Schedules.UpdateScheduleData(schedule));
        foreach (var uuid in playlistUuids)
        {
            Assert.True(Relations.SaveScheduleRelation(new Schedule2Playlist { ScheduleUuid = schedule.Uuid, PlaylistUuid = uuid }));
        }
        return Schedules.GetScheduleDataByUuid(schedule.Uuid)!;
    }

    [Fact]
    public void Schedules_CreatedFromDeviceSize_ReadRenamedCopiedAndDeletedWithRelations()
    {
        var program = AddProgram("p", Scene(null, Container(MediaFile("12345"))));
        Assert.True(Schedules.CreateDefaultScheduleData(800, 600, out var created));
        Assert.Matches(@"^Schedule_New\d{14}$", created.Name);
        // A schedule counts as empty while it has no relations.
        Assert.True(Schedules.CheckScheduleIsNull(created.Uuid));
        Assert.True(Relations.SaveScheduleRelation(new Schedule2Playlist { ScheduleUuid = created.Uuid, PlaylistUuid = program, StartTime = "08:00:00" }));
        Assert.False(Schedules.CheckScheduleIsNull(created.Uuid));

        var stored = Schedules.GetScheduleDataByUuid(created.Uuid)!;
        // FileSize 5 is the length of the one media file, written as "12345".
        Assert.Equal((800, 600, 5L), (stored.Width, stored.Height, stored.FileSize));
        var relation = Assert.Single(stored.RelationList);
        Assert.Equal(("p", "08:00:00"), (relation.PlayListModel!.Name, relation.StartTime));
        Assert.Contains(Schedules.GetScheduleDatas(), s => s.Uuid == created.Uuid && s.FileSize == 5);
        Assert.Null(Schedules.GetScheduleDataByUuid("missing"));

        stored.Name = "renamed " + created.Uuid;
        Assert.True(Schedules.UpdateScheduleData(stored));
        Assert.True(Schedules.CheckScheduleNameIsExists(stored.Name));
        Assert.False(Schedules.CheckScheduleNameIsExists("none " + created.Uuid));

        var copy = Schedules.GetScheduleDataByUuid(created.Uuid)!;
        copy.Name = "copy " + created.Uuid;
        // The copy keeps the caller's new name but gets a new Uuid, and each relation is
        // duplicated with a new Uuid and the same program and start time.
        Assert.True(Schedules.CopyScheduleData(ref copy));
        Assert.NotEqual(created.Uuid, copy.Uuid);
        Assert.Equal("copy " + created.Uuid, copy.Name);
        var copied = Assert.Single(copy.RelationList);
        Assert.Equal((program, "08:00:00"), (copied.PlaylistUuid, copied.StartTime));
        Assert.NotEqual(relation.Uuid, copied.Uuid);

        Assert.True(Schedules.DeleteScheduleData(created.Uuid));
        // A second delete returns false; the schedule's relations go with it, while the copy keeps
        // its own.
        Assert.False(Schedules.DeleteScheduleData(created.Uuid));
        Assert.Null(Schedules.GetScheduleDataByUuid(created.Uuid));
        Assert.Empty(Relations.GetScheduleRelationEntities(created.Uuid));
        Assert.Single(Schedules.GetScheduleDataByUuid(copy.Uuid)!.RelationList);
    }

    [Fact]
    public void Relations_DeletedByUuidAndByPlaylistOfOneSchedule_Playlists_ReadUpdatedListed()
    {
        var first = AddProgram("a", Scene(null, Container((string?)null)));
        var second = AddProgram("b");
        var schedule = AddSchedule(first, first, second);
        var other = AddSchedule(first);

        // The test relies on RelationList keeping insertion order, so index 2 is the relation to
        // second.
        Assert.True(Relations.DeleteScheduleRelation(schedule.RelationList[2].Uuid));
        Assert.False(Relations.DeleteScheduleRelation(schedule.RelationList[2].Uuid));
        // One call removes both relations from this schedule to first but leaves the one in other,
        // so this schedule ends up empty.
        Assert.True(Relations.DeleteScheduleRelationByPlayListUuid(schedule.Uuid, first));
        Assert.True(Schedules.CheckScheduleIsNull(schedule.Uuid));
        Assert.False(Schedules.CheckScheduleIsNull(other.Uuid));

        var program = Programs.GetPlayListDataByUuid(first)!;
        Assert.Equal(("a", 1), (program.Name, program.SceneItems.Count));
        program.Name = "a2";
        program.SceneItems.Clear();
        Assert.True(Programs.UpdatePlayList(program));
        var reread = Programs.GetPlayListDataByUuid(first)!;
        // Saving a program with no scenes stores TotalDurationFromDb as -1, the value the duration
        // backfill treats as pending.
        Assert.Equal(("a2", 0, -1L), (reread.Name, reread.SceneItems.Count, reread.TotalDurationFromDb));
        Assert.False(Programs.UpdatePlayList(new PlayListData { Uuid = "missing" }));
        Assert.Null(Programs.GetPlayListDataByUuid("missing"));
        Assert.Contains(Programs.GetPlayListDatas()!, p => p.Uuid == second && p.Name == "b");
    }

    [Fact]
    public void ExportThenImport_AddsNewSchedulesWithRenamedProgramsAndTheirMedia()
    {
        var media = MediaFile("abc");
        var program = AddProgram("prog", Scene(null, Container(media, media)));
        var schedule = AddSchedule(program, program);
        var folder = NewFolder();
        var progress = new List<(ProgressStatus Status, double Overall)>();
        // Maps each step's percent to an overall value so the test can check that progress never
        // moves backwards.
        void Report(ProgressStatus status, int percent, string message) => progress.Add((status, ImportExportShared.CalculateOverallProgress(status, percent)));

        Assert.True(ScheduleExportBLL.ExportSchedule(schedule, null, folder, false, Report, CancellationToken.None));
        Assert.Contains(progress, p => p.Status == ProgressStatus.CopyingMedia);
        Assert.Equal((ProgressStatus.Completed, 100d), progress.Last());
        // Sorting the overall values must leave them unchanged, which means they never decrease.
        Assert.Equal(progress.Select(p => p.Overall).Order(), progress.Select(p => p.Overall));
        // Deleting the source media means the import can only succeed from the copy that the
        // export wrote.
        File.Delete(media);

        progress.Clear();
        Assert.True(ScheduleImportBLL.ImportSchedule(folder, new List<string> { schedule.Name }, new List<string> { "prog" }, Report));
        Assert.Equal(ProgressStatus.Completed, progress.Last().Status);
        // Because the original names still exist, the import adds "(1)" to both the schedule and
        // the program.
        var imported = Schedules.GetScheduleDataByUuid(Schedules.GetScheduleDatas().Single(s => s.Name == schedule.Name + "(1)").Uuid)!;
        Assert.Equal(2, imported.RelationList.Count);
        // Both relations to the same program import as one new program, and its two widgets share
        // one copied file that holds "abc".
        Assert.Equal(imported.RelationList[0].PlaylistUuid, imported.RelationList[1].PlaylistUuid);
        var importedProgram = imported.RelationList[0].PlayListModel!;
        Assert.Equal("prog(1)", importedProgram.Name);
        Assert.NotEqual(program, importedProgram.Uuid);
        var paths = ImportExportShared.GetWidgets(importedProgram).Select(w => w.MediaPath!).Distinct();
        Assert.Equal("abc", File.ReadAllText(Assert.Single(paths)));

        progress.Clear();
        Assert.False(ScheduleImportBLL.ImportSchedule(NewFolder(), new(), new(), Report));
        Assert.Equal(ProgressStatus.Failed, progress.Last().Status);
    }

    [Fact]
    public void UDiskExport_CancelledStopsWithoutScheduleFile_ThenWritesOnlyItsScheduleAndCommandFile()
    {
        var schedule = AddSchedule(AddProgram("u", Scene(null, Container(MediaFile("x")))));
        var folder = NewFolder();
        var exportPath = ImportExportShared.GetExportPath(folder);
        Directory.CreateDirectory(exportPath);
        File.WriteAllText(Path.Combine(exportPath, "schedule_old.json"), "{}");
        using var cts = new CancellationTokenSource();
        var statuses = new List<ProgressStatus>();

        // Cancelling as soon as media copying starts makes the export return false. It reports
        // neither Completed nor Failed and leaves no schedule file, including the stale
        // schedule_old.json.
        Assert.False(ScheduleExportBLL.ExportSchedule(schedule, null, folder, true, (status, _, _) =>
        {
            statuses.Add(status);
            if (status == ProgressStatus.CopyingMedia) cts.Cancel();
        }, cts.Token));
        Assert.DoesNotContain(ProgressStatus.Completed, statuses);
        Assert.DoesNotContain(ProgressStatus.Failed, statuses);
        Assert.Empty(Directory.GetFiles(exportPath, "schedule_*.json"));

        Assert.True(ScheduleExportBLL.ExportSchedule(schedule, null, folder, true, (_, _, _) => { }, CancellationToken.None));
        // A full U-disk export leaves exactly one schedule file, named after this schedule's Uuid.
        Assert.Equal($"schedule_{schedule.Uuid}.json", Path.GetFileName(Assert.Single(Directory.GetFiles(exportPath, "schedule_*.json"))));
        var commandPath = Path.Combine(exportPath, "command.json");
        Assert.True(ScheduleExportBLL.SetUDiskPlayCommandFile(commandPath, true, false, "pw"));
        var command = JObject.Parse(File.ReadAllText(commandPath));
        // The command file stores the play flag, copy flag and password under playMode, copyMode
        // and password.
        Assert.Equal((true, false, "pw"), ((bool)command["playMode"]!, (bool)command["copyMode"]!, (string?)command["password"]));
    }

    [Fact]
    public void ProgramCheck_FindsEachErrorKind_AndNoneOnCleanDataOrWithoutDevice()
    {
        var device = new DeviceModel { Sn = "check" };
        // The clean program has one page with a default widget and one page whose container holds
        // an existing file.
        var clean = AddSchedule(AddProgram("clean", Scene(new List<WidgetData> { new() }), Scene(null, Container(MediaFile("m")))));
        Assert.Empty(ProgramCheckManager.GetInstance().ProgramCheck(clean, device));

        var goneMedia = MediaFile("g");
        var emptyContainer = Container();
        var mediaContainer = Container(goneMedia, MediaFile("kept"));
        var emptyPage = Scene(null);
        var brokenPage = Scene(null, emptyContainer, mediaContainer);
        var deleted = Guid.NewGuid().ToString();
        // The schedule also links a random Uuid that names no program, which raises
        // ProgramDeleted.
        var broken = AddSchedule(AddProgram("broken", emptyPage, brokenPage), deleted);
        File.Delete(goneMedia);
        // Without a device the check reports nothing, even for broken data.
        Assert.Empty(ProgramCheckManager.GetInstance().ProgramCheck(broken, null));

        // ToDictionary throws on a repeated error type, so this also asserts that each kind
        // appears exactly once.
        var errors = ProgramCheckManager.GetInstance().ProgramCheck(broken, device)
            .SelectMany(s => s.PageErrors).SelectMany(p => p.Errors)
            .ToDictionary(e => e.PublishErrorType, e => (e.PageErrorData.PlayListUuid, e.PageErrorData.SceneUuid, Items: e.ErrorDataLists.Select(i => (i.WidgetContainerUuid, i.WidgetUuid)).ToList()));
        Assert.Equal(4, errors.Count);
        Assert.Equal((deleted, Guid.Empty), (errors[PublishErrorType.ProgramDeleted].PlayListUuid, errors[PublishErrorType.ProgramDeleted].SceneUuid));
        Assert.Equal(emptyPage.Uuid, errors[PublishErrorType.PageEmpty].SceneUuid);
        Assert.Equal((brokenPage.Uuid, emptyContainer.Uuid), (errors[PublishErrorType.WidgetContainerEmpty].SceneUuid, Assert.Single(errors[PublishErrorType.WidgetContainerEmpty].Items).WidgetContainerUuid));
        // Only the deleted file is reported, with its container and widget Uuids; the kept file in
        // the same container is not.
        Assert.Equal((mediaContainer.Uuid, mediaContainer.Contents!.Widgets![0].Uuid), Assert.Single(errors[PublishErrorType.PageMediaDeleted].Items));
    }
}
