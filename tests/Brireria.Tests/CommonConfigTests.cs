/*
 * Checks that the common and cloud config stores persist what they are given, by reading back
 * through new subclass instances that load the same file. The cloud store keeps separate users for
 * test and production nodes, chosen by CommonAppConfig.IsShowTestNode.
 */
using Brireria.Core.CommonConfig.Config;
using Config;
using Config.Models;

namespace Brireria.Tests;

/// <summary>
/// CommonAppConfig.IsShowTestNode and the stored cloud user are process-wide: other tests of them join this collection.
/// </summary>
[Collection("CloudUser")]
public class CommonConfigTests
{
    /// <summary>
    /// A fresh store over the same file, as after a restart.
    /// </summary>
    private class FreshCommon : CommonConfigSp
    {
    }

    /// <summary>
    /// Same role as FreshCommon, for the cloud user store.
    /// </summary>
    private class FreshCloud : CloudConfigSp
    {
    }

    [Fact]
    public void CommonConfigSp_SavesEverySetting_WithTheGivenDefaults()
    {
        // Defaults before anything is saved: light theme, screenshots and ARP on, language
        // following the system off, filter All and no language.
        var sp = CommonConfigSp.GetInstance();
        Assert.Equal((AppThemeType?)AppThemeType.Light, sp.GetCurAppTheme());
        Assert.True(sp.IsAutoScreenShot() && sp.IsStartArp() && !sp.GetIsLanguageFollowSystem());
        Assert.Equal("All", sp.GetDeviceFilterType());
        Assert.Null(sp.GetCurLanguage());

        sp.UpdateCurLanguage(LanguageType.German);
        sp.UpdateCurAppTheme(AppThemeType.Dark);
        sp.UpdateIsLanguageFollowSystem(true);
        sp.UpdateLogPath("/logs");
        sp.UpdateUpgradePath("/upgrade");
        sp.UpdateAutoScreenShot(false);
        sp.UpdateIsStartArp(false);
        sp.UpdateDeviceFilterType("Online");
        sp.SaveDistinctId("id-1");
        // A blank id does not overwrite the saved one, so the fresh store still reads id-1.
        sp.SaveDistinctId(" ");

        var fresh = new FreshCommon();
        Assert.Equal((LanguageType?)LanguageType.German, fresh.GetCurLanguage());
        Assert.Equal((AppThemeType?)AppThemeType.Dark, fresh.GetCurAppTheme());
        Assert.True(fresh.GetIsLanguageFollowSystem());
        Assert.Equal(("/logs", "/upgrade", "Online", "id-1"), (fresh.GetLogPath(), fresh.GetUpgradePath(), fresh.GetDeviceFilterType(), fresh.GetDistinctId()));
        Assert.False(fresh.IsAutoScreenShot() || fresh.IsStartArp());

        // Stored names that match no enum value read back as null rather than throwing.
        fresh.SetValue("LanguageType", "Klingon");
        fresh.SetValue("AppThemeType", "Neon");
        Assert.Null(fresh.GetCurLanguage());
        Assert.Null(fresh.GetCurAppTheme());
    }

    [Fact]
    public void CloudConfigSp_KeepsTestAndProductionUsersApart()
    {
        try
        {
            CommonAppConfig.IsShowTestNode = false;
            CloudConfigSp.GetInstance().SaveUserInfo(new CloudUserInfo { NodeHost = "prod", UserToken = new CloudUserToken { AccessToken = "t0" } });
            CommonAppConfig.IsShowTestNode = true;
            // After switching to the test node there is no user, although a production user was
            // just saved.
            Assert.Null(new FreshCloud().GetUserInfo().NodeHost);
            CloudConfigSp.GetInstance().SaveUserInfo(new CloudUserInfo { NodeHost = "test" });
            Assert.Equal("test", new FreshCloud().GetUserInfo().NodeHost);
            CommonAppConfig.IsShowTestNode = false;
            var user = new FreshCloud().GetUserInfo();
            Assert.Equal(("prod", "t0"), (user.NodeHost, user.UserToken?.AccessToken));
        }
        finally
        {
            // Restored so that later tests in the collection read the production user.
            CommonAppConfig.IsShowTestNode = false;
        }
    }
}
