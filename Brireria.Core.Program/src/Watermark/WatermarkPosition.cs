namespace Brireria.Core.Program.Watermark
{
    /// <summary>
    /// Four-corner identifier for watermark placement.
    /// </summary>
    public enum WatermarkPosition
    {
        /// <summary>
        /// Members run clockwise from TopLeft with implicit values 0 to 3, so order matters.
        /// </summary>
        TopLeft,
        TopRight,
        BottomRight,
        BottomLeft
    }

}
