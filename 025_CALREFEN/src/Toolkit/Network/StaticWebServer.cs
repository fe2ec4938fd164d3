/*
 * Serves files from one directory over HttpListener. OnInit registers a single wildcard-host
 * prefix and starts an asynchronous accept chain, where each OnRequest call re-arms the next
 * accept before handling its own request. A request path is decoded and resolved against the
 * directory, and a path outside it gets 403. Directories fall back to the index file and missing
 * files give 404. GET responses carry the whole file with a MIME type from GetMimeMapping.
 * OnDeinit stops the listener, which ends the chain.
 */
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace CALREFEN.Toolkit.Network
{
    /// <summary>
    /// Simple HttpListener-based web server that serves content from a specified directory on the file system
    /// </summary>
    public class StaticWebServer : InitializableBase
    {
        /// <summary>
        /// Keys are extensions without the dot, compared case-insensitively, and they take
        /// precedence over System.Web.MimeMapping.
        /// </summary>
        private static readonly Dictionary<string, string> MimeMappingOverrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "svg", "image/svg+xml" }
        };

        private const int DefaultPort = 80;
        private const string DefaultIndex = "index.html";
        private const string DefaultRoute = "/";
        private const string PrefixFormat = "http://+:{0}{1}";
        private readonly string _uri;
        private readonly string _directory;
        private readonly string _indexFile;
        private HttpListener _listener;

        /// <summary>
        /// Constructs a new instance of this class
        /// </summary>
        /// <param name="directory">Directory from which to serve files from</param>
        /// <param name="port">Port to listen on (default: 80)</param>
        /// <param name="route">Route to listen on (default: /)</param>
        /// <param name="indexFile">File name that will be served when requesting the root directory (default: index.html)</param>
        public StaticWebServer(string directory, int port = DefaultPort, string route = DefaultRoute, string indexFile = DefaultIndex)
        {
            _directory = directory;
            _uri = string.Format(PrefixFormat, port, route);
            _indexFile = indexFile;
        }

        /// <inheritdoc />
        protected override bool OnInit()
        {
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add(_uri);
                _listener.Start();
                // Only one accept is started here; OnRequest keeps the chain going.
                _listener.BeginGetContext(OnRequest, null);
                return true;
            }
            catch(Exception e)
            {
                Logger.Error(e);
                return false;
            }
        }

        /// <inheritdoc />
        protected override void OnDeinit()
        {
            _listener.Stop();
        }

        private void OnRequest(IAsyncResult result)
        {
            // Once OnDeinit has stopped the listener, returning here ends the chain without
            // calling EndGetContext.
            if (!_listener.IsListening)
                return;

            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return;
            }
            finally
            {
                // Re-arming in finally keeps the server accepting even when EndGetContext fails,
                // and lets the next request be accepted while this one is served.
                _listener.BeginGetContext(OnRequest, null);
            }
            var request = context.Request;
            var response = context.Response;

            try
            {
                // Trimming and then decoding turns "/docs/my%20file.txt" into "docs/my file.txt"
                // before it is combined with the directory.
                var relativePath = request.Url.AbsolutePath.TrimStart('/');
                relativePath = HttpUtility.UrlDecode(relativePath, Encoding.UTF8);
                // GetFullPath resolves ".." segments, and a rooted decoded path replaces the
                // directory inside Path.Combine; the check below covers both cases.
                var absolutePath = Path.GetFullPath(Path.Combine(_directory, relativePath));
                var rootPath = Path.GetFullPath(_directory).TrimEnd(Path.DirectorySeparatorChar);
                if (absolutePath != rootPath && !absolutePath.StartsWith(rootPath + Path.DirectorySeparatorChar))
                {
                    response.StatusCode = (int)HttpStatusCode.Forbidden;
                    return;
                }

                // A directory, the root included, is served through its index file, and a missing
                // index file gives 404.
                if (Directory.Exists(absolutePath))
                    absolutePath = Path.Combine(absolutePath, _indexFile);

                if (!File.Exists(absolutePath))
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                // Any method other than GET on an existing file gets the default status and an
                // empty body.
                if (request.HttpMethod == "GET")
                {
                    response.ContentType = GetMimeMapping(absolutePath);
                    // The whole file is read into memory and sent with an explicit length.
                    var fileBytes = File.ReadAllBytes(absolutePath);
                    response.ContentLength64 = fileBytes.Length;
                    response.OutputStream.Write(fileBytes, 0, fileBytes.Length);

                }


            }
            catch (Exception e)
            {
                Logger.Error(e);
                // Setting the status throws InvalidOperationException once headers have been sent,
                // for example after a partial write, so that case is ignored.
                try
                {
                    response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                catch (InvalidOperationException)
                {
                }
                return;
            }
            finally
            {
                // Closing the output stream completes the response, so this also runs for the 403
                // and 404 returns.
                response.OutputStream.Close();
            }
        }

        /// <summary>
        /// Files without an extension get application/octet-stream. Otherwise the override table is
        /// checked first: ".SVG" becomes "SVG" and matches case-insensitively; anything else falls
        /// back to MimeMapping.
        /// </summary>
        private static string GetMimeMapping(string filePath)
        {
            var extension = Path.GetExtension(filePath);

            if (string.IsNullOrEmpty(extension))
                return "application/octet-stream";

            extension = extension.Replace(".", "");

            if(MimeMappingOverrides.ContainsKey(extension))
                return MimeMappingOverrides[extension];

            return MimeMapping.GetMimeMapping(filePath);
        }
    }
}
