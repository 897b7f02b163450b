namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// The terminal an operation was made for.
    /// </summary>
    public enum TerminalType
    {
        PC,
        Device
    }
}
