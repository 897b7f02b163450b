using brireria.Core.Device.Control.Brightness;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Protocol;
using StandIns;
using static Brireria.Tests.DeviceCalls;

namespace Brireria.Tests;

public class BrightnessTests
{
    /// <summary>
    /// The two policy paths; the sensor path is always posted before the timing path.
    /// </summary>
    private const string AutoPath = "/terminal/core/v1/brightness/auto-policy";
    private const string TimingPath = "/terminal/core/v1/brightness/timing-policy";

    private static IBrightnessRepository PolicyRepository(string ip = "127.0.0.1")
    {
        return BrightnessRepositoryFactory.Create(Device(new CscParameters { BrightnessPolicyAccess = true }, ip: ip))!;
    }

    [Fact]
    public void Factory_gives_demo_new_or_none()
    {
        // A virtual device with no flags gets the demo repository. A real device needs
        // BrightnessPolicyAccess: ScreenBrightness alone, no flags, or 443 as the second argument
        // give no repository.
        Assert.IsType<DemoBrightnessRepository>(BrightnessRepositoryFactory.Create(Device(null, 0, type: DeviceType.VirtualDevice)));
        Assert.IsType<BrightnessNewRepository>(PolicyRepository());
        Assert.Null(BrightnessRepositoryFactory.Create(Device(new CscParameters { ScreenBrightness = true })));
        Assert.Null(BrightnessRepositoryFactory.Create(Device(null)));
        Assert.Null(BrightnessRepositoryFactory.Create(Device(new CscParameters { BrightnessPolicyAccess = true }, 443)));
    }

    [Fact]
    public async Task Screen_brightness_set_then_read_back()
    {
        var repository = PolicyRepository();
        Assert.True((await Call<BrightValue>(done => repository.SetScreenBrightness(new BrightValue { Brightness = 37 }, done))).IsSuccess);
        var read = await Call<BrightValue>(repository.GetScreenBrightness);
        Assert.True(read.IsSuccess);
        Assert.Equal((37, "SN-TEST"), (read.Data!.Brightness, read.Sn));
    }

    [Fact]
    public async Task GetModel_maps_the_v2_mode()
    {
        var repository = PolicyRepository();
        Assert.True((await Call<BrightnessMode>(done => repository.SetModel(new BrightnessMode { AdjustModel = 2 }, done))).IsSuccess);
        var read = await Call<BrightnessMode>(repository.GetModel);
        Assert.True(read.IsSuccess);
        Assert.Equal(2, read.Data!.AdjustModel);
    }

    [Fact]
    public async Task SetBrightnessPolicy_posts_sensor_timing_both_or_nothing()
    {
        var device = DeviceStandIn.Shared;
        var repository = PolicyRepository();
        var segments = new SegmentConfig { Segments = { new Segment { EnvironmentBrightness = 10, ScreenBrightness = 30 } } };
        var auto = new BrightCondition { ConditionType = ConditionType.TYPE_AUTO, StartTime = "06:00", EndTime = "22:00" };
        var timing = new BrightCondition { ConditionType = ConditionType.TYPE_TIMING, Cron = "0 0 8 * * ?", Args = new List<int> { 80, 20 }, IsConditionEnable = true };
        // Runs one SetBrightnessPolicy call and returns its code with the paths posted during that
        // call, joined by commas. It also checks that IsSuccess agrees with a zero code.
        async Task<(int Code, string Posted)> Post(BrightSolution? policy)
        {
            var before = device.PostedPaths.Count;
            var result = await Call<object>(done => repository.SetBrightnessPolicy(policy!, done));
            Assert.Equal(result.Code == 0, result.IsSuccess);
            return (result.Code, string.Join(",", device.PostedPaths.Skip(before)));
        }

        // An auto condition without segments posts nothing, yet still succeeds with code 0.
        Assert.Equal((0, ""), await Post(new BrightSolution { Conditions = { auto } }));
        Assert.Equal((0, AutoPath), await Post(new BrightSolution { SegmentConfig = segments, Conditions = { auto } }));
        // The sensor body carries the condition's start time.
        Assert.Equal("06:00", (string?)device.Store[AutoPath]["StartTime"]);
        Assert.Equal((0, TimingPath), await Post(new BrightSolution { Conditions = { timing } }));
        // The first of Args, 80, becomes the stored ScreenBrightness of the timing condition.
        Assert.Equal(80, (int)device.Store[TimingPath]["Conditions"]![0]!["ScreenBrightness"]!);
        Assert.Equal((0, AutoPath + "," + TimingPath), await Post(new BrightSolution { SegmentConfig = segments, Conditions = { auto, timing } }));
    }

    [Fact]
    public async Task A_failed_call_reaches_the_callback_as_an_error()
    {
        // Nothing listens at 127.0.0.2.
        var repository = PolicyRepository("127.0.0.2");
        var read = await Call<BrightValue>(repository.GetScreenBrightness);
        Assert.False(read.IsSuccess);

        // Both policies: the timing post still follows the failed sensor post; one callback, code -1.
        var calls = 0;
        var policy = new BrightSolution
        {
            SegmentConfig = new SegmentConfig { Segments = { new Segment() } },
            Conditions = { new BrightCondition { ConditionType = ConditionType.TYPE_TIMING } }
        };
        // The wrapped callback counts invocations, so a second one would show up.
        var result = await Call<object>(done => repository.SetBrightnessPolicy(policy, r => { Interlocked.Increment(ref calls); done!(r); }));
        // Leaves time for a late extra callback before the count of 1 is checked.
        await Task.Delay(200);
        Assert.Equal((false, -1, 1), (result.IsSuccess, result.Code, calls));

        // A v2 mode answered without data is an error that keeps the gateway code 0.
        await Call<object>(done => GatewayProtocol.Instance.PostAsync<object>(done!, Device(null), "/terminal/core/v2/brightness/mode", data: null));
        var mode = await Call<BrightnessMode>(PolicyRepository().GetModel);
        Assert.Equal((false, 0), (mode.IsSuccess, mode.Code));
    }
}
