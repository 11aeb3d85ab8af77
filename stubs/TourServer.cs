// Stand-in for the maker's tour server (not rebuilt here): a loopback HTTP server over a folder. The API calls
// are answered from JSON files chosen by the call's name and its estate_id or id
// (api-novus/portfolio.getTours?estate_id=7 -> api-novus/portfolio.getTours/7.json, a call without either ->
// api-novus/portfolio.getEstates.json); other paths are served as files with the query cut; 404 when missing.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public sealed class TourServer : IDisposable
    {
        private static readonly string[] apiCalls = { "portfolio.getEstates", "estates.getList", "portfolio.getTours", "tours.getList", "tours.getMeta" };
        private readonly HttpListener listener = new HttpListener();
        private readonly string root;

        /// <summary>The address to point RemotePath at, on 127.0.0.1.</summary>
        public string Url { get; }

        /// <summary>Every path and query asked for, in order.</summary>
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

        public TourServer(string folder)
        {
            root = Path.GetFullPath(folder);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "TourServer" }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception) { context.Response.Abort(); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Requests.Enqueue(context.Request.Url.PathAndQuery);
            var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            if (apiCalls.Contains(Path.GetFileName(path)))
            {
                var key = context.Request.QueryString["estate_id"] ?? context.Request.QueryString["id"];
                path = key == null ? path + ".json" : path + "/" + key + ".json";
            }
            var file = Path.GetFullPath(Path.Combine(root, path));
            var response = context.Response;
            if (file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file))
            {
                var bytes = File.ReadAllBytes(file);
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            else response.StatusCode = 404;
            response.Close();
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); }
            catch (ObjectDisposedException) { }
        }
    }
}
