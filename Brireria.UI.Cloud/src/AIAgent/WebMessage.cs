/*
 * Newtonsoft JSON shapes for messages exchanged with web content. Incoming commands carry a
 * request id and string data; responses echo the command and request id along with a success flag.
 */
using System;

namespace Brireria.UI.Cloud.AIAgent;

using Newtonsoft.Json;

internal class WebMessage
{
    [JsonProperty("command")] public string? Command;

    [JsonProperty("requestId")] public string? RequestId;

    [JsonProperty("data")] public string? Data;
}

/// <summary>
/// Fields default to empty strings, so serialized responses never hold null for them.
/// </summary>
internal class WebResponseMessage
{
    [JsonProperty("command")] public string Command = string.Empty;

    [JsonProperty("success")] public bool IsSuccess;

    [JsonProperty("requestId")] public string RequestId = string.Empty;

    [JsonProperty("data")] public string Data = string.Empty;
}

internal class AddToCanvasBody
{
    [JsonProperty("path")] public string Path = string.Empty;

    [JsonProperty("type")] public string Type = string.Empty;
}

internal enum AiAgentEditImageDataStatus
{
    FileMissing,
    TooSmall,
    EmptyData,
    Success
}
