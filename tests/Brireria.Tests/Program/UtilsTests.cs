/*
 * Pins down the Program Utils duration rules on small in-memory playlists. It checks which rule
 * names count as duration or times rules, how a page's length follows from its widgets and
 * repeats, how repeats and page-switch times are normalized, and when a page's Duration is
 * overwritten. W builds a widget and Scene builds a page. WithContainer adds one widget container
 * so each rule is also checked on contained widgets.
 */
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Newtonsoft.Json.Linq;
using ProgramUtils = Brireria.Core.Program.Utils;

namespace Brireria.Tests.Program;

public class UtilsTests
{
    private static WidgetData W(long duration, int? repeat = null, string type = "IMAGE", string? metadata = null)
    {
        return new WidgetData { Uuid = Guid.NewGuid(), Type = type, Duration = duration, RepeatCount = repeat, Metadata = metadata == null ? null : JToken.Parse(metadata) };
    }

    private static SceneData Scene(string? rules, int repeat, long? duration, params WidgetData[] widgets)
    {
        return new SceneData { Rules = rules, RepeatCount = repeat, Duration = duration, Page = new PageData { Widgets = widgets.ToList() } };
    }

    private static SceneData WithContainer(SceneData scene, params WidgetData[] widgets)
    {
        scene.Page!.WidgetContainers = new List<WidgetContainerData> { new WidgetContainerData { Contents = new WidgetContainerContents { Widgets = widgets.ToList() } } };
        return scene;
    }

    [Fact]
    public void RuleHelpersAndConvertRuleForDevice()
    {
        Assert.Equal((true, false, false), (ProgramUtils.IsDurationRule("duration"), ProgramUtils.IsDurationRule("TIMES"), ProgramUtils.IsDurationRule(null)));
        Assert.Equal((true, true, false, false), (ProgramUtils.IsTimesRule(null), ProgramUtils.IsTimesRule("times_complete"), ProgramUtils.IsTimesRule("DURATION"), ProgramUtils.IsTimesRule("other")));
        // Rule names are matched regardless of case. "times" with the flag set becomes
        // TIMES_COMPLETE, and TIMES_COMPLETE with the flag clear becomes TIMES. Null and unknown
        // names become TIMES.
        Assert.Equal(
            new[] { "TIMES", "DURATION", "TIMES_COMPLETE", "TIMES", "TIMES" },
            new[] { ProgramUtils.ConvertRuleForDevice(null, true), ProgramUtils.ConvertRuleForDevice("duration", false), ProgramUtils.ConvertRuleForDevice("times", true), ProgramUtils.ConvertRuleForDevice("TIMES_COMPLETE", false), ProgramUtils.ConvertRuleForDevice("other", true) });
    }

    [Fact]
    public void GetTotalDurationByPlayListData_RulesCacheRecalculationAndJt()
    {
        var times = Scene("TIMES", 2, null, W(3000), W(8000));
        var list = new PlayListData { SceneItems = { times, Scene("DURATION", 3, 4000, W(10000)), new SceneData { Duration = 500 } } };

        // The TIMES page counts its longest widget, 8000, times repeat 2, giving 16000. The
        // DURATION page adds its own 4000 and ignores repeat 3 and its 10000 widget. The page-less
        // scene adds nothing despite Duration 500, for a total of 20000.
        Assert.Equal(20000, ProgramUtils.GetTotalDurationByPlayListData(list));
        Assert.Equal(8000, times.CalculatedDuration);
        times.CalculatedDuration = 5000;
        // Without the recalculation flag the cached CalculatedDuration is used as is: 5000 × 2 +
        // 4000 = 14000.
        Assert.Equal(14000, ProgramUtils.GetTotalDurationByPlayListData(list));
        Assert.Equal(20000, ProgramUtils.GetTotalDurationByPlayListData(list, true));
        Assert.Equal(8000, times.CalculatedDuration);

        list.ProgramType = ProgramType.JT;
        times.Duration = 6000;
        // In a JT program the TIMES page counts its own Duration 6000 once, so the total is 6000 +
        // 4000 = 10000.
        Assert.Equal(10000, ProgramUtils.GetTotalDurationByPlayListData(list, true));
        Assert.Equal(0, ProgramUtils.GetTotalDurationByPlayListData(null));
    }

    [Fact]
    public void GetTotalDurationBySceneItem_Cases()
    {
        var folded = W(5000, 2);
        var video = W(4000, 3, "VIDEO");
        var timesPage = WithContainer(Scene("TIMES", 2, null, W(3000), video), W(2000), folded);
        // The effective widget lengths are 3000, 4000 × 3 = 12000 for the video, 2000, and 5000 ×
        // 2 = 10000. The longest, 12000, becomes CalculatedDuration, and times repeat 2 gives
        // 24000.
        Assert.Equal(24000, ProgramUtils.GetTotalDurationBySceneItem(timesPage));
        // A non-video widget's repeat is folded into its Duration and reset to 1, while the video
        // keeps its repeat of 3.
        Assert.Equal((12000L, 10000L, 1, 3), (timesPage.CalculatedDuration!.Value, folded.Duration, folded.RepeatCount!.Value, video.RepeatCount!.Value));

        // A DURATION page with a widget yields 8000, which is neither its Duration of 1000 nor
        // that times repeat 2.
        Assert.Equal(8000, ProgramUtils.GetTotalDurationBySceneItem(Scene("DURATION", 2, 1000, W(8000))));

        var emptyTimes = Scene(null, 3, 7000);
        // A times page without widgets is 0 whatever its Duration. A DURATION page without widgets
        // falls back to its Duration; with no Duration it yields 0 and leaves CalculatedDuration
        // null.
        Assert.Equal(0, ProgramUtils.GetTotalDurationBySceneItem(emptyTimes));
        Assert.Equal(0, emptyTimes.CalculatedDuration);

        var emptyDuration = Scene("DURATION", 3, 7000);
        Assert.Equal(7000, ProgramUtils.GetTotalDurationBySceneItem(emptyDuration));
        Assert.Equal(7000, emptyDuration.CalculatedDuration);

        var emptyNoDuration = Scene("DURATION", 1, null);
        Assert.Equal(0, ProgramUtils.GetTotalDurationBySceneItem(emptyNoDuration));
        Assert.Null(emptyNoDuration.CalculatedDuration);
    }

    [Fact]
    public void NormalizeWidgetRepeatCount_VideoKeepsLengthOthersMultiplyContainersToo()
    {
        var video = W(5000, 3, "VIDEO");
        var image = W(2000, 3);
        var single = W(1500, null);
        var inText = W(1000, 4, "RICH_TEXT");
        var inVideo = W(7000, 2, "VIDEO");
        var list = new PlayListData { SceneItems = { WithContainer(Scene("TIMES", 1, null, video, image, single), inText, inVideo) } };

        ProgramUtils.NormalizeWidgetRepeatCount(list);

        // Here the image becomes 2000 × 3 = 6000 and the contained RICH_TEXT 1000 × 4 = 4000, both
        // videos keep their length with repeat 1, and the widget without a repeat is untouched.
        Assert.Equal(
            new (long, int?)[] { (5000, 1), (6000, 1), (1500, null), (4000, 1), (7000, 1) },
            new[] { video, image, single, inText, inVideo }.Select(w => (w.Duration, w.RepeatCount)));
    }

    [Fact]
    public void NormalizeWidgetPageSwitchRemainDuration_PerMediaTypeAndSavedWithThePlaylist()
    {
        // Builds a DisplayStyle object whose page-switch RemainDuration is given in seconds.
        static string Style(string type, int seconds) => $"{{\"Type\":\"{type}\",\"PageSwitchAttributes\":{{\"RemainDuration\":{seconds}}}}}";
        var widgets = new[]
        {
            W(0, null, "RICH_TEXT", $"{{\"Content\":{{\"DisplayStyle\":{Style("PAGE_SWITCH", 5)}}},\"Font\":\"Arial\"}}"),
            W(0, null, "ARCH_TEXT", $"{{\"Content\":{{\"DisplayStyle\":{Style("PAGE_SWITCH", 1)}}}}}"),
            W(0, null, "TABLE", $"{{\"Content\":{{\"DisplayStyle\":{Style("PAGE_SWITCH_TABLE", 99)}}}}}"),
            W(0, null, "DATABASE", $"{{\"Content\":{{\"DisplayStyle\":{Style("PAGE_SWITCH", 100)}}}}}"),
            W(0, null, "RT_MEDIA", $"{{\"DisplayStyle\":{Style("PAGE_SWITCH", 0)}}}"),
            W(0, null, "SIMPLE_RSS", $"{{\"DisplayStyle\":{Style("SCROLL", 5)}}}"),
            W(0, null, "COLORFUL_TEXT", $"{{\"Type\":\"SCROLL\",\"ContentInfo\":{Style("PAGE_SWITCH", 3)}}}"),
            W(0, null, "OfficeControl", "{\"Type\":\"PAGE_SWITCH\",\"OnePageDuration\":8}"),
            W(0, null, "VIDEO", $"{{\"DisplayStyle\":{Style("PAGE_SWITCH", 5)}}}"),
        };
        var list = new PlayListData { SceneItems = { WithContainer(Scene("TIMES", 1, null, widgets[..^1]), widgets[^1]) } };

        ProgramUtils.NormalizeWidgetPageSwitchRemainDuration(list);
        var copy = iJsonConvert.DeserializeObject<PlayListData>(iJsonConvert.SerializeObject(list))!;
        // Normalizing again after a serialize round trip must not multiply a second time, so 5
        // seconds stays 5000 and does not become 5000000.
        ProgramUtils.NormalizeWidgetPageSwitchRemainDuration(copy);

        var saved = copy.SceneItems[0].Page!.Widgets!.Append(copy.SceneItems[0].Page!.WidgetContainers![0].Contents!.Widgets![0])
            .Select(w => (long)w.Metadata!.SelectTokens("$..RemainDuration").Concat(w.Metadata.SelectTokens("OnePageDuration")).Single());
        // Page-switch values on RICH_TEXT, ARCH_TEXT, TABLE, COLORFUL_TEXT's ContentInfo and
        // OfficeControl's OnePageDuration are multiplied by 1000. DATABASE, the scrolling
        // SIMPLE_RSS and the contained VIDEO keep their numbers, and RT_MEDIA stays 0.
        Assert.Equal(new long[] { 5000, 1000, 99000, 100, 0, 5, 3000, 8000, 5 }, saved);
        Assert.Equal("Arial", (string?)copy.SceneItems[0].Page!.Widgets![0].Metadata!["Font"]);
    }

    [Fact]
    public void RecalculatePageDuration_CalcOnlyKeepsDurationOverrideReplacesIt()
    {
        var calcOnly = Scene("TIMES", 1, 5000, W(3000), W(8000));
        ProgramUtils.RecalculatePageDurationCalcOnly(calcOnly);
        // The calc-only variant stores the longest widget, 8000, but leaves Duration at 5000.
        Assert.Equal((8000L, 5000L), (calcOnly.CalculatedDuration!.Value, calcOnly.Duration!.Value));
        var jt = Scene("TIMES", 1, 5000, W(3000));
        jt.CalculatedDuration = 1234;
        ProgramUtils.RecalculatePageDurationCalcOnly(jt, true);
        Assert.Equal(1234, jt.CalculatedDuration);
        var empty = Scene("TIMES", 1, 5000);
        empty.CalculatedDuration = 1234;
        ProgramUtils.RecalculatePageDurationCalcOnly(empty);
        // An empty page resets its cached value to 0 while Duration stays 5000.
        Assert.Equal((0L, 5000L), (empty.CalculatedDuration!.Value, empty.Duration!.Value));

        var page = Scene("TIMES", 1, 5000, W(3000), W(8000));
        ProgramUtils.RecalculatePageDurationAndOverride(page);
        Assert.Equal((8000L, 8000L), (page.CalculatedDuration!.Value, page.Duration!.Value));
        page.Duration = 9999;
        ProgramUtils.RecalculatePageDurationAndOverride(page);
        // A hand-set 9999 survives a recalculation whose result is still 8000. Adding a 12000
        // widget replaces it, and an empty page ends with both values at 0.
        Assert.Equal(9999, page.Duration);
        page.Page!.Widgets!.Add(W(12000));
        ProgramUtils.RecalculatePageDurationAndOverride(page);
        Assert.Equal(12000, page.Duration);
        ProgramUtils.RecalculatePageDurationAndOverride(jt, true);
        Assert.Equal((1234L, 5000L), (jt.CalculatedDuration!.Value, jt.Duration!.Value));
        ProgramUtils.RecalculatePageDurationAndOverride(empty);
        Assert.Equal((0L, 0L), (empty.CalculatedDuration!.Value, empty.Duration!.Value));
    }
}
