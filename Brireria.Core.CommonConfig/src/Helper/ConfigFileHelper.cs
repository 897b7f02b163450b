/*
 * Keeps versioned configuration JSON from a cloud node in local files, with a bundled default file
 * for some types. Init registers the defaults, then on a background task fetches a list of config
 * entries and downloads each one into a Base64-encoded "<type>.cfg" file under the ConfigFiles
 * folder, unless the cached version already wins. GetConfigJson later chooses between that cache
 * and the bundled default by version, and deserializes the one it picks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Utils.Helper;
using Config;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.CommonConfig.Helper;

public class ConfigFileHelper
{
    private static string VersionConfigPath =
        "/gateway/apis?vnnox=djEvd2ViLWJhY2tlbmQtc2VydmljZS9jb25maWd1cmF0aW9uL3NwZWMtY29uZmln";

    private static string ConfigFileFolderName = "ConfigFiles";

    /// <summary>
    /// Bundled defaults per type; only types registered here can fall back to a file shipped with
    /// the app.
    /// </summary>
    private static readonly ConcurrentDictionary<ConfigFileType, DefaultConfigVersionItem> _defaultConfigVersionDic =
        new();

    private static void InitDefaultConfigVersion()
    {
        // TryAdd keeps the first registration, so calling Init again leaves this entry unchanged;
        // the path is resolved later through CommonFolderHelper.GetStartupPath.
        _defaultConfigVersionDic.TryAdd(ConfigFileType.specDatabase,
            new DefaultConfigVersionItem("2.3.3", "config\\SuperspecDatabase.json"));
    }


    public static void Init(string node)
    {
        InitDefaultConfigVersion();

        if (string.IsNullOrEmpty(node))
        {
            NLogHelper.LogError($"ConfigFileHelper init node IsNullOrEmpty");
        }

        // The request and downloads run off the caller's thread, so Init returns before any file
        // is refreshed, and early GetConfigJson calls see the old cache or the default.
        TaskAsyncHelper.RunAsync(() =>
        {
            var url = "https://" + node + VersionConfigPath;
            var result = HttpsProtocol.Instance.Get<VersionConfigListData>(url);
            if (result is { IsSuccess: true, Data: not null })
            {
                var data = result.Data;
                if (data is { ConfigList.Count: > 0 })
                {
                    foreach (var item in data.ConfigList!)
                    {
                        // Each entry is downloaded in its own try block, so one failing entry does
                        // not stop the rest of the list.
                        try
                        {
                            DownloadAndSaveConfigJson(item);
                        }
                        catch (Exception e)
                        {
                            NLogHelper.LogError("ConfigFileHelper init DownloadAndSaveConfigJson error ", e);
                        }
                    }
                }

                // Returning here means the info log below is written only when the list request
                // fails or returns no data.
                return;
            }


            NLogHelper.LogInfo(LogModuleType.CloudConfig,
                "GetCbbInfo result.IsSuccess == false || result.Data == null || result.Data.Data == null || result.Data.Data.Vnnox == null");
        });
    }

    private static void DownloadAndSaveConfigJson(ConfigVersionItem configVersionItem)
    {
        // Entries missing a type, version or URL are logged and skipped, because all three are
        // needed to name the file and judge freshness.
        if (configVersionItem.Type == null || string.IsNullOrEmpty(configVersionItem.Version) ||
            string.IsNullOrEmpty(configVersionItem.JsonUrl))
        {
            NLogHelper.LogError(
                $"GetConfigFilePath configVersionItem IsNullOrEmpty type:{configVersionItem.Type} version:{configVersionItem.Version} jsonUrl:{configVersionItem.JsonUrl}");
            return;
        }

        // The file name is the enum name plus ".cfg", for example "specDatabase.cfg".
        var filePath = CommonFolderHelper.GetConfigPath(configVersionItem.Type + ".cfg", ConfigFileFolderName);

        var fileData = GetSavedConfigFileData(configVersionItem.Type);
        // The download is skipped only when the cache holds non-empty JSON and
        // StringHelper.IsVersionGreater puts the local version over the listed one; otherwise the
        // cloud copy replaces the file.
        if (fileData is { ConfigJson: not null and not "" } &&
            StringHelper.IsVersionGreater(fileData.Version, configVersionItem.Version))
        {
            NLogHelper.LogInfo(
                $"GetConfigFilePath cache file exist type:{configVersionItem.Type} version:{configVersionItem.Version} localVersion:{fileData.Version}");
            return;
        }

        var result = HttpsProtocol.Instance.Get<CloudResponseData>(configVersionItem.JsonUrl);
        if (result is { IsSuccess: true, Data.Data: not null })
        {
            // The response's data node arrives as an untyped object and is turned back into a JSON
            // string, so it can be stored as text beside its version.
            var json = iJsonConvert.SerializeObject(result.Data.Data);
            if (string.IsNullOrEmpty(json))
            {
                NLogHelper.LogError("GetConfigFilePath result.Data IsNotJson " + json);
                return;
            }

            var resultSave = iJsonConvert.SerializeObject(new ConfigDataBodySerializerData
            {
                Version = configVersionItem.Version,
                ConfigJson = json
            });

            // The wrapper is written Base64-encoded, which is the format GetSavedConfigFileData
            // reads back.
            FileManager.WriteToFileWithBase64(filePath, resultSave);
        }
        else
        {
            NLogHelper.LogError(
                $"GetConfigFilePath error type:{configVersionItem.Type} version:{configVersionItem.Version} result:{result?.Code} data :{result?.Data}  ");
        }
    }

    /// <summary>
    /// Traced for specDatabase, whose default is version "2.3.3": with no cached JSON the bundled
    /// file is used; with cached JSON whose version IsVersionGreater puts over "2.3.3", the cache
    /// is used; otherwise the bundled file is used, with the cache as fallback if the bundled file
    /// yields null. For a type with no default, such as SrcMetadata, the cache is used when
    /// present, and null is returned when it is not.
    /// </summary>
    public static T? GetConfigJson<T>(ConfigFileType type) where T : class
    {
        var fileData = GetSavedConfigFileData(type);

        _defaultConfigVersionDic.TryGetValue(type, out var defaultConfigVersionItem);

        if (string.IsNullOrEmpty(defaultConfigVersionItem?.ConfigPath))
        {
            if (string.IsNullOrEmpty(fileData?.ConfigJson))
            {
                return null;
            }
        }
        else
        {
            if (string.IsNullOrEmpty(fileData?.ConfigJson))
            {
                return GetDefaultConfigObject<T>(defaultConfigVersionItem);
            }
        }

        if (!string.IsNullOrEmpty(fileData?.ConfigJson) &&
            (string.IsNullOrEmpty(defaultConfigVersionItem?.ConfigPath) ||
             StringHelper.IsVersionGreater(
                 fileData.Version, defaultConfigVersionItem.Version)))
        {
            return DeserializeConfigJson<T>(fileData.ConfigJson);
        }
        else if (!string.IsNullOrEmpty(defaultConfigVersionItem?.ConfigPath))
        {
            return GetDefaultConfigObject<T>(defaultConfigVersionItem) ??
                   DeserializeConfigJson<T>(fileData?.ConfigJson);
        }

        return null;
    }

    private static T? GetDefaultConfigObject<T>(DefaultConfigVersionItem? item) where T : class
    {
        if (item == null || string.IsNullOrEmpty(item.ConfigPath))
        {
            return null;
        }

        return DeserializeConfigJson<T>(FileManager.StringFromFile(CommonFolderHelper.GetStartupPath(item.ConfigPath,
            "")));
    }

    private static T? DeserializeConfigJson<T>(string? json) where T : class
    {
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }

        // When T is string, the raw JSON text is returned without parsing.
        if (typeof(T) == typeof(string) || typeof(T).IsPrimitive)
        {
            return json as T;
        }

        return iJsonConvert.DeserializeObject<T>(json);
    }

    private static ConfigDataBodySerializerData? GetSavedConfigFileData(ConfigFileType? type)
    {
        if (type == null)
        {
            return null;
        }

        // Reads the same path that DownloadAndSaveConfigJson writes; a null type means there is no
        // file to look up.
        return FileManager.ObjectFromFileByBase64<ConfigDataBodySerializerData>(
            CommonFolderHelper.GetConfigPath(type + ".cfg", ConfigFileFolderName));
    }
}

/// <summary>
/// Member names must match the "key" values in the cloud list, because StringEnumConverter maps
/// those strings onto them by name.
/// </summary>
public enum ConfigFileType
{
    specDatabase,
    SrcMetadata
}

#region 云端上传的数据格式

class VersionConfigListData
{
    [JsonProperty("configList")] public List<ConfigVersionItem>? ConfigList { get; set; }
}

class ConfigVersionItem
{
    [JsonProperty("key")]
    [JsonConverter(typeof(StringEnumConverter))]
    public ConfigFileType? Type { get; set; }

    [JsonProperty("jsonPath")] public string? JsonUrl { get; set; }

    [JsonProperty("version")] public string? Version { get; set; }
}

#endregion

#region 保存到本地的数据格式

class ConfigDataBodySerializerData
{
    [JsonProperty("version")] public string? Version { get; set; }

    [JsonProperty("configJson")] public string? ConfigJson { get; set; }
}

class DefaultConfigVersionItem
{
    public DefaultConfigVersionItem(string version, string configPath)
    {
        Version = version;
        ConfigPath = configPath;
    }

    [JsonProperty("version")] public string Version { get; set; }

    [JsonProperty("configPath")] public string? ConfigPath { get; set; }
}

#endregion

class CloudResponseData
{
    /// <summary>
    /// Kept as object so that any payload shape can be re-serialized and stored unchanged.
    /// </summary>
    [JsonProperty("data")] public object? Data { get; set; }
}
