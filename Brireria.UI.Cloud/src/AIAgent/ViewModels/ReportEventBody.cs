/*
 * JSON body of an event report posted from web content, keyed by snake_case names.
 */
using Newtonsoft.Json;

namespace Brireria.UI.Cloud.AIAgent.ViewModels;

public class ReportEventBody
{
    [JsonProperty("operation_type_var")] public string? OperationTypeVar;

    [JsonProperty("time")] public string? Time;

    [JsonProperty("value")] public string? Value;
}
