using Brireria.BLL.Cloud.Login.Models;
using Brireria.BLL.Cloud.Login.Services;
using Brireria.Core.CommonConfig.Config;
using Config;
using Config.Models;
using StandIns;

namespace Brireria.Tests;

/// <summary>
/// The Brireria.BLL.Cloud services against the cloud stand-in; in one collection with the other users of the stored user.
/// </summary>
[Collection("CloudUser")]
public class CloudServicesTests : IAsyncLifetime
{
    private readonly CloudStandIn _cloud = new();
    private readonly CloudLoginService _login;
    private readonly PointsService _points = new();

    /// <summary>
    /// The login service is created after the global user is reset, so it never starts from a user
    /// left behind by another test.
    /// </summary>
    public CloudServicesTests()
    {
        CommonAppConfig.IsCloudUserLogined = false;
        CommonAppConfig.CloudUserInfo = new CloudUserInfo();
        _login = new CloudLoginService();
    }

    public async Task InitializeAsync()
    {
        await _cloud.StartAsync();
        _cloud.AddAccount("ann", "pw", "1234");
    }

    public async Task DisposeAsync()
    {
        await _cloud.DisposeAsync();
    }

    private async Task SignInAsync()
    {
        Assert.True(await _login.LoginByKeyAndTokenAsync(_cloud.Node, _cloud.IssueLoginToken("ann")));
    }

    [Fact]
    public async Task TokenSignIn_StoresUser_RefusedTokenSignsNobodyIn()
    {
        Assert.False(await _login.LoginByKeyAndTokenAsync(_cloud.Node, "forged"));
        Assert.False(_login.IsLoggedIn());
        Assert.Null(_login.GetCurrentUser());

        CloudUserInfo? raised = null;
        EventHandler<CloudUserInfo> handler = (_, u) => raised = u;
        // The handler is attached only around the sign-in, so raised holds only the object
        // published by that sign-in.
        CommonAppConfig.CloudUserInfoChanged += handler;
        await SignInAsync();
        CommonAppConfig.CloudUserInfoChanged -= handler;
        var user = _login.GetCurrentUser();
        Assert.True(_login.IsLoggedIn());
        Assert.Same(user, raised);
        Assert.Equal((_cloud.Node, "ann"), (user!.NodeHost, user.UserName));
        Assert.Equal(user.UserToken!.AccessToken, CloudConfigSp.GetInstance().GetUserInfo().UserToken?.AccessToken);

        // Clearing only the in-memory state mimics a restart: a new service must recover the same
        // access token from the store.
        CommonAppConfig.IsCloudUserLogined = false;
        CommonAppConfig.CloudUserInfo = null;
        Assert.Equal(user.UserToken.AccessToken, new CloudLoginService().GetCurrentUser()?.UserToken?.AccessToken);
    }

    [Fact]
    public async Task BrowserSignIn_NextStartWithTokenSignsInOnChosenNode()
    {
        await using var second = await new CloudStandIn().StartAsync();
        second.AddAccount("bob", "pw");
        // Opening browser sign-in for the second node stores that node but signs nobody in; the
        // next start below relies on the stored node.
        _login.GotoBrowserLoginPage(new ServerNode { NodeHost = second.Node, PlatformHost = "https://" + second.Node });
        Assert.False(_login.IsLoggedIn());

        // The next start, as App.OnStartup: the stored node, else the first node offered (here the first stand-in).
        CommonAppConfig.CloudUserInfo = null;
        var node = CloudConfigSp.GetInstance().GetUserInfo().NodeHost ?? _cloud.Node;
        var next = new CloudLoginService();
        Assert.True(await next.LoginByKeyAndTokenAsync(node, second.IssueLoginToken("bob")));
        Assert.Equal(second.Node, next.GetCurrentUser()!.NodeHost);
    }

    [Fact]
    public async Task PasswordSignIn_NeedsPasswordAndCode_Logout_ClearsUser()
    {
        var node = new ServerNode { NodeHost = _cloud.Node };
        Assert.False(await _login.LoginByPasswordAsync(node, "ann", "wrong", "1234"));
        Assert.False(await _login.LoginByPasswordAsync(node, "ann", "pw", null));
        Assert.False(_login.IsLoggedIn());
        Assert.True(await _login.LoginByPasswordAsync(node, "ann", "pw", "1234"));
        Assert.Equal("ann", _login.GetCurrentUser()?.UserName);

        await _login.LogoutAsync();
        Assert.False(_login.IsLoggedIn());
        Assert.False(CommonAppConfig.IsCloudUserLogined);
        Assert.Null(_login.GetCurrentUser());
        Assert.False(CloudConfigSp.GetInstance().GetUserInfo().IsUserTokenValid);
    }

    [Fact]
    public async Task RefreshToken_KeepsRenewedToken_FalseWhenRefused()
    {
        await SignInAsync();
        var user = CommonAppConfig.CloudUserInfo!;
        var old = user.UserToken!.AccessToken;
        // Blanking the user name checks that a refresh with skipUserInfo false fetches the user
        // details again.
        user.UserName = null;
        Assert.True(await _login.RefreshTokenIfNeededAsync(skipUserInfo: false));
        var renewed = _login.GetCurrentUser()!;
        Assert.NotEqual(old, renewed.UserToken!.AccessToken);
        Assert.Equal("ann", renewed.UserName);
        Assert.Equal(renewed.UserToken.AccessToken, CloudConfigSp.GetInstance().GetUserInfo().UserToken?.AccessToken);
        // Points calls work with the renewed token.
        Assert.NotNull(await _points.GetBalanceAsync());

        renewed.UserToken.RefreshToken = "forged";
        Assert.False(await _login.RefreshTokenIfNeededAsync(skipUserInfo: true));
    }

    [Fact]
    public async Task Points_BalanceWithDefaultTimezone_DetailPaged()
    {
        // Before any sign-in, the balance call yields null rather than a number.
        Assert.Null(await _points.GetBalanceAsync());
        await SignInAsync();
        var balance = _cloud.Routes[CloudApi.PointsBalancePath];
        var zones = new List<string>();
        _cloud.Routes[CloudApi.PointsBalancePath] = c => { zones.Add(c.Request.Query["timezone"].ToString()); return balance(c); };
        Assert.Equal(0, await _points.GetBalanceAsync());
        var ledger = _cloud.Accounts["ann"].Ledger;
        // Entries 5, -2 and 7 make the expected balance 5 - 2 + 7 = 10.
        ledger.AddRange(new[] { 5, -2, 7 }.Select(p => new CreditDetailItem { Title = "t" + p, Points = p }));
        Assert.Equal(10, await _points.GetBalanceAsync("GMT+04:00"));
        // The first call passed no timezone, so GMT+08:00 is the default the service sends.
        Assert.Equal(["GMT+08:00", "GMT+04:00"], zones);

        // There are three entries in total, and the single item returned is the middle entry, -2,
        // whichever way the ledger is listed.
        var (total, items) = (await _points.GetDetailAsync(1, 1))!.Value;
        Assert.Equal(3, total);
        Assert.Equal("t-2", Assert.Single(items).Title);
    }

    [Fact]
    public async Task Watermark_ReadAndSet()
    {
        await SignInAsync();
        var mark = await _points.GetWatermarkEnabledAsync();
        // A new account starts with the watermark on at position 0.
        Assert.Equal((true, 0), (mark!.IsWatermarkEnabled, mark.WatermarkPosition));
        Assert.True(await _points.SetWatermarkEnabledAsync(false, 3));
        mark = await _points.GetWatermarkEnabledAsync();
        Assert.Equal((false, 3), (mark!.IsWatermarkEnabled, mark.WatermarkPosition));
    }

    [Fact]
    public async Task Ai_WaitStatusAndCancel_CurrentNode()
    {
        var ai = new CloudAiAgentService();
        Assert.Null(await ai.QueryAigcWaitStatus());
        await SignInAsync();
        Assert.False((await ai.QueryAigcWaitStatus())!.HasQueuedTask);
        _cloud.Accounts["ann"].QueuedAiTasks = 2;
        Assert.True((await ai.QueryAigcWaitStatus())!.HasQueuedTask);
        // Cancelling clears the two queued tasks set on the account.
        await ai.CancelWaitAgicTask();
        Assert.False((await ai.QueryAigcWaitStatus())!.HasQueuedTask);

        var node = await _points.GetCurrentServerNodeAsync();
        Assert.Equal(_cloud.Node, node?.NodeHost);
        Assert.False(string.IsNullOrEmpty(node!.AiPcHost));
    }
}
