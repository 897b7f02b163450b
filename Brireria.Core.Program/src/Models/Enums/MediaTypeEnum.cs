namespace Brireria.Core.Program.Models.Enums
{
    /// <summary>
    /// Media kinds; names equal the stored WidgetData.Type strings.
    /// </summary>
    public enum MediaTypeEnum
    {
        VIDEO,
        RICH_TEXT,
        ARCH_TEXT,
        TABLE,
        DATABASE,
        RT_MEDIA,
        SIMPLE_RSS,
        COLORFUL_TEXT,
        OfficeControl
    }

    /// <summary>
    /// How a media item moves between its pages.
    /// </summary>
    public enum SwitchingType
    {
        PAGE_SWITCH,
        PAGE_SWITCH_TABLE
    }
}
