// Stand-in for the software update server (HTTP), not the real one: serves one product's version file and its download on loopback.
using System;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    /// <summary>
    /// Listens on http://localhost:port/. GET /versions.xml answers
    /// &lt;Products&gt;&lt;Product Name="product" Version="version" File="product_version.zip"/&gt;&lt;/Products&gt;;
    /// GET /product_version.zip answers the download (made up bytes, large enough to show progress);
    /// anything else is 404.
    /// </summary>
    public class UpdateServerHost : IDisposable
    {
        public const string VersionFile = "versions.xml";

        private readonly HttpListener listener = new HttpListener();
        private readonly string product, version;

        public UpdateServerHost(string product, string version, int port)
        {
            this.product = product;
            this.version = version;
            Url = "http://localhost:" + port + "/";
            listener.Prefixes.Add(Url);
        }

        /// <summary>The server's address; the version file is Url + VersionFile.</summary>
        public string Url { get; }

        public string DownloadFile => product + "_" + version + ".zip";

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (listener.IsListening)
                listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        /// <summary>The download's bytes: a text naming product and version, repeated to 1 MB.</summary>
        public byte[] Download()
        {
            byte[] line = Encoding.ASCII.GetBytes(product + " " + version + " installer\n");
            byte[] data = new byte[1 << 20];
            for (int i = 0; i < data.Length; i++)
                data[i] = line[i % line.Length];
            return data;
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }
            catch (Exception) { } // the listener was stopped
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                byte[] body;
                if (path == VersionFile)
                {
                    body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Products>\n  <Product Name=\"" +
                        SecurityElement.Escape(product) + "\" Version=\"" + SecurityElement.Escape(version) + "\" File=\"" +
                        SecurityElement.Escape(DownloadFile) + "\" />\n</Products>\n");
                    context.Response.ContentType = "application/xml";
                }
                else if (path == DownloadFile)
                {
                    body = Download();
                    context.Response.ContentType = "application/octet-stream";
                }
                else
                {
                    body = Encoding.UTF8.GetBytes("not found");
                    context.Response.StatusCode = 404;
                }
                Console.WriteLine(context.Request.HttpMethod + " /" + path + " -> " + context.Response.StatusCode);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception) { } // the client went away
        }
    }
}
