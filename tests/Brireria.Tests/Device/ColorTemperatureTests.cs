/*
 * Checks which colour temperature repository the factory picks from the device's ColorTemperature
 * flag. It also checks that demo ranges and real set-and-read round trips follow that flag.
 */
using brireria.Core.Device.Control.ColorTemperature;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Model.Device;
using static Brireria.Tests.DeviceCalls;

namespace Brireria.Tests;

public class ColorTemperatureTests
{
    private static CscParameters Flag(bool? colorTemperature) => new CscParameters { ColorTemperature = colorTemperature };

    [Fact]
    public void Factory_gives_demo_new_old_or_none()
    {
        // Flag true gives the new repository, false or no flags give the old one, a virtual device
        // gets the demo, and 443 as the second argument gives none.
        Assert.IsType<DemoColorTemperatureRepository>(ColorTemperatureRepositoryFactory.Create(Device(null, 0, type: DeviceType.VirtualDevice)));
        Assert.IsType<ColorTemperatureNewRepository>(ColorTemperatureRepositoryFactory.Create(Device(Flag(true))));
        Assert.IsType<ColorTemperatureRepository>(ColorTemperatureRepositoryFactory.Create(Device(Flag(false))));
        Assert.IsType<ColorTemperatureRepository>(ColorTemperatureRepositoryFactory.Create(Device(null)));
        Assert.Null(ColorTemperatureRepositoryFactory.Create(Device(Flag(true), 443)));
    }

    [Fact]
    public async Task Demo_range_follows_the_capability_flag()
    {
        // The demo range is 2000 to 10000 with the flag and 0 to 2 without it.
        foreach (var (flag, min, max) in new[] { (true, 2000, 10000), (false, 0, 2) })
        {
            var repository = ColorTemperatureRepositoryFactory.Create(Device(Flag(flag), type: DeviceType.VirtualDevice))!;
            var range = await Call<ColorTemperatureDataRange>(repository.GetColorTemperatureRange);
            Assert.Equal((min, max), (range.Data!.MinValue, range.Data.MaxValue));
        }
    }

    [Fact]
    public async Task A_real_device_value_is_set_and_read_back()
    {
        // Values that fit the demo ranges above: 5600 for the flagged device, 1 otherwise.
        foreach (var (flag, value) in new[] { (true, 5600), (false, 1) })
        {
            var repository = ColorTemperatureRepositoryFactory.Create(Device(Flag(flag)))!;
            Assert.True((await Call<ColorTemperatureData>(done => repository.SetColorTemperature(new ColorTemperatureData { Value = value }, done))).IsSuccess);
            var read = await Call<ColorTemperatureData>(repository.GetColorTemperature);
            Assert.True(read.IsSuccess);
            Assert.Equal(value, read.Data!.Value);
        }
    }
}
