namespace Brireria.UI.Common.Enum
{
    /// <summary>
    /// The kind of question a DialogWindow asks.
    /// </summary>
    public enum DialogType
    {
        Confirm,
        Warning
    }
}
