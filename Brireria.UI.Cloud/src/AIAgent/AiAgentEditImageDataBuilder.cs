using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Brireria.UI.Cloud.AIAgent;

internal sealed record AiAgentEditImageDataResult(AiAgentEditImageDataStatus Status, string ImageData = "");

/// <summary>
/// Turns the picture the AI window was opened with into the page's edit image: a data URL (base64
/// holds no quote, so it can sit in the setEditImageData('…') script).
/// </summary>
internal static class AiAgentEditImageDataBuilder
{
    /// <summary>
    /// The smallest width and height taken.
    /// </summary>
    private const int MinImageSide = 64;

    /// <summary>
    /// Reads and checks the file off the UI thread. Unreadable, non-image or cancelled gives EmptyData.
    /// </summary>
    public static Task<AiAgentEditImageDataResult> BuildAsync(string sourcePath, CancellationToken cancellationToken)
    {
        return Task.Run(() => Build(sourcePath, cancellationToken));
    }

    private static AiAgentEditImageDataResult Build(string sourcePath, CancellationToken cancellationToken)
    {
        if (!File.Exists(sourcePath))
        {
            return new(AiAgentEditImageDataStatus.FileMissing);
        }

        try
        {
            var bytes = File.ReadAllBytes(sourcePath);
            if (bytes.Length == 0 || cancellationToken.IsCancellationRequested)
            {
                return new(AiAgentEditImageDataStatus.EmptyData);
            }

            var decoder = BitmapDecoder.Create(new MemoryStream(bytes), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            var frame = decoder.Frames[0];
            if (frame.PixelWidth < MinImageSide || frame.PixelHeight < MinImageSide)
            {
                return new(AiAgentEditImageDataStatus.TooSmall);
            }

            var mimeType = decoder.CodecInfo.MimeTypes.Split(',')[0];
            return new(AiAgentEditImageDataStatus.Success, $"data:{mimeType};base64,{Convert.ToBase64String(bytes)}");
        }
        catch (Exception)
        {
            return new(AiAgentEditImageDataStatus.EmptyData);
        }
    }
}
