/*
 * Serves files from one directory over HTTP with HttpListener, keeping one asynchronous accept
 * pending at a time. Each request path is URL-decoded and resolved under the root. A path that
 * leaves the root is refused with 403, and a directory is mapped to its index file. A GET is
 * answered with the file and its MIME type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using MimeMapping;
using CALREFEN.Common;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Network
{
    public class StaticWebServer : InitializableBase
    {
        private const int DefaultPort = 80;
        private const string DefaultIndex = "index.html";
        private const string DefaultRoute = "/";

        /// <summary>
        /// HttpListener rejects prefixes whose route does not end with a slash, so the route
        /// argument must keep one.
        /// </summary>
        private const string PrefixFormat = "http://+:{0}{1}";

        /// <summary>
        /// Extensions listed here take precedence over the MimeMapping lookup, and the comparer
        /// lets SVG match svg.
        /// </summary>
        private static readonly Dictionary<string, string> MimeMappingOverrides =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "svg", "image/svg+xml" } };

        private readonly string _uri;
        private readonly string _directory;
        private readonly string _indexFile;
        private HttpListener _listener;

        public StaticWebServer(string directory, int port = DefaultPort, string route = DefaultRoute, string indexFile = DefaultIndex)
        {
            _directory = directory;
            _uri = string.Format(PrefixFormat, port, route);
            _indexFile = indexFile;
        }

        protected override bool OnInit()
        {
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add(_uri);
                _listener.Start();

                _listener.BeginGetContext(OnRequest, null);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        protected override void OnDeinit()
        {
            _listener.Stop();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerResponse response = null;

            try
            {
                // Once the listener is stopped, a callback returns here without queuing another
                // accept, which ends the loop.
                if (!_listener.IsListening)
                {
                    return;
                }

                HttpListenerContext context;
                try
                {
                    context = _listener.EndGetContext(result);
                }
                finally
                {
                    // The next accept is queued in finally so that a failed EndGetContext does not
                    // stop the server from taking requests.
                    _listener.BeginGetContext(OnRequest, null);
                }

                var request = context.Request;
                response = context.Response;

                var requestUrl = request.Url.AbsolutePath.TrimStart('/');
                // Decoding happens after the leading slash is trimmed, so Combine treats the path
                // as relative. An encoded ".." segment becomes ".." here and is then caught by the
                // root check.
                requestUrl = HttpUtility.UrlDecode(requestUrl, Encoding.UTF8);

                var filePath = Path.GetFullPath(Path.Combine(_directory, requestUrl));

                if (requestUrl.Contains("rpc"))
                {
                    Logger.Information("Webserver", "Request: '" + requestUrl + "', Delivered file: '" + filePath + "'",
                        true);
                }

                // With directory web and request ../secret.txt, the full path lands beside web
                // rather than inside it, fails both tests and gets 403. Appending the separator
                // stops a sibling such as web2 from passing the prefix test.
                var rootPath = Path.GetFullPath(_directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (filePath != rootPath && !filePath.StartsWith(rootPath + Path.DirectorySeparatorChar))
                {
                    response.StatusCode = (int)HttpStatusCode.Forbidden;
                    return;
                }

                // A directory, including the root itself, is answered with its index file.
                if (Directory.Exists(filePath))
                {
                    filePath = Path.Combine(filePath, _indexFile);
                }

                if (!CalrefenFile.Exists(filePath))
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                // A non-GET request for an existing file gets the default status and an empty
                // body.
                if (request.HttpMethod == "GET")
                {
                    response.ContentType = GetMimeMapping(filePath);

                    var buffer = CalrefenFile.ReadAllBytes(filePath);
                    response.ContentLength64 = buffer.Length;
                    response.OutputStream.Write(buffer, 0, buffer.Length);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                if (response != null)
                {
                    // Setting the status throws InvalidOperationException once headers have been
                    // sent, and that exception is ignored.
                    try
                    {
                        response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
            finally
            {
                // Closing the output stream sends the response, so every path that obtained a
                // response, including the early 403 and 404 returns, completes it here.
                response?.OutputStream.Close();
            }
        }

        private static string GetMimeMapping(string filePath)
        {
            var extension = Path.GetExtension(filePath);

            if (string.IsNullOrEmpty(extension))
            {
                return "application/octet-stream";
            }

            // GetExtension returns the leading dot, so ".svg" becomes "svg" for the override
            // lookup, while MimeUtility still receives the full path.
            extension = extension.Replace(".", string.Empty);

            if (MimeMappingOverrides.ContainsKey(extension))
            {
                return MimeMappingOverrides[extension];
            }

            return MimeUtility.GetMimeMapping(filePath);
        }
    }
}
