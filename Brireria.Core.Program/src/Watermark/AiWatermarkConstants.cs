using System.Windows;

namespace Brireria.Core.Program.Watermark
{
    // Watermark asset tuning constants.
    public static class AiWatermarkConstants
    {
        // Window name of the watermark window.
        public const string WindowName = "ai-watermark-window";

        // Icon file name.
        public const string IconFileName = "AiWatermark.png";

        // Watermark geometry constants.
        public const double SizeRatio = 0.03;
        /// <summary>
        /// Integer pixel floor of 1, the smallest nonzero size.
        /// </summary>
        public const int    MinWatermarkSizePx = 1;
        public const double OffsetRatio = 0.5;

        // Intrinsic size of the watermark icon.
        public const double IconNativeWidth = 88;
        /// <summary>
        /// Together with the width this gives an 88:60 aspect ratio, about 1.47 wide per unit of
        /// height.
        /// </summary>
        public const double IconNativeHeight = 60;
    }
}
