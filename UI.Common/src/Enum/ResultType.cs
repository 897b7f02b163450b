namespace Brireria.UI.Common.Enum
{
    /// <summary>
    /// The kind of outcome a ResultBox shows.
    /// </summary>
    public enum ResultType
    {
        Success,
        Info,
        Warning,
        Error,
        Fail
    }
}
