/*
 * Newtonsoft.Json model of an organization with a CopyWith that builds a modified copy. String and
 * collection members start empty, so a key missing from the JSON leaves an empty value rather than
 * null, while an explicit JSON null still sets null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.UI.Cloud.SliderVerification.Models;

/// <summary>
/// 组织信息 / Organization information.
/// </summary>
public class Organization
{
    [JsonProperty("address")]
    public string Address { get; set; } = string.Empty;

    [JsonProperty("addressCode")]
    public string AddressCode { get; set; } = string.Empty;

    [JsonProperty("addressName")]
    public string AddressName { get; set; } = string.Empty;

    [JsonProperty("admin")]
    public Dictionary<string, object?> Admin { get; set; } = new();

    [JsonProperty("businessIdentity")]
    public string BusinessIdentity { get; set; } = string.Empty;

    [JsonProperty("code")]
    public string Code { get; set; } = string.Empty;

    [JsonProperty("countryCode")]
    public string CountryCode { get; set; } = string.Empty;

    [JsonProperty("countryName")]
    public string CountryName { get; set; } = string.Empty;

    /// <summary>
    /// CreateAt and UpdateAt stay null when the JSON has no date.
    /// </summary>
    [JsonProperty("createAt")]
    public DateTime? CreateAt { get; set; }

    [JsonProperty("domain")]
    public string Domain { get; set; } = string.Empty;

    [JsonProperty("enable")]
    public bool Enable { get; set; }

    [JsonProperty("hasContract")]
    public bool HasContract { get; set; }

    /// <summary>
    /// Id defaults to 0 when the JSON omits it, as do the int Type and the bool flags.
    /// </summary>
    [JsonProperty("id")]
    public int Id { get; set; }

    /// <summary>
    /// Starts as a new Industry, so its members can be read without a null check unless the JSON
    /// sets it to null.
    /// </summary>
    [JsonProperty("industry")]
    public Industry Industry { get; set; } = new();

    [JsonProperty("modules")]
    public List<string> Modules { get; set; } = new();

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("registerDomain")]
    public string RegisterDomain { get; set; } = string.Empty;

    [JsonProperty("scene")]
    public string Scene { get; set; } = string.Empty;

    [JsonProperty("sceneUse")]
    public List<string> SceneUse { get; set; } = new();

    [JsonProperty("telephone")]
    public string Telephone { get; set; } = string.Empty;

    [JsonProperty("testable")]
    public bool Testable { get; set; }

    [JsonProperty("type")]
    public int Type { get; set; }

    [JsonProperty("updateAt")]
    public DateTime? UpdateAt { get; set; }

    [JsonProperty("webSite")]
    public string WebSite { get; set; } = string.Empty;

    /// <summary>
    /// Each null argument means keep the current value, so CopyWith cannot clear a member:
    /// CopyWith(createAt: null) keeps CreateAt, and CopyWith(name: "x") changes only Name. Admin,
    /// Industry, Modules and SceneUse are reference types copied by reference, so adding to
    /// copy.Modules also changes the original's list unless a new list is passed in.
    /// </summary>
    public Organization CopyWith(string? address = null, string? addressCode = null,
        string? addressName = null, Dictionary<string, object?>? admin = null,
        string? businessIdentity = null, string? code = null,
        string? countryCode = null, string? countryName = null,
        DateTime? createAt = null, string? domain = null,
        bool? enable = null, bool? hasContract = null,
        int? id = null, Industry? industry = null,
        List<string>? modules = null, string? name = null,
        string? registerDomain = null, string? scene = null,
        List<string>? sceneUse = null, string? telephone = null,
        bool? testable = null, int? type = null,
        DateTime? updateAt = null, string? webSite = null)
    {
        return new Organization
        {
            Address = address ?? Address,
            AddressCode = addressCode ?? AddressCode,
            AddressName = addressName ?? AddressName,
            Admin = admin ?? Admin,
            BusinessIdentity = businessIdentity ?? BusinessIdentity,
            Code = code ?? Code,
            CountryCode = countryCode ?? CountryCode,
            CountryName = countryName ?? CountryName,
            CreateAt = createAt ?? CreateAt,
            Domain = domain ?? Domain,
            Enable = enable ?? Enable,
            HasContract = hasContract ?? HasContract,
            Id = id ?? Id,
            Industry = industry ?? this.Industry,
            Modules = modules ?? Modules,
            Name = name ?? Name,
            RegisterDomain = registerDomain ?? RegisterDomain,
            Scene = scene ?? Scene,
            SceneUse = sceneUse ?? SceneUse,
            Telephone = telephone ?? Telephone,
            Testable = testable ?? Testable,
            Type = type ?? Type,
            UpdateAt = updateAt ?? UpdateAt,
            WebSite = webSite ?? WebSite,
        };
    }
}
