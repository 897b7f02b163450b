/*
 * Newtonsoft.Json model of a lock status; CopyWith builds a new instance, keeping LockType or
 * Valid wherever its argument is null.
 */
using Newtonsoft.Json;

namespace Brireria.UI.Cloud.SliderVerification.Models;

/// <summary>
/// 锁定状态 / Lock status info.
/// </summary>
public class StatusInfo
{
    [JsonProperty("lockType")]
    public int LockType { get; set; }

    [JsonProperty("valid")]
    public bool Valid { get; set; }

    public StatusInfo CopyWith(int? lockType = null, bool? valid = null)
    {
        return new StatusInfo
        {
            LockType = lockType ?? LockType,
            Valid = valid ?? Valid,
        };
    }
}
