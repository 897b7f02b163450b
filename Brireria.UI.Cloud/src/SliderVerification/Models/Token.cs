/*
 * Newtonsoft.Json model of an issued token; CopyWith returns a new instance in which each null
 * argument keeps its value, with the Scope list shared by reference.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.UI.Cloud.SliderVerification.Models;

/// <summary>
/// Token 信息 / Token information.
/// </summary>
public class Token
{
    [JsonProperty("expiresIn")]
    public int ExpiresIn { get; set; }

    [JsonProperty("scope")]
    public List<string> Scope { get; set; } = new();

    /// <summary>
    /// The JSON key token maps to TokenValue because a member cannot share its class's name, Token.
    /// </summary>
    [JsonProperty("token")]
    public string TokenValue { get; set; } = string.Empty;

    [JsonProperty("type")]
    public string Type { get; set; } = string.Empty;

    public Token CopyWith(int? expiresIn = null, List<string>? scope = null, string? token = null, string? type = null)
    {
        return new Token
        {
            ExpiresIn = expiresIn ?? ExpiresIn,
            Scope = scope ?? Scope,
            TokenValue = token ?? TokenValue,
            Type = type ?? Type,
        };
    }
}
