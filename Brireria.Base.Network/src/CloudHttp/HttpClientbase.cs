/*
 * Blocking HTTP helpers on HttpWebRequest. GetHttpResponse reads a GET body as UTF-8 text with up
 * to three attempts, and DownLoadFile streams a URL into a local file. Both install
 * CheckCertificate as the process-wide certificate check before requesting. Both report failure by
 * return value, null or false, rather than by exception. Each method keeps its request, response
 * and streams in locals so the catch block can release whatever was opened before the failure.
 */
namespace Brireria.Base.Network.CloudHttp;

using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

public class HttpClientbase
{

    /// <summary>
    /// 请求列表数据
    /// </summary>
    /// <param name="url">Url（添加参数）</param>   
    /// <returns></returns>
    public string GetHttpResponse(string url)
    {
        // Declared outside the retry loop so the inner catch can release the objects of a failed
        // attempt.
        HttpWebRequest httpWebRequest = null;
        WebResponse webResponse = null;
        StreamReader streamReader = null;

        try
        {
            // Counts failed attempts. Three exceptions in a row give failureCount 1, 2, 3, and the
            // loop ends with null. A success on the second attempt returns at once.
            int failureCount = 0;
            do
            {
                try
                {
                    // The process-wide callback is replaced on every attempt, which affects all
                    // HTTP calls in the process.
                    ServicePointManager.ServerCertificateValidationCallback = CheckCertificate;//添加对SSL处理的方法 
                    // SystemDefault lets the operating system choose the TLS version.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                    httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                    httpWebRequest.Method = "GET";
                    webResponse = httpWebRequest.GetResponse();
                    // The body is decoded as UTF-8 whatever charset the response declares.
                    streamReader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8);
                    string responseData = streamReader.ReadToEnd();
                    // Abort after a full read only releases the connection, because the data is
                    // already in hand.
                    httpWebRequest.Abort();
                    webResponse.Close();
                    streamReader.Close();
                    streamReader.Dispose();

                    return responseData;
                }
                catch (Exception)
                {
                    // Any failure counts as one attempt; after three failures null is returned.
                    ++failureCount;

                    if (httpWebRequest != null)
                    {
                        httpWebRequest.Abort();
                    }
                    if (webResponse != null)
                    {
                        webResponse.Close();
                    }
                    if (streamReader != null)
                    {
                        streamReader.Close();
                    }
                }
            } while (failureCount < 3);

            return null;
        }
        catch (Exception)
        {
            // This catch handles what escapes the inner catch, such as an exception thrown while
            // releasing a failed attempt.
            if (httpWebRequest != null)
            {
                httpWebRequest.Abort();
            }
            if (webResponse != null)
            {
                webResponse.Close();
            }
            if (streamReader != null)
            {
                streamReader.Close();
            }
            return null;
        }
    }
    /// <summary>
    /// 下载文件
    /// </summary>
    /// <param name="fileName">下载到的文件</param>
    /// <param name="httpUrl">Url</param>
    /// <returns></returns>
    public bool DownLoadFile(string fileName, string httpUrl)
    {
        HttpWebRequest httpWebRequest = null;
        FileStream fileStream = null;
        Stream httpStream = null;
        HttpWebResponse httpWebResponse = null;

        try
        {
            // The as cast gives null for a non-HTTP URL, and setting Timeout then throws into the
            // catch.
            httpWebRequest = WebRequest.Create(httpUrl) as HttpWebRequest;
            // 10000 ms applies to getting the response, not to each read of the stream.
            httpWebRequest.Timeout = 10000;
            // Set after the request is created but before GetResponse, which is when the
            // certificate is checked.
            ServicePointManager.ServerCertificateValidationCallback = CheckCertificate;//添加对SSL处理的方法 

            httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
            httpStream = httpWebResponse.GetResponseStream();
            // FileMode.Create truncates an existing file. FileShare.ReadWrite lets others open it
            // while the download runs.
            fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

            // Copies in chunks of at most 2048 bytes until Read returns 0, which marks the end of
            // the body. A 5000-byte body could take reads of 2048, 2048 and 904.
            int buffSize = 2048;
            int readLength;
            Byte[] buffContent = new Byte[buffSize];
            readLength = httpStream.Read(buffContent, 0, buffSize);
            while (readLength > 0)
            {
                fileStream.Write(buffContent, 0, readLength);
                readLength = httpStream.Read(buffContent, 0, buffSize);
            }

            httpStream.Close();
            // Each object is set to null once released, so the catch block does not close it again
            // if a later step throws.
            httpStream = null;

            fileStream.Close();
            fileStream = null;

            httpWebResponse.Close();
            httpWebResponse = null;

            httpWebRequest.Abort();
            httpWebRequest = null;
            return true;
        }
        catch (Exception)
        {
            if (httpStream != null)
            {
                httpStream.Close();
            }
            if (fileStream != null)
            {
                fileStream.Close();
            }
            if (httpWebResponse != null)
            {
                httpWebResponse.Close();
            }
            if (httpWebRequest != null)
            {
                httpWebRequest.Abort();
            }

            // On any failure the target file is deleted, even if it existed before the call.
            if (System.IO.File.Exists(fileName))
            {
                System.IO.File.Delete(fileName);
            }
            return false;
        }
    }

    /// <summary>
    /// 证书
    /// </summary>
    private bool CheckCertificate(object sender, X509Certificate certificate,
    X509Chain chain, SslPolicyErrors errors)
    {
        // Only certificates with no policy errors pass.
        return errors == SslPolicyErrors.None;
    }
}
