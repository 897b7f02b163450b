/*
 * Persists the cloud login's CloudUserInfo as Base64-encoded JSON in the SharePreference store
 * named "CloudConfigSp", keeping one copy per node type; GetInstance returns one lazily created
 * instance.
 */
using System;
using Brireria.Base.Utils.Helper;
using Config;
using Config.Models;

namespace Brireria.Core.CommonConfig.Config;

public class CloudConfigSp : SharePreference
{
    protected CloudConfigSp() : base("CloudConfigSp")
    {
    }

    private static CloudConfigSp? _instance;

    public static CloudConfigSp GetInstance()
    {
        _instance ??= new CloudConfigSp();
        return _instance;
    }

    #region  CloudUserInfo

    /// <summary>
    /// 是否测试节点，每个节点登录数据不同的数据库
    /// </summary>
    public void SaveUserInfo(CloudUserInfo cloudUserInfo)
    {
        // The key suffix follows CommonAppConfig.IsShowTestNode at call time, giving "userInfo_1"
        // or "userInfo_0"; if the flag changes between a save and a read, the read uses the other
        // slot.
        var isTestNode = CommonAppConfig.IsShowTestNode ? "1" : "0";
        var jsonStr = iJsonConvert.SerializeObject(cloudUserInfo);
        var base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonStr));
        SetValue("userInfo_" + isTestNode, base64);
    }

    public CloudUserInfo GetUserInfo()
    {
        var isTestNode = CommonAppConfig.IsShowTestNode ? "1" : "0";
        var saved = GetValue("userInfo_" + isTestNode);
        if (string.IsNullOrEmpty(saved))
        {
            return new CloudUserInfo();
        }

        // Convert.FromBase64String throws FormatException when the stored text is not valid
        // Base64.
        var bytes = Convert.FromBase64String(saved);
        return iJsonConvert.DeserializeObject<CloudUserInfo>(System.Text.Encoding.UTF8.GetString(bytes)) ??
               new CloudUserInfo();
    }

    #endregion
}
