namespace Brireria.UI.Cloud.SliderVerification.Models;

/// <summary>
/// 滑块验证触发类型
/// </summary>
public enum AuthInfoEnum
{
    /// <summary>
    /// 云端贴图
    /// </summary>
    AigcGenerateImage
}
