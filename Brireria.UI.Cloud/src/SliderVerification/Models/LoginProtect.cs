/*
 * Newtonsoft.Json model for login protection settings; CopyWith returns a new instance in which
 * each null argument keeps the current value, so CopyWith(status: true) copies EnableBackup and
 * Mode unchanged.
 */
using Newtonsoft.Json;

namespace Brireria.UI.Cloud.SliderVerification.Models;

/// <summary>
/// 登录保护信息 / Login protect information.
/// </summary>
public class LoginProtect
{
    [JsonProperty("enableBackup")]
    public bool EnableBackup { get; set; }

    [JsonProperty("mode")]
    public int Mode { get; set; }

    [JsonProperty("status")]
    public bool Status { get; set; }

    public LoginProtect CopyWith(bool? enableBackup = null, int? mode = null, bool? status = null)
    {
        return new LoginProtect
        {
            EnableBackup = enableBackup ?? EnableBackup,
            Mode = mode ?? Mode,
            Status = status ?? Status,
        };
    }
}
