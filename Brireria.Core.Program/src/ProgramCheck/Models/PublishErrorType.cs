namespace Brireria.Core.Program.ProgramCheck.Models
{
    /// <summary>
    /// 发布工具错误类型枚举
    /// </summary>
    public enum PublishErrorType
    {
        /// <summary>
        /// Values are implicit, so inserting or reordering a member changes the numbers of every
        /// later member.
        /// </summary>
        OverSpec,
        UnSupportHDMI,

        UnSupportNoEnvironmentMedia,
        MediaNotExist,

        PageExistEmpty,

        WidgetExistEmpty,
        ScheduleProgramNotExist,
        HtmlAddressIsEmpty,
        StreamMediaAddressIsEmpty,
        RssAddressIsEmpty,

        OfficeAnalysisFailed,   //  Office解析失败
        OfficeAnalysisInProgress, //  媒体解析中,请等待

        // Used by the schedule check; appended so the numbers above stay.
        ProgramDeleted,
        PageEmpty,
        WidgetContainerEmpty,
        PageMediaDeleted,
        ContentEmpty,
        WidgetEmpty

    }
}
