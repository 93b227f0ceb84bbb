/*
 * Tests the Net helper against throwaway local HTTP servers: each test builds a Server with a
 * handler lambda, calls Net, and checks the returned text, file or success flag. Server passes
 * every request to the handler on a background loop and closes the response afterwards, so
 * handlers only set status, headers and body. Files that Net writes are deleted in finally blocks,
 * so a failed assertion leaves nothing behind.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SoftwareDownload.Tests
{
    /// <summary>
    /// Net 的测试：每个测试在 127.0.0.1 的空闲端口上启动自己的 HttpListener
    /// </summary>
    public class NetTests
    {
        /// <summary>
        /// Serves requests on a loopback port until disposed; the handler runs inside the accept
        /// loop, so requests are answered one at a time.
        /// </summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string Url;

            public Server(Action<HttpListenerContext> handle)
            {
                // Binding to port 0 makes the OS choose a free port; the TcpListener is stopped
                // right away so that HttpListener can take that port under its prefix.
                var tcpListener = new TcpListener(IPAddress.Loopback, 0);
                tcpListener.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)tcpListener.LocalEndpoint).Port + "/";
                tcpListener.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                Task.Run(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        // Once Dispose closes the listener, GetContext throws and the loop ends.
                        try { context = listener.GetContext(); }
                        catch { return; }
                        handle(context);
                        // Closing here sends the reply even when a handler writes no body, as in
                        // the 404 case.
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        // Content-Length is always set: Mono's client misreads large reads of chunked replies.
        private static void Reply(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        [Fact]
        public void HttpContent_PostReturnsHtmlAsText()
        {
            using (var server = new Server(context =>
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Reply(context.Response, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(context.Request.HttpMethod + " 收到 " + body));
            }))
            {
                // The third argument goes out as the POST body, and the text/html reply comes back
                // as a string with its UTF-8 Chinese text intact.
                Assert.Equal("POST 收到 a=1&b=2", Net.HttpContent(server.Url + "form", "POST", "a=1&b=2"));
            }
        }

        [Fact]
        public void HttpContent_SavesOtherTypesAndReturnsOpenFile()
        {
            byte[] data = { 0, 1, 2, 255, 10, 13 };
            using (var server = new Server(context => Reply(context.Response, "application/octet-stream", data)))
            {
                try
                {
                    // The query string and a trailing '/' are no part of the file name.
                    foreach (string path in new[] { "files/NetTests.bin", "files/NetTests.bin?v=1", "NetTests.bin/" })
                    {
                        // For a non-text type, HttpContent returns an open FileStream named after
                        // the last path segment and placed in the current directory, as the
                        // Path.GetFullPath check shows.
                        using (var fileStream = (FileStream)Net.HttpContent(server.Url + path))
                        {
                            Assert.Equal(Path.GetFullPath("NetTests.bin"), fileStream.Name);
                            var read = new byte[16];
                            // The 16-byte buffer is larger than the 6-byte payload, so the segment
                            // that one Read fills must equal data exactly.
                            Assert.Equal(data, new ArraySegment<byte>(read, 0, fileStream.Read(read, 0, read.Length)));
                        }
                    }
                }
                finally
                {
                    // Every iteration writes to the same NetTests.bin, so one delete covers all
                    // three requests.
                    File.Delete("NetTests.bin");
                }
            }
        }

        [Fact]
        public void HttpDownloadToFile_CreatesThenAppends()
        {
            string fileName = Path.GetTempFileName();
            // Each reply body is the request path, so the file content shows the order of the
            // writes: "/one" is created, then "/two" is appended, giving "/one/two".
            using (var server = new Server(context => Reply(context.Response, "application/octet-stream", Encoding.ASCII.GetBytes(context.Request.Url.AbsolutePath))))
            {
                try
                {
                    Assert.True(Net.HttpDownloadToFile(server.Url + "one", fileName, FileMode.Create));
                    Assert.True(Net.HttpDownloadToFile(server.Url + "two", fileName, FileMode.Append));
                    Assert.Equal("/one/two", File.ReadAllText(fileName));
                    // A response left open holds the connection, and under Mono the third request then waits for it.
                    var third = Task.Run(() => Net.HttpDownloadToFile(server.Url + "three", fileName, FileMode.Append));
                    // The 15-second limit makes a hang fail the test instead of blocking the run.
                    Assert.True(third.Wait(15000) && third.Result);
                }
                finally
                {
                    File.Delete(fileName);
                }
            }
        }

        [Fact]
        public void HttpDownloadToFile_FailsOnEmptyOrMissing()
        {
            string fileName = Path.GetTempFileName();
            using (var server = new Server(context =>
            {
                // An empty 200 body and a 404 must both make HttpDownloadToFile return false.
                if (context.Request.Url.AbsolutePath == "/empty") Reply(context.Response, "application/octet-stream", new byte[0]);
                else context.Response.StatusCode = 404;
            }))
            {
                try
                {
                    // Path.GetTempFileName has already created the file, so FileMode.Create is
                    // used here on a file that exists.
                    Assert.False(Net.HttpDownloadToFile(server.Url + "empty", fileName, FileMode.Create));
                    Assert.False(Net.HttpDownloadToFile(server.Url + "missing", fileName, FileMode.Create));
                }
                finally
                {
                    File.Delete(fileName);
                }
            }
        }
    }
}
