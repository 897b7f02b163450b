using System.Runtime.InteropServices;


namespace Brireria.Base.Overspec;

/// <summary>
/// The native side supplies code and message. Per the comments below, message points to a UTF-8
/// JSON string, so it must be read from the pointer, for example with Marshal.PtrToStringUTF8.
/// </summary>
public delegate void ExportCbbCallback(int code, nint message);

/// <summary>
/// Each entry point returns an int status. All of them except nInitCBBCtrl also report results
/// through ExportCbbCallback.
/// </summary>
public static class CbbWrapper {
    /// <summary>
    /// No calling convention is given here, so the platform default applies, while the other
    /// imports state Cdecl explicitly.
    /// </summary>
    [DllImport("cbbofspecmedia.dll")]    //nInitCBBCtrl(const char* srcMetadata, const char* cbbRootDir)
    public static extern int nInitCBBCtrl(nint srcMetadata, byte[] cbbRootDir);

    // filePath: utf8 string; message: utf8 string (json 内容)
    [DllImport("cbbofspecmedia.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern int nGetSpecMediaInfoParseExp(byte[] filePath, ExportCbbCallback callback);// 素材信息分析入口：nGetSpecMediaInfoParseExp

    // programInfo: utf8 string (json)
    // message: utf8 string (json 内容)
    [DllImport("cbbofspecmedia.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern int nOverSpecProgramRulingExp(byte[] programInfo, ExportCbbCallback callback);// 超规分析入口：nOverSpecProgramRulingExp

    // transcodeInfo: utf8 string (json)
    // message: utf8 string (json 内容)
    [DllImport("cbbofspecmedia.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern int nSpecMediaTranscodingExp(byte[] transcodeInfo, ExportCbbCallback callback);// 转码入口：nSpecMediaTranscodingExp

    // message: utf8 string (json 内容)
    [DllImport("cbbofspecmedia.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern int nCancelMediaTranscodingExp(byte[] cancelMediaTranscodingInfo, ExportCbbCallback callback);// 取消转码入口：nCancelMediaTranscodingExp

    // message: utf8 string (json 内容)
    [DllImport("cbbofspecmedia.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern int nCheckSplitVideoMediaInfo(byte[] filePath, ExportCbbCallback callback);// nCheckSplitVideoMediaInfo

    // message: utf8 string (json 内容)
    [DllImport("cbbofspecmedia.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern int nCalcSplitVideoInfoExp(byte[] splitInfo, ExportCbbCallback callback);// nCalcSplitVideoInfoExp

    // message: utf8 string (json 内容)
    [DllImport("cbbofspecmedia.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern int nSplitVideoByInfoExp(byte[] inputPath, byte[] outputDir, byte[] splitInfo, ExportCbbCallback callback);// nSplitVideoByInfoExp

    // message: utf8 string (json 内容)
    [DllImport("cbbofspecmedia.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern int nMergeVideosByInfoExp(byte[] segments, byte[] outputPath, ExportCbbCallback callback);// nMergeVideosByInfoExp


}
