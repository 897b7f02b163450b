/*
 * Reads and writes app-wide preferences as strings in the SharePreference store named
 * "CommonAppConfigSp", through one lazily created instance. Enums are stored by their names and
 * booleans as "1" or "0". Each getter picks its own result for an empty key, so callers must not
 * assume a shared default.
 */
using Brireria.Base.Utils.Helper;
using Config;
using EnumsNET;

namespace Brireria.Core.CommonConfig.Config;

public class CommonConfigSp : SharePreference
{
    protected CommonConfigSp() : base("CommonAppConfigSp")
    {
    }

    private static CommonConfigSp? _instance;

    public static CommonConfigSp GetInstance()
    {
        _instance ??= new CommonConfigSp();
        return _instance;
    }

    public void UpdateCurLanguage(LanguageType languageType)
    {
        SetValue("LanguageType", languageType.ToString());
    }

    public LanguageType? GetCurLanguage()
    {
        var typeStr = GetValue("LanguageType");
        if (string.IsNullOrEmpty(typeStr))
        {
            return null;
        }

        // An empty value and an unparseable one both return null, leaving the caller to choose a
        // language.
        if (Enums.TryParse(typeStr, out LanguageType type))
        {
            return type;
        }

        return null;
    }

    public void UpdateCurAppTheme(AppThemeType appThemeType)
    {
        SetValue("AppThemeType", appThemeType.ToString());
    }

    public AppThemeType? GetCurAppTheme()
    {
        var typeStr = GetValue("AppThemeType");
        // Unlike the language getter, a missing value defaults to Light, while an unparseable one
        // still returns null.
        if (string.IsNullOrEmpty(typeStr))
        {
            return AppThemeType.Light;
        }

        if (Enums.TryParse(typeStr, out AppThemeType themeType))
        {
            return themeType;
        }

        return null;
    }

    public void UpdateIsLanguageFollowSystem(bool isFollowSystem)
    {
        SetValue("IsLanguageFollowSystem", isFollowSystem ? "1" : "0");
    }

    public bool GetIsLanguageFollowSystem()
    {
        // Any stored value other than "1", including no value, reads as false.
        return GetValue("IsLanguageFollowSystem") == "1";
    }

    public void UpdateLogPath(string sysLogPath)
    {
        SetValue("LogPath", sysLogPath);
    }

    public string? GetLogPath()
    {
        return GetValue("LogPath");
    }

    public void UpdateUpgradePath(string upgradePath)
    {
        SetValue("UpgradePath", upgradePath);
    }

    public string? GetUpgradePath()
    {
        return GetValue("UpgradePath");
    }

    public bool IsAutoScreenShot()
    {
        var auto = GetValue("IsAutoScreenShot");
        // An unset key reads as true, so screenshots stay on until they are explicitly turned off.
        if (string.IsNullOrEmpty(auto))
        {
            return true;
        }

        return auto == "1";
    }

    public void UpdateAutoScreenShot(bool isAuto)
    {
        SetValue("IsAutoScreenShot", isAuto ? "1" : "0");
    }

    public bool IsStartArp()
    {
        var isArp = GetValue("IsStartArp");
        // Same rule as IsAutoScreenShot: an unset key means true.
        if (string.IsNullOrEmpty(isArp))
        {
            return true;
        }

        return isArp == "1";
    }

    public void UpdateIsStartArp(bool isStartArp)
    {
        SetValue("IsStartArp", isStartArp ? "1" : "0");
    }

    public void UpdateDeviceFilterType(string filterType)
    {
        SetValue("DeviceFilterType", filterType);
    }

    public string GetDeviceFilterType()
    {
        var type = GetValue("DeviceFilterType");
        // An empty or unset value falls back to "All".
        return string.IsNullOrEmpty(type) ? "All" : type;
    }

    public void SaveDistinctId(string distinctId)
    {
        // Blank ids and ids equal to the stored one are ignored, so the store is written only when
        // a different non-blank id arrives.
        if (string.IsNullOrWhiteSpace(distinctId) || distinctId == GetDistinctId())
        {
            return;
        }

        SetValue("userInfo_distinctId", distinctId);
    }

    public string? GetDistinctId()
    {
        return GetValue("userInfo_distinctId");
    }
}
