/*
 * Executes download tasks by parsing the JSON task content, asking the server for the file length,
 * then polling a background transfer every 500 ms to report progress and watch for cancellation.
 * Every final outcome goes through the local Finish function, so the cancel path, the normal end
 * and the exception handler together still produce exactly one terminal report.
 */
using System.IO;
using System.Net.Http;
using Brireria.Base.Log;
using Brireria.Base.Network.CloudHttp;
using Brireria.Base.Utils.Helper;

namespace Brireria.Core.TaskCenter.Executors
{
    /// <summary>
    /// TaskContent of a download task (JSON): the URL and the file to write.
    /// </summary>
    public class DownloadTaskContent
    {
        public string Url { get; set; } = "";
        public string FilePath { get; set; } = "";
    }

    /// <summary>
    /// Runs TaskType.Download: downloads into a temporary file beside the target with
    /// HttpClientbase.DownLoadFile and moves it into place on success. Progress is the share of the
    /// length the server announces. A cancel ends the task at once; the transfer, which cannot be
    /// stopped, finishes in the background and its file is deleted.
    /// </summary>
    public class DownloadTaskExecutor : ITaskExecutor
    {
        private readonly HttpClientbase _httpClient = new HttpClientbase();

        public async Task ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus, int, string)> onUpdate)
        {
            // Finish sets finished atomically; progress holds the last reported percentage, so a
            // failure reports how far the download got.
            int finished = 0;
            int progress = 0;
            // The final state is reported exactly once, whatever path gets there first.
            void Finish(CustomTaskStatus status, string failedReason)
            {
                if (Interlocked.Exchange(ref finished, 1) == 0)
                {
                    onUpdate((status, status == CustomTaskStatus.Completed ? 100 : progress, failedReason));
                }
            }
            string cancelReason = ResourceDictionaryManager.GetResource("TaskCenter_Failed_PublishCancel");
            string failedReason = ResourceDictionaryManager.GetResource("TaskCenter_Failed_Download", "Download failed");
            try
            {
                var token = task.CancellationToken;
                var content = iJsonConvert.DeserializeObject<DownloadTaskContent>(task.TaskContent);
                // A missing content, URL or path fails at once, before any file is touched.
                if (content == null || string.IsNullOrEmpty(content.Url) || string.IsNullOrEmpty(content.FilePath))
                {
                    NLogHelper.LogError(LogModuleType.DownloadCenter, $"Download task {task.TaskId} has no URL or file: {task.TaskContent}");
                    Finish(CustomTaskStatus.Failed, failedReason);
                    return;
                }
                if (token.IsCancellationRequested)
                {
                    Finish(CustomTaskStatus.Failed, cancelReason);
                    return;
                }

                // GetFullPath resolves a relative path against the current directory, so the
                // temporary file and the final move use one absolute location.
                string filePath = Path.GetFullPath(content.FilePath);
                string tempPath = filePath + ".download";
                // The directory must exist before File.Delete runs, because File.Delete throws
                // when the folder is missing. Deleting the temporary file then clears anything
                // left over from an earlier run.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
                File.Delete(tempPath);
                long? totalLength = await GetContentLengthAsync(content.Url, token);
                var download = Task.Run(() => _httpClient.DownLoadFile(tempPath, content.Url));
                // Task.WhenAny does not throw when the delay is cancelled; the cancelled delay
                // simply completes first, so a cancel is seen on the next pass without waiting out
                // the 500 ms.
                while (await Task.WhenAny(download, Task.Delay(500, token)) != download)
                {
                    if (token.IsCancellationRequested)
                    {
                        NLogHelper.LogInfo(LogModuleType.DownloadCenter, $"Download task {task.TaskId} cancelled");
                        Finish(CustomTaskStatus.Failed, cancelReason);
                        // The transfer keeps running, and its temporary file is removed only once
                        // it ends, whatever its result.
                        _ = download.ContinueWith(_ => File.Delete(tempPath));
                        return;
                    }
                    // With no announced length (null or 0), no Running updates are sent. For
                    // example, 1,500,000 of 2,000,000 bytes gives 75, and the cap at 99 keeps 100
                    // for completion.
                    if (totalLength > 0 && File.Exists(tempPath))
                    {
                        int current = (int)Math.Min(99, new FileInfo(tempPath).Length * 100 / totalLength.Value);
                        if (current != progress)
                        {
                            progress = current;
                            onUpdate((CustomTaskStatus.Running, progress, ""));
                        }
                    }
                }

                if (!await download)
                {
                    NLogHelper.LogError(LogModuleType.DownloadCenter, $"Download task {task.TaskId} failed: {content.Url}");
                    Finish(CustomTaskStatus.Failed, failedReason);
                }
                else if (token.IsCancellationRequested)
                {
                    // A cancel that arrives after the transfer ended still discards the downloaded
                    // file.
                    File.Delete(tempPath);
                    Finish(CustomTaskStatus.Failed, cancelReason);
                }
                else
                {
                    // Overwrite is allowed, so an existing file at the target is replaced only
                    // after a full download.
                    File.Move(tempPath, filePath, true);
                    Finish(CustomTaskStatus.Completed, "");
                }
            }
            catch (Exception ex)
            {
                // Bad JSON, IO errors and failed moves all end here; if Finish already ran, no
                // second state is reported.
                NLogHelper.LogError(LogModuleType.DownloadCenter, $"Download task {task.TaskId} failed", ex);
                Finish(CustomTaskStatus.Failed, failedReason);
            }
        }

        /// <summary>
        /// The length the server announces for the URL, or null when it gives none.
        /// </summary>
        private static async Task<long?> GetContentLengthAsync(string url, CancellationToken token)
        {
            // A failure, timeout or cancellation of the HEAD request, or any non-success status,
            // gives null.
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                using var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url), token);
                return response.IsSuccessStatusCode ? response.Content.Headers.ContentLength : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
