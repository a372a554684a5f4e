/*
 * Serves files from one folder over HTTP on the loopback address. The constructor starts the
 * listener and a background thread that runs Listen. Listen blocks in GetContext and handles one
 * request at a time through Process, which maps the URL path onto a file under the root. Stop ends
 * the listener; the pending GetContext then throws, and the loop exits because IsListening is
 * false.
 */
using System.IO;
using System.Net;
using System.Threading;

namespace GarsaTec
{
    /// <summary>
    /// Serves the files of one folder on http://127.0.0.1:port/ until Stop.
    /// </summary>
    class SimpleHTTPServer
    {
        private readonly string rootDirectory;
        private readonly HttpListener listener = new HttpListener();

        public SimpleHTTPServer(string path, int port)
        {
            rootDirectory = path;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var thread = new Thread(Listen);
            // A background thread does not keep the process alive after the form closes.
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                try
                {
                    // Requests are served one after another on this single thread, so a slow
                    // client delays the next request.
                    Process(listener.GetContext());
                }
                catch (HttpListenerException)
                {
                }
                catch (IOException)
                {
                }
                catch (System.ObjectDisposedException)
                {
                }
            }
        }

        private void Process(HttpListenerContext context)
        {
            // AbsolutePath leaves out the query string (?ver=)
            string file = Path.Combine(rootDirectory, context.Request.Url.AbsolutePath.TrimStart('/'));
            // For example, "/launcher.js" maps to root/launcher.js. "/" maps to the root folder
            // itself, which File.Exists rejects, so the answer is 404.
            if (File.Exists(file))
            {
                switch (Path.GetExtension(file))
                {
                    case ".js":
                        context.Response.ContentType = "application/javascript";
                        break;
                    case ".css":
                        context.Response.ContentType = "text/css";
                        break;
                    // Any other extension, or none as for "login", is sent as UTF-8 HTML.
                    default:
                        context.Response.ContentType = "text/html; charset=utf-8";
                        break;
                }
                byte[] content = File.ReadAllBytes(file);
                context.Response.ContentLength64 = content.Length;
                context.Response.OutputStream.Write(content, 0, content.Length);
            }
            else
            {
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
            }
            // Closing the stream completes the response, including a 404 sent with an empty body.
            context.Response.OutputStream.Close();
        }
    }
}
