namespace Brireria.Base.Log
{
    /// <summary>
    /// Module tag written with a log line.
    /// </summary>
    public enum LogModuleType
    {
        BLL,
        Cloud,
        CloudConfig,
        CloudMattingAgent,
        CloudUI,
        ColorTemperature,
        DesktopManager,
        Device,
        DownloadCenter,
        Live,
        Login,
        Schedule,
        SliderVerification,
        SpecProcess,
        SysDialog,
        UI
    }
}
