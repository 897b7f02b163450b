using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;

namespace Brireria.Tests.Base;

public class TrackingPointTests
{
    [Fact]
    public void TryTrackSuperProgram_WritesTheBuiltEventToTheLog_AndSwallowsAFailingFactory()
    {
        var sn = Guid.NewGuid().ToString("N");

        Assert.True(TrackingPointManager.Instance.TryTrackSuperProgram(SuperProgramOperationType.Delete,
            () => TrackingPointBuilder.BuildDeleteScheduleProperties(OperationTypeConverter.ToTerminalTypeString(TerminalType.Device), sn, "s1", success: false, reason: "r1", value: "")));
        Assert.False(TrackingPointManager.Instance.TryTrackSuperProgram(SuperProgramOperationType.New, () => throw new InvalidOperationException()));

        var line = Directory.GetFiles(Config.CommonFolderHelper.LogFolder, "*.log").SelectMany(ReadShared).Single(l => l.Contains(sn));
        Assert.Contains("operation=Delete", line);
        Assert.Contains("\"TerminalType\":\"device\"", line);
        Assert.Contains("\"IsSuccess\":false,\"FailureReason\":\"r1\"", line);
    }

    private static string[] ReadShared(string path)
    {
        using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        return reader.ReadToEnd().Split('\n');
    }
}
