// Runs the stand-ins on their own, for the app (Brireria) to talk to: the device (HTTPS 127.0.0.1:16674,
// UDP search on 16601) and the cloud node on 127.0.0.1:16680, the node Brireria.UI.Cloud's config/ServerNodes.json
// names, with one account. Usage: dotnet run --project stubs/StandIns [name] [password]
using StandIns;

_ = DeviceStandIn.Shared;
await using var cloud = await new CloudStandIn().StartAsync(16680);
var account = cloud.AddAccount(args.ElementAtOrDefault(0) ?? "demo", args.ElementAtOrDefault(1) ?? "demo");
Console.WriteLine($"device 127.0.0.1:{DeviceStandIn.HttpsPort} (search {DeviceStandIn.SearchPort}), node {cloud.Node}, account {account.Name}");
Console.WriteLine($"one-use login token: {cloud.IssueLoginToken(account.Name)}; Enter stops");
Console.ReadLine();
