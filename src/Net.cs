/*
 * Downloads over HTTP with HttpWebRequest. HttpContent sends an optional form-encoded body. It
 * then returns an HTML or JSON reply as a string, or saves any other reply to a file in the
 * current directory and returns that file opened as a stream, so callers must test the returned
 * object's type. HttpDownloadToFile copies a reply into a named file and reports success as a
 * bool. It turns exceptions into false, and for some socket failures it first starts a Windows
 * repair or settings tool and waits for it to exit.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Net.Sockets;
using System.Configuration;

namespace SoftwareDownload
{
    /// <summary>
    /// 网络功能基础类
    /// </summary>
    public static class Net
    {
        /// <summary>
        /// 以POST和GET方式网站发送数据,并返回回复
        /// </summary>
        /// <param name="uri">网站字符串</param>
        /// <param name="method">POST/GET</param>
        /// <param name="contentString">发送字符串(如果为空则不发送)</param>
        /// <param name="encoding">发送和读取的编码,如果为空则发送使用ASCII编码,读取使用网站定义的编码,如果网站未做定义,使用UTF8编码</param>
        /// <returns></returns>
        public static object HttpContent(string uri, string method = "GET", string contentString = null, Encoding encoding = null)
        {
            // Holds either the reply text or the saved file's name; the object return type lets
            // one method hand back either a string or a FileStream.
            object result = null;

            // GetResponse below throws WebException for error statuses and failed connections, and
            // this method catches nothing, so those exceptions reach the caller.
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            httpWebRequest.Method = method;

            byte[] bytes;
            // A null, empty or white-space body sends nothing and leaves ContentLength unset,
            // which is how plain GET calls go through.
            if (!string.IsNullOrWhiteSpace(contentString))
            {
                // With no encoding the body is ASCII, so non-ASCII characters become '?'; callers
                // posting such text must pass an encoding.
                bytes = encoding == null ? Encoding.ASCII.GetBytes(contentString) : encoding.GetBytes(contentString);
                // ContentLength must be set before GetRequestStream is called, and it is the byte
                // count, not the string length.
                httpWebRequest.ContentLength = bytes.Length;
                using (var Stream = httpWebRequest.GetRequestStream())
                {
                    Stream.Write(bytes, 0, bytes.Length);
                    Stream.Close();
                }
            }

            // Disposed however the branch below ends, so a failed read or save does not hold the connection.
            using (HttpWebResponse HttpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            if (HttpWebResponse.ContentType.Contains("text/html") || HttpWebResponse.ContentType.Contains("application/json"))
            {
                // The caller's encoding wins, then the reply's charset, then StreamReader's
                // default of UTF-8 with byte-order-mark detection.
                if (encoding == null)
                {
                    if (string.IsNullOrEmpty(HttpWebResponse.CharacterSet))
                    {
                        using (var reader = new StreamReader(HttpWebResponse.GetResponseStream()))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                    else
                    {
                        // Encoding.GetEncoding throws for a charset name the runtime does not
                        // know, and that exception leaves this method.
                        using (var reader = new StreamReader(HttpWebResponse.GetResponseStream(), Encoding.GetEncoding(HttpWebResponse.CharacterSet)))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
                else
                {
                    using (var reader = new StreamReader(HttpWebResponse.GetResponseStream(), encoding))
                    {
                        result = reader.ReadToEnd();
                    }
                }

                HttpWebResponse.Close();
                return result;
            }
            else
            {
                // The file name is the last path segment of the URI, without its query string or a
                // trailing '/', and is written to the current directory, replacing any file of that name.
                result = Path.GetFileName(uri.Split('?')[0].TrimEnd('/'));
                // FileMode.Create truncates an existing file, and FileShare.Read lets other
                // readers open it while the download is written.
                using (var fileStream = new FileStream((string)result, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    using (var stream = HttpWebResponse.GetResponseStream())
                    {
                        var ContentChunk = 0;
                        // Copies in 256 KiB chunks, writing only the ContentChunk bytes each Read
                        // returned, since the last chunk is usually shorter.
                        bytes = new byte[256 * 1024];
                        while ((ContentChunk = stream.Read(bytes, 0, bytes.Length)) > 0)
                        {
                            fileStream.Write(bytes, 0, ContentChunk);
                        }
                    }
                }
                HttpWebResponse.Close();
                // The writer was disposed above, so the file can be opened again here. The caller
                // owns the returned FileStream and must close it, and the saved file stays on
                // disk.
                return File.Open((string)result, FileMode.Open);
            }
        }

        /// <summary>
        /// 通过HTTP方式下载文件
        /// </summary>
        /// <param name="url">url路径</param>
        /// <param name="fileName">文件名</param>
        /// <param name="fileMode">方式,其中Create为创建,Append为附加</param>
        /// <returns></returns>
        public static bool HttpDownloadToFile(string url, string fileName, FileMode fileMode)
        {
            try
            {
                // The file is opened before the request, so with FileMode.Create an existing file
                // is truncated even if the download then fails; Append writes after its current
                // end.
                using (var fileStream = new FileStream(fileName, fileMode))
                {
                    var webRequest = (HttpWebRequest)WebRequest.Create(url);
                    using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                    {
                        // Only an explicit zero length fails here; a reply without a length header
                        // reports -1 and is still copied.
                        if (webResponse.ContentLength == 0) return false;
                        webResponse.GetResponseStream().CopyTo(fileStream);
                    }
                }
                // Reached only after both usings have closed, so true means the data was written
                // out to the file.
                return true;
            }
            catch (SocketException)
            {
                // Resets the Winsock catalog through netsh and blocks until it exits; the download
                // is not retried.
                Process cmd = Process.Start(new ProcessStartInfo("cmd.exe", @"/C netsh winsock reset") { WindowStyle = ProcessWindowStyle.Minimized });
                cmd.WaitForExit();

                return false;
            }
            catch (ConfigurationErrorsException)
            {
                // Runs the same reset when a configuration error surfaces during the download.
                Process cmd = Process.Start(new ProcessStartInfo("cmd.exe", @"/C netsh winsock reset") { WindowStyle = ProcessWindowStyle.Minimized });
                cmd.WaitForExit();

                return false;
            }
            catch (WebException WebEx)
            {
                // Only a WebException wrapping a SocketException with this code opens the dialog;
                // every other WebException just returns false.
                if (WebEx.InnerException != null)
                {
                    if (WebEx.InnerException is SocketException)
                    {
                        SocketException socketException = WebEx.InnerException as SocketException;
                        if (socketException.ErrorCode == 10061) //连接被对方拒绝,因为代理服务器为其设置断开
                        {
                            // Starts rundll32 with the inetcpl.cpl connection dialog and waits
                            // until it is closed.
                            Process cmd = Process.Start(new ProcessStartInfo("rundll32.exe", @"inetcpl.cpl LaunchConnectionDialog") { WindowStyle = ProcessWindowStyle.Hidden });
                            cmd.WaitForExit(); 
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                // Every other exception, including I/O errors on the file, also yields false with
                // no detail kept.
                return false;
            }
        }
    }
}
