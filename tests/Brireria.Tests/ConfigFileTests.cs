/*
 * Tests the downloaded config cache and the native media library. ConfigFileHelper.Init downloads
 * each listed config from a node in the background into one base64 file per type. GetConfigJson
 * then serves either the cache or the bundled default, whichever has the newer version.
 * CbbOfSpecMedia returns the cached SrcMetadata in its answers.
 */
using System.Runtime.InteropServices;
using Brireria.Base.Overspec;
using Brireria.Base.Utils.Helper;
using Brireria.Core.CommonConfig.Helper;
using Newtonsoft.Json.Linq;
using StandIns;

namespace Brireria.Tests;

/// <summary>
/// The config cache files and the native library's start-up are shared: these tests run one at a time.
/// </summary>
[Collection("ConfigFiles")]
public class ConfigFileTests
{
    /// <summary>
    /// The cache file of a type is the type name plus .cfg, in the ConfigFiles folder.
    /// </summary>
    private static string CachePath(ConfigFileType type) => Config.CommonFolderHelper.GetConfigPath(type + ".cfg", "ConfigFiles");

    /// <summary>
    /// Writes a cache file in the form the helper reads: JSON with version and configJson,
    /// base64-encoded.
    /// </summary>
    private static void WriteCache(ConfigFileType type, string version, string json) =>
        FileManager.WriteToFileWithBase64(CachePath(type), iJsonConvert.SerializeObject(new { version, configJson = json })!);

    /// <summary>
    /// Polls every 100 ms for up to 300 tries, about 30 seconds, then asserts once more so that a
    /// timeout fails the test.
    /// </summary>
    private static void WaitFor(Func<bool> done)
    {
        for (var i = 0; i < 300 && !done(); i++)
        {
            Thread.Sleep(100);
        }

        Assert.True(done());
    }

    [Fact]
    public async Task Init_CachesEachListedConfig_SkipsUnknownKeys_KeepsCacheWhenADownloadFails()
    {
        await using var cloud = await new CloudStandIn().StartAsync();
        // NoSuchKey names no config type, so only two cache files may appear.
        cloud.Configs = [("specDatabase", "9.0.0", "{\"a\":1}"), ("NoSuchKey", "1.0.0", "{}"), ("SrcMetadata", "1.0.0", "{\"m\":1}")];
        ConfigFileHelper.Init(cloud.Node);
        // Items are fetched in list order: once the last one is cached, the others are done.
        WaitFor(() => ConfigFileHelper.GetConfigJson<string>(ConfigFileType.SrcMetadata) == "{\"m\":1}");
        Assert.Equal("{\"a\":1}", ConfigFileHelper.GetConfigJson<string>(ConfigFileType.specDatabase));
        Assert.Equal(["SrcMetadata.cfg", "specDatabase.cfg"], Directory.GetFiles(Path.GetDirectoryName(CachePath(ConfigFileType.SrcMetadata))!).Select(Path.GetFileName).Order(StringComparer.Ordinal));

        // A null body makes the specDatabase download fail, and its earlier cache with a = 1 must
        // survive.
        cloud.Configs = [("specDatabase", "10.0.0", null), ("SrcMetadata", "2.0.0", "{\"m\":2}")];
        ConfigFileHelper.Init(cloud.Node);
        WaitFor(() => ConfigFileHelper.GetConfigJson<string>(ConfigFileType.SrcMetadata) == "{\"m\":2}");
        Assert.Equal(1, ConfigFileHelper.GetConfigJson<JObject>(ConfigFileType.specDatabase)!["a"]!.Value<int>());
    }

    [Fact]
    public void GetConfigJson_UsesTheBundledDefaultUnlessTheCacheIsNewer()
    {
        // An address where no download is expected to succeed, so no download touches the files
        // written below.
        ConfigFileHelper.Init("127.0.0.1:1");
        WriteCache(ConfigFileType.specDatabase, "2.3.3", "{\"old\":1}");
        // A cache at version 2.3.3 loses to the bundled default, which reads {}; at 2.3.4 the
        // cache wins.
        Assert.Equal("{}", ConfigFileHelper.GetConfigJson<string>(ConfigFileType.specDatabase));
        WriteCache(ConfigFileType.specDatabase, "2.3.4", "{\"new\":1}");
        Assert.Equal("{\"new\":1}", ConfigFileHelper.GetConfigJson<string>(ConfigFileType.specDatabase));
    }

    [Fact]
    public void CbbOfSpecMedia_StartsTheNativeLibrary_AndEntryPointsAnswerFromTheirInput()
    {
        WriteCache(ConfigFileType.SrcMetadata, "0.0.1", "{\"meta\":1}");
        var file = Path.Combine(TestRoot.Path, "cbb-media.bin");
        // 1234 zero bytes, a size the library must report as fileSize.
        File.WriteAllBytes(file, new byte[1234]);
        var cbb = CbbOfSpecMedia.Instance;
        string json = "";
        // The library answers through the callback with a UTF-8 string pointer, which is copied
        // here into json.
        ExportCbbCallback callback = (_, message) => json = Marshal.PtrToStringUTF8(message)!;

        Assert.Equal(0, cbb.nGetSpecMediaInfoParseExp(file, callback));
        var info = JObject.Parse(json);
        Assert.Equal(1234, info["fileSize"]!.Value<long>());
        Assert.Equal("{\"meta\":1}", info["srcMetadata"]!.Value<string>());
        Assert.Equal(Config.CommonFolderHelper.GetLogFilesPath("cBBLog.txt", "cBBLog"), info["cbbRootDir"]!.Value<string>());

        // A call of several strings: the last one reaches the library whole.
        json = "";
        Assert.Equal(0, cbb.nSplitVideoByInfoExp(file, "out-dir", "split-2", callback));
        Assert.Contains("split-2", JObject.Parse(json).ToString());
    }
}
