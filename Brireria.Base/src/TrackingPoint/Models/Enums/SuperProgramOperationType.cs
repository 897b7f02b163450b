namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// Tracked operations on schedules and programs.
    /// </summary>
    public enum SuperProgramOperationType
    {
        New,
        Edit,
        Import,
        Export,
        Rename,
        Copy,
        Delete,
        UDiskPlay,
        PublishSchedule,
        BatchPublishSchedule
    }
}
