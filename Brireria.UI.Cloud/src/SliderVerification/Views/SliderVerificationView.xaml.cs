using System.Threading.Tasks;

namespace Brireria.UI.Cloud.SliderVerification.Views
{
    /// <summary>
    /// 校验完成回调
    /// </summary>
    public delegate Task<bool> VerificationCompletedCallback(CaptchaVerifyParams param);
}
