/*
 * Checks HttpClientbase against a local HttpListener that answers every GET with a fixed status
 * and body. A UTF-8 body comes back as text. A failing server gets three tries and then a null. A
 * download either replaces the target file or removes it.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Brireria.Base.Network.CloudHttp;

namespace Brireria.Tests;

public class HttpClientbaseTests
{
    private readonly HttpClientbase _client = new();
    private int _hits;

    /// <summary>
    /// A plain-http server on a free loopback port answering every GET with the status and body; gives its URL.
    /// </summary>
    private string Serve(HttpStatusCode status, byte[] body)
    {
        // Port 0 lets the OS pick a free port; the probe is stopped so that HttpListener can claim
        // it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                // Incremented atomically because the listener loop runs on a pool thread while the
                // test reads _hits.
                Interlocked.Increment(ref _hits);
                context.Response.StatusCode = (int)status;
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });
        return url + "file";
    }

    [Fact]
    public void GetHttpResponse_ReturnsBodyOrNullAfterThreeTries()
    {
        Assert.Equal("Grüße ✓", _client.GetHttpResponse(Serve(HttpStatusCode.OK, Encoding.UTF8.GetBytes("Grüße ✓"))));

        _hits = 0;
        Assert.Null(_client.GetHttpResponse(Serve(HttpStatusCode.InternalServerError, [])));
        Assert.Equal(3, _hits);
    }

    [Fact]
    public void DownLoadFile_WritesWholeFileOrLeavesNone()
    {
        string path = Path.Combine(TestRoot.Path, "download.bin");
        // The existing file is twice the size of the body, so any leftover bytes would show if the
        // download did not fully replace it.
        File.WriteAllBytes(path, new byte[20000]);
        var body = new byte[10000];
        Random.Shared.NextBytes(body);

        Assert.True(_client.DownLoadFile(path, Serve(HttpStatusCode.OK, body)));
        Assert.Equal(body, File.ReadAllBytes(path));

        Assert.False(_client.DownLoadFile(path, Serve(HttpStatusCode.NotFound, [])));
        Assert.False(File.Exists(path));
    }
}
