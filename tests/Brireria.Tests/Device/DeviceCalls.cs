using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using StandIns;

namespace Brireria.Tests;

internal static class DeviceCalls
{
    /// <summary>
    /// A device at the stand-in's gateway (started on first use).
    /// </summary>
    public static DeviceModel Device(CscParameters? parameters, int port = DeviceStandIn.HttpsPort, string ip = "127.0.0.1", DeviceType type = DeviceType.RealDevice)
    {
        _ = DeviceStandIn.Shared;
        return new DeviceModel
        {
            Sn = "SN-TEST",
            Ip = ip,
            DeviceType = type,
            TerminalEntrancePortHttps = port,
            SFConfig = parameters == null ? null : new SFConfig { ConfigInfo = { CscParameters = parameters } }
        };
    }

    /// <summary>
    /// Runs a repository call and waits for its callback.
    /// </summary>
    public static Task<ResultData<T>> Call<T>(Action<Action<ResultData<T>>?> call)
    {
        var done = new TaskCompletionSource<ResultData<T>>(TaskCreationOptions.RunContinuationsAsynchronously);
        call(result => done.SetResult(result));
        return done.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }
}
