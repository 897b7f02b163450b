namespace Brireria.Core.Program.ProgramCheck.Models
{
    /// <summary>
    /// The errors the check found in one playlist of a schedule, page by page.
    /// </summary>
    public class ScheduleErrorData
    {
        public string ScheduleUuid { get; set; } = "";
        public string PlayListUuid { get; set; } = "";
        public string PlayListName { get; set; } = "";
        public List<PageErrorData> PageErrors { get; set; } = new();
    }

    /// <summary>
    /// The errors of one page (scene) of a playlist; a deleted playlist gives one with an empty SceneUuid.
    /// </summary>
    public class PageErrorData
    {
        public string ScheduleUuid { get; set; } = "";
        public string PlayListUuid { get; set; } = "";
        public Guid SceneUuid { get; set; }
        public List<ErrorContent> Errors { get; set; } = new();
    }

    /// <summary>
    /// One kind of error on a page, with the containers and widgets it concerns.
    /// </summary>
    public class ErrorContent
    {
        public PublishErrorType PublishErrorType { get; set; }
        public PageErrorData PageErrorData { get; set; } = null!;
        public List<ErrorData> ErrorDataLists { get; set; } = new();
    }

    public class ErrorData
    {
        public Guid WidgetContainerUuid { get; set; }
        public Guid WidgetUuid { get; set; }
    }
}
