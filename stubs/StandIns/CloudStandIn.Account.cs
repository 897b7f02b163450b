// Stands in for the cloud node's account side (no such server can be had here): password and token
// sign-in, token refresh, user info, points, the AI watermark setting, the AI wait queue and the node
// list, at the paths CloudApi (Brireria.BLL.Cloud) defines, in its envelope. Points start at 0, the watermark on.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Brireria.BLL.Cloud.Login.Models;
using Brireria.BLL.Cloud.Login.Services;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace StandIns;

public sealed partial class CloudStandIn
{
    /// <summary>
    /// An account: password and code (null: none asked), points ledger, watermark, queued AI tasks.
    /// </summary>
    public sealed class Account
    {
        public string Name { get; init; } = "";
        public string Password { get; init; } = "";
        public string? Code { get; init; }
        public List<CreditDetailItem> Ledger { get; } = new();
        public WatermarkResponse Watermark { get; set; } = new() { IsWatermarkEnabled = true };
        public int QueuedAiTasks { get; set; }
    }

    public ConcurrentDictionary<string, Account> Accounts { get; } = new();

    /// <summary>
    /// Live tokens: kind ("login" one use, "access", "refresh"), account, and for a refresh token its access token.
    /// </summary>
    private readonly ConcurrentDictionary<string, (string Kind, Account Account, string? Access)> _tokens = new();

    public Account AddAccount(string name, string password, string? code = null)
    {
        return Accounts[name] = new Account { Name = name, Password = password, Code = code };
    }

    /// <summary>
    /// What the platform's sign-in page hands back to the program: a one-use login token.
    /// </summary>
    public string IssueLoginToken(string name)
    {
        return NewToken("login", Accounts[name]);
    }

    private string NewToken(string kind, Account account, string? access = null)
    {
        var token = Guid.NewGuid().ToString("N");
        _tokens[token] = (kind, account, access);
        return token;
    }

    /// <summary>
    /// Uses up a token of the kind (and the access token a refresh token renews); its account or null.
    /// </summary>
    private Account? Take(string? token, string kind)
    {
        if (token == null || !_tokens.TryGetValue(token, out var t) || t.Kind != kind || !_tokens.TryRemove(token, out _))
        {
            return null;
        }

        _tokens.TryRemove(t.Access ?? "", out _);
        return t.Account;
    }

    private CloudLoginResponse NewSession(Account account)
    {
        var access = NewToken("access", account);
        return new CloudLoginResponse { AccessToken = access, RefreshToken = NewToken("refresh", account, access), Name = account.Name };
    }

    private void AddAccountRoutes()
    {
        Routes[CloudApi.LoginByPasswordPath] = Route((_, _, b) =>
            Body<CloudLoginRequest>(b) is { } r && Accounts.TryGetValue(r.UserName ?? "", out var a) && a.Password == r.Password && (a.Code == null || a.Code == r.Code)
                ? NewToken("login", a)
                : null);
        Routes[CloudApi.LoginByTokenPath] = Route((_, _, b) => Take(Body<CloudLoginRequest>(b)?.Token, "login") is { } a ? NewSession(a) : null);
        Routes[CloudApi.RefreshTokenPath] = Route((_, _, b) => Take(Body<CloudLoginRequest>(b)?.RefreshToken, "refresh") is { } a ? NewSession(a) : null);
        Routes[CloudApi.LogoutPath] = Route((_, a, _) =>
        {
            foreach (var t in _tokens.Where(t => t.Value.Account == a))
            {
                _tokens.TryRemove(t.Key, out _);
            }

            return a == null ? null : true;
        });
        Routes[CloudApi.UserInfoPath] = Route((_, a, _) => a == null ? null : new CloudLoginResponse { Name = a.Name });
        Routes[CloudApi.PointsBalancePath] = Route((c, a, _) =>
            a != null && Regex.IsMatch(c.Request.Query["timezone"].ToString(), @"^GMT[+-]\d\d:\d\d$") ? a.Ledger.Sum(i => i.Points) : null);
        Routes[CloudApi.PointsDetailPath] = Route((c, a, _) =>
            a != null && int.TryParse(c.Request.Query["top"], out var top) && int.TryParse(c.Request.Query["skip"], out var skip)
                ? new CreditDetailPage { Total = a.Ledger.Count, Items = a.Ledger.AsEnumerable().Reverse().Skip(skip).Take(top).ToList() }
                : null);
        Routes[CloudApi.WatermarkPath] = Route((c, a, b) =>
        {
            if (a == null || c.Request.Method == "GET")
            {
                return a?.Watermark;
            }

            if (Body<WatermarkResponse>(b) is not { WatermarkPosition: >= 0 and <= 3 } w)
            {
                return null;
            }

            a.Watermark = w;
            return true;
        });
        Routes[CloudApi.AigcWaitStatusPath] = Route((_, a, _) => a == null ? null : new WaitStatusResponse { HasQueuedTask = a.QueuedAiTasks > 0 });
        Routes[CloudApi.AigcWaitCancelPath] = Route((_, a, _) =>
        {
            if (a != null)
            {
                a.QueuedAiTasks = 0;
            }

            return a == null ? null : true;
        });
        Routes[CloudApi.ServerNodesPath] = Route((_, _, _) =>
            new[] { new ServerNode { Name = "loopback", NodeHost = Node, PlatformHost = "https://" + Node, AiPcHost = $"https://{Node}/ai" } });
    }

    private static T? Body<T>(string body)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(body);
        }
        catch (JsonException)
        {
            return default;
        }
    }

    /// <summary>
    /// A route whose handler gets the request, the caller's account (null: no live access token) and
    /// the body; its answer goes out as data with code 0, null as a refusal (code 1, status 400).
    /// </summary>
    private Func<HttpContext, Task> Route(Func<HttpContext, Account?, string, object?> handler)
    {
        return async c =>
        {
            var bearer = c.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
            var account = _tokens.TryGetValue(bearer, out var t) && t.Kind == "access" ? t.Account : null;
            var data = handler(c, account, await new StreamReader(c.Request.Body).ReadToEndAsync());
            var answer = new CloudResponse<object> { Code = data == null ? 1 : 0, Message = data == null ? "refused" : null, Data = data };
            await WriteJsonAsync(c, JsonConvert.SerializeObject(answer), data == null ? 400 : 200);
        };
    }
}
