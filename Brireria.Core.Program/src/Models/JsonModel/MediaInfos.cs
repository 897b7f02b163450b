using Brireria.Core.Program.Models.JsonModel.RichText;

// Media metadata as stored in WidgetData.Metadata; only the members the program reads are modelled,
// the rest stays in the stored JSON. Type holds a SwitchingType name.
namespace Brireria.Core.Program.Models.JsonModel.RichText
{
    public class RichTextInfo
    {
        public StyledContent? Content { get; set; }
    }

    /// <summary>
    /// Content of rich text, table and database media.
    /// </summary>
    public class StyledContent
    {
        public DisplayStyle? DisplayStyle { get; set; }
    }

    public class DisplayStyle
    {
        public string? Type { get; set; }
        public PageSwitchAttributes? PageSwitchAttributes { get; set; }
    }

    public class PageSwitchAttributes
    {
        /// <summary>
        /// Time on each page in milliseconds (old data: 1 to 99 seconds).
        /// </summary>
        public int RemainDuration { get; set; }
    }
}

namespace Brireria.Core.Program.Models.JsonModel.Table
{
    public class TableInfo
    {
        public StyledContent? Content { get; set; }
    }
}

namespace Brireria.Core.Program.Models.JsonModel.DataBase
{
    public class DataBaseInfos
    {
        public StyledContent? Content { get; set; }
    }
}

namespace Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia
{
    public class RealTimeMediaInfo
    {
        public DisplayStyle? DisplayStyle { get; set; }
    }
}

namespace Brireria.Core.Program.Models.JsonModel.RSS
{
    public class RssMediaInfo
    {
        public DisplayStyle? DisplayStyle { get; set; }
    }
}

namespace Brireria.Core.Program.Models.JsonModel.ColorfulText
{
    public class ColorfulTextMediaInfo
    {
        public string? Type { get; set; }
        public ColorfulTextContentInfo? ContentInfo { get; set; }
    }

    public class ColorfulTextContentInfo
    {
        public string? Type { get; set; }
        public PageSwitchAttributes? PageSwitchAttributes { get; set; }
    }
}

namespace Brireria.Core.Program.Models.JsonModel.Office
{
    public class OfficeData
    {
        public string? Type { get; set; }

        /// <summary>
        /// Time on each page in milliseconds (old data: 1 to 99 seconds).
        /// </summary>
        public long OnePageDuration { get; set; }
    }
}
