namespace Brireria.UI.Common.Enum
{
    /// <summary>
    /// How a GeneralPromptBox was left.
    /// </summary>
    public enum GeneralPromptBoxResultType
    {
        Confirm,
        Cancel
    }
}
