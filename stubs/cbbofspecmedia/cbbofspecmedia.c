/*
 * Stand-in for the native spec-media library cbbofspecmedia.dll (entry points in
 * Brireria.Base.Overspec/src/CbbWrapper.cs), a media engine no package serves.
 * Built with gcc during the build as cbbofspecmedia.dll.so, so DllImport("cbbofspecmedia.dll")
 * finds it on Linux. Each entry point answers at once through the callback with UTF-8 JSON made
 * from its input (a file's size, the given texts, the kept settings) and returns 0.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef void (*ExportCbbCallback)(int code, const char *message);

typedef struct
{
    char *p;
    size_t len, cap;
} Buf;

/* Copies kept by nInitCBBCtrl: the caller's memory may go away after the call. */
static char *g_srcMetadata;
static char *g_rootDir;

static void add(Buf *b, const char *s)
{
    size_t n = strlen(s);
    if (b->len + n + 1 > b->cap)
    {
        b->cap = (b->len + n + 1) * 2;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->len, s, n + 1);
    b->len += n;
}

/* Adds ,"key":"value" with the value escaped as a JSON string (null when missing). */
static void add_str(Buf *b, const char *key, const char *value)
{
    char esc[8];
    add(b, ",\"");
    add(b, key);
    add(b, "\":");
    if (!value)
    {
        add(b, "null");
        return;
    }
    add(b, "\"");
    for (const unsigned char *s = (const unsigned char *)value; *s; s++)
    {
        if (*s == '"' || *s == '\\' || *s < 0x20)
        {
            sprintf(esc, "\\u%04x", *s);
        }
        else
        {
            esc[0] = (char)*s;
            esc[1] = 0;
        }
        add(b, esc);
    }
    add(b, "\"");
}

/* Adds ,"<key>Size":n with the size of the file at path, -1 when it cannot be read; 0 or -1 as code. */
static int add_size(Buf *b, const char *key, const char *path)
{
    struct stat st;
    char num[64];
    int ok = path && stat(path, &st) == 0;
    snprintf(num, sizeof num, ",\"%sSize\":%lld", key, ok ? (long long)st.st_size : -1LL);
    add(b, num);
    return ok ? 0 : -1;
}

static Buf start(const char *method)
{
    Buf b = {0};
    add(&b, "{\"method\":\"");
    add(&b, method);
    add(&b, "\"");
    return b;
}

/* Closes the JSON object, hands it to the callback and returns 0, the call's own status. */
static int finish(Buf *b, int code, ExportCbbCallback callback)
{
    add(b, "}");
    if (callback)
    {
        callback(code, b->p);
    }
    free(b->p);
    return 0;
}

int nInitCBBCtrl(const char *srcMetadata, const char *cbbRootDir)
{
    free(g_srcMetadata);
    free(g_rootDir);
    g_srcMetadata = srcMetadata ? strdup(srcMetadata) : NULL;
    g_rootDir = cbbRootDir ? strdup(cbbRootDir) : NULL;
    return 0;
}

/* Media info of a file: its path and size, with the settings given at start-up. */
int nGetSpecMediaInfoParseExp(const char *filePath, ExportCbbCallback callback)
{
    Buf b = start("nGetSpecMediaInfoParseExp");
    add_str(&b, "filePath", filePath);
    int code = add_size(&b, "file", filePath);
    add_str(&b, "srcMetadata", g_srcMetadata);
    add_str(&b, "cbbRootDir", g_rootDir);
    return finish(&b, code, callback);
}

int nOverSpecProgramRulingExp(const char *programInfo, ExportCbbCallback callback)
{
    Buf b = start("nOverSpecProgramRulingExp");
    add_str(&b, "programInfo", programInfo);
    return finish(&b, 0, callback);
}

int nSpecMediaTranscodingExp(const char *transcodeInfo, ExportCbbCallback callback)
{
    Buf b = start("nSpecMediaTranscodingExp");
    add_str(&b, "transcodeInfo", transcodeInfo);
    return finish(&b, 0, callback);
}

int nCancelMediaTranscodingExp(const char *cancelMediaTranscodingInfo, ExportCbbCallback callback)
{
    Buf b = start("nCancelMediaTranscodingExp");
    add_str(&b, "cancelMediaTranscodingInfo", cancelMediaTranscodingInfo);
    return finish(&b, 0, callback);
}

int nCheckSplitVideoMediaInfo(const char *filePath, ExportCbbCallback callback)
{
    Buf b = start("nCheckSplitVideoMediaInfo");
    add_str(&b, "filePath", filePath);
    int code = add_size(&b, "file", filePath);
    return finish(&b, code, callback);
}

int nCalcSplitVideoInfoExp(const char *splitInfo, ExportCbbCallback callback)
{
    Buf b = start("nCalcSplitVideoInfoExp");
    add_str(&b, "splitInfo", splitInfo);
    return finish(&b, 0, callback);
}

int nSplitVideoByInfoExp(const char *inputPath, const char *outputDir, const char *splitInfo, ExportCbbCallback callback)
{
    Buf b = start("nSplitVideoByInfoExp");
    add_str(&b, "inputPath", inputPath);
    int code = add_size(&b, "input", inputPath);
    add_str(&b, "outputDir", outputDir);
    add_str(&b, "splitInfo", splitInfo);
    return finish(&b, code, callback);
}

int nMergeVideosByInfoExp(const char *segments, const char *outputPath, ExportCbbCallback callback)
{
    Buf b = start("nMergeVideosByInfoExp");
    add_str(&b, "segments", segments);
    add_str(&b, "outputPath", outputPath);
    return finish(&b, 0, callback);
}
