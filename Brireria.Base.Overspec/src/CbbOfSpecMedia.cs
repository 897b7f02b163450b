/*
 * Starts the native spec-media library once per process and forwards requests to it. The lazily
 * created singleton reads source metadata from configuration, resolves a log folder and
 * initializes the native side in its constructor. Because of this, the first access to Instance
 * does the setup, and a failed setup surfaces there as an exception. Each request method turns its
 * string arguments into null-terminated UTF-8 byte arrays and passes them, with a callback, to the
 * matching CbbWrapper export. It returns the native status unchanged.
 */
using Brireria.Base.Log;
using Brireria.Core.CommonConfig.Helper;


namespace Brireria.Base.Overspec;
public class CbbOfSpecMedia
{
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode runs the constructor once even when threads race on the
    /// first access. If the constructor throws, the exception is cached and thrown again on every
    /// later access.
    /// </summary>
    private static readonly Lazy<CbbOfSpecMedia> lazy = new(() => new CbbOfSpecMedia());
    public static CbbOfSpecMedia Instance => lazy.Value;

    private CbbOfSpecMedia()
    {
        try {
            string srcMetadata = ConfigFileHelper.GetConfigJson<string>(ConfigFileType.SrcMetadata);
            string cbbRootPath = Config.CommonFolderHelper.GetLogFilesPath("cBBLog.txt", "cBBLog");
            // A null config value becomes an empty string, so the native side gets a real pointer
            // rather than zero. Any non-zero status aborts construction.
            if (nInitCBBCtrl(srcMetadata ?? "", cbbRootPath) != 0)
            {
                throw new InvalidOperationException("nInitCBBCtrl failed");
            }
        } catch (Exception e) {
            throw e;
        }
    }

    private int nInitCBBCtrl(string srcMetadata, string cbbRootDir)
    {
        NLogHelper.LogInfo(LogModuleType.SpecProcess, "CbbOfSpecMedia nInitCBBCtrl " + srcMetadata + " " + cbbRootDir);
        return CbbWrapper.nInitCBBCtrl(StringToGlobalUtf8(srcMetadata), System.Text.Encoding.UTF8.GetBytes(cbbRootDir + "\0"));
    }

    public static nint StringToGlobalUtf8(string str)
    {
        if (str == null)
            return nint.Zero;

        byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(str);
        // The extra byte holds the terminating zero written below, so "ab" needs a 3-byte buffer.
        // The caller owns the returned memory.
        nint ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(utf8Bytes.Length + 1);
        System.Runtime.InteropServices.Marshal.Copy(utf8Bytes, 0, ptr, utf8Bytes.Length);
        System.Runtime.InteropServices.Marshal.WriteByte(ptr, utf8Bytes.Length, 0);
        return ptr;
    }

    public int nGetSpecMediaInfoParseExp(string filePath, ExportCbbCallback callback)
    {
        // Appending "\0" before encoding gives the native side a C string. A null filePath yields
        // only the terminator.
        return CbbWrapper.nGetSpecMediaInfoParseExp(System.Text.Encoding.UTF8.GetBytes(filePath + "\0"), callback);
    }

    public int nOverSpecProgramRulingExp(string programInfo, ExportCbbCallback callback)
    {
        return CbbWrapper.nOverSpecProgramRulingExp(System.Text.Encoding.UTF8.GetBytes(programInfo + "\0"), callback);
    }

    public int nSpecMediaTranscodingExp(string transcodeInfo, ExportCbbCallback callback)
    {
        return CbbWrapper.nSpecMediaTranscodingExp(System.Text.Encoding.UTF8.GetBytes(transcodeInfo + "\0"), callback);
    }

    public int nCancelMediaTranscoding(bool cancelMediaTranscodingInfo, ExportCbbCallback callback)
    {
        return CbbWrapper.nCancelMediaTranscodingExp(System.Text.Encoding.UTF8.GetBytes("{\"isCcancelTranscod\":" + (cancelMediaTranscodingInfo ? "true" : "false") + "}\0"), callback);
    }

    public int nCheckSplitVideoMediaInfo(string filePath, ExportCbbCallback callback)
    {
        return CbbWrapper.nCheckSplitVideoMediaInfo(System.Text.Encoding.UTF8.GetBytes(filePath + "\0"), callback);
    }

    public int nCalcSplitVideoInfoExp(string splitInfo, ExportCbbCallback callback)
    {
        return CbbWrapper.nCalcSplitVideoInfoExp(System.Text.Encoding.UTF8.GetBytes(splitInfo + "\0"), callback);
    }

    public int nSplitVideoByInfoExp(string inputPath, string outputDir, string splitInfo, ExportCbbCallback callback)
    {
        return CbbWrapper.nSplitVideoByInfoExp(System.Text.Encoding.UTF8.GetBytes(inputPath + "\0"), System.Text.Encoding.UTF8.GetBytes(outputDir + "\0"), System.Text.Encoding.UTF8.GetBytes(splitInfo + "\0"), callback);
    }

    public int nMergeVideosByInfoExp(string segments, string outputPath, ExportCbbCallback callback)
    {
        return CbbWrapper.nMergeVideosByInfoExp(System.Text.Encoding.UTF8.GetBytes(segments + "\0"), System.Text.Encoding.UTF8.GetBytes(outputPath + "\0"), callback);
    }
}
