/*
 * Describes a logged-in user as exchanged through Newtonsoft.Json, each stored member bound to a
 * camel-case key. It holds account numbers, flags, nullable timestamps and a list of granted
 * features, plus nested identity, protection, organization, status and token objects that start as
 * fresh empty instances. Read-only helpers derive the request token, phone, email, user name, id
 * as text and whether the feature list holds AigcGenerateImage. Because they use null-conditional
 * access, a nested object or list set to null by JSON or by code yields an empty string or false
 * instead of an exception. CopyWith returns a new model with only the given values changed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Brireria.UI.Cloud.SliderVerification.Models
{
    /// <summary>
    /// 登录用户信息模型
    /// </summary>
    public class LoginUserInfoModel
    {
        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty("createAt")]
        public DateTime? CreateAt { get; set; }

        /// <summary>
        /// 设备保护
        /// </summary>
        [JsonProperty("deviceProtect")]
        public bool DeviceProtect { get; set; }

        /// <summary>
        /// 标志
        /// </summary>
        [JsonProperty("flag")]
        public bool Flag { get; set; }

        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// 身份信息
        /// </summary>
        [JsonProperty("identifyInfo")]
        public IdentifyInfo IdentifyInfo { get; set; } = new IdentifyInfo();

        /// <summary>
        /// 是否已初始化
        /// </summary>
        [JsonProperty("initialized")]
        public bool Initialized { get; set; }

        /// <summary>
        /// 语言
        /// </summary>
        [JsonProperty("language")]
        public string Language { get; set; } = string.Empty;

        /// <summary>
        /// 最后登录时间
        /// </summary>
        [JsonProperty("lastLoginAt")]
        public DateTime? LastLoginAt { get; set; }

        /// <summary>
        /// 登录ID
        /// </summary>
        [JsonProperty("loginId")]
        public string LoginId { get; set; } = string.Empty;

        /// <summary>
        /// 登录保护
        /// </summary>
        [JsonProperty("loginProtect")]
        public LoginProtect LoginProtect { get; set; } = new LoginProtect();

        /// <summary>
        /// 登录系统
        /// </summary>
        [JsonProperty("loginSystem")]
        public string LoginSystem { get; set; } = string.Empty;

        /// <summary>
        /// 姓名
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// OID
        /// </summary>
        [JsonProperty("oid")]
        public int Oid { get; set; }

        /// <summary>
        /// 组织
        /// </summary>
        [JsonProperty("organization")]
        public Organization Organization { get; set; } = new Organization();

        /// <summary>
        /// 平台类型
        /// </summary>
        [JsonProperty("platformType")]
        public int PlatformType { get; set; }

        /// <summary>
        /// 状态信息
        /// </summary>
        [JsonProperty("statusInfo")]
        public StatusInfo StatusInfo { get; set; } = new StatusInfo();

        /// <summary>
        /// Token
        /// </summary>
        [JsonProperty("token")]
        public Token Token { get; set; } = new Token();

        /// <summary>
        /// 类型
        /// </summary>
        [JsonProperty("type")]
        public int Type { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty("updateAt")]
        public DateTime? UpdateAt { get; set; }

        /// <summary>
        /// WID
        /// </summary>
        [JsonProperty("wid")]
        public int Wid { get; set; }

        /// <summary>
        /// 认证信息
        /// </summary>
        [JsonProperty("authInfo")]
        public List<AuthInfoEnum>? AuthInfo { get; set; }

        /// <summary>
        /// 获取请求Token
        /// </summary>
        public string RequestToken => Token?.TokenValue ?? string.Empty;

        /// <summary>
        /// 获取手机号
        /// </summary>
        public string PhoneNumber => IdentifyInfo?.MobilePhone ?? string.Empty;

        /// <summary>
        /// 获取邮箱
        /// </summary>
        public string Email => IdentifyInfo?.Email ?? string.Empty;

        /// <summary>
        /// 获取用户名
        /// </summary>
        public string UserName => IdentifyInfo?.Name ?? string.Empty;

        /// <summary>
        /// 获取用户ID（字符串格式）
        /// </summary>
        public string UserId => Id.ToString();
        /// <summary>
        /// 是否有ai生成图片
        /// </summary>
        public bool HaveAigcGenerateImage => AuthInfo?.Contains(AuthInfoEnum.AigcGenerateImage) ?? false;

        /// <summary>
        /// 快云加密token
        /// </summary>
        [JsonProperty("fastCloudToken")]
        public string? FastCloudToken { get;  set; }

        /// <summary>
        /// 创建隔离副本
        /// </summary>
        public LoginUserInfoModel CopyWith(
            DateTime? createAt = null,
            bool? deviceProtect = null,
            bool? flag = null,
            int? id = null,
            IdentifyInfo? identifyInfo = null,
            bool? initialized = null,
            string? language = null,
            DateTime? lastLoginAt = null,
            string? loginId = null,
            LoginProtect? loginProtect = null,
            string? loginSystem = null,
            string? name = null,
            int? oid = null,
            Organization? organization = null,
            int? platformType = null,
            StatusInfo? statusInfo = null,
            Token? token = null,
            int? type = null,
            DateTime? updateAt = null,
            int? wid = null,
            List<AuthInfoEnum>? authInfo = null,
            string? fastCloudToken = null)
        {
            // Every parameter is nullable, so value-type members can be overridden with false or
            // 0, while a null argument keeps the current value; no member can be reset to null
            // this way, including the nullable dates, AuthInfo and FastCloudToken. Nested objects
            // and the AuthInfo list are copied by reference: unless a replacement is passed, the
            // copy and this instance share the same IdentifyInfo, Token and other instances, so a
            // change to one of their properties shows through both. For example, CopyWith(flag:
            // false) yields a model with Flag false and every other member the same as here.
            return new LoginUserInfoModel
            {
                CreateAt = createAt ?? CreateAt,
                DeviceProtect = deviceProtect ?? DeviceProtect,
                Flag = flag ?? Flag,
                Id = id ?? Id,
                IdentifyInfo = identifyInfo ?? IdentifyInfo,
                Initialized = initialized ?? Initialized,
                Language = language ?? Language,
                LastLoginAt = lastLoginAt ?? LastLoginAt,
                LoginId = loginId ?? LoginId,
                LoginProtect = loginProtect ?? LoginProtect,
                LoginSystem = loginSystem ?? LoginSystem,
                Name = name ?? Name,
                Oid = oid ?? Oid,
                Organization = organization ?? Organization,
                PlatformType = platformType ?? PlatformType,
                StatusInfo = statusInfo ?? StatusInfo,
                Token = token ?? Token,
                Type = type ?? Type,
                UpdateAt = updateAt ?? UpdateAt,
                Wid = wid ?? Wid,
                AuthInfo = authInfo ?? AuthInfo,
                FastCloudToken=fastCloudToken??FastCloudToken
            };
        }
    }
}
