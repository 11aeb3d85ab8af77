// Stand-in for UnityEngine.Networking and WWW (the engine can't be had here): file:/// paths are read from
// disk, http(s) through HttpClient; a request is done only on a later frame than it was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;
        public override bool isDone => request.isDone;
    }

    public sealed class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private int sentFrame;
        private Task<HttpResponseMessage> pending;
        private bool finished;

        public string url { get; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        private UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            sentFrame = Time.frameCount;
            if (url.StartsWith("file:///"))
            {
                // The path after file:// keeps its leading slash: file:///a/b is the absolute /a/b.
                var path = url.Substring("file://".Length);
                if (File.Exists(path))
                {
                    downloadHandler.data = File.ReadAllBytes(path);
                    responseCode = 200;
                }
                else Fail("Cannot connect to destination host");
                finished = true;
            }
            else if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                var message = new HttpRequestMessage(HttpMethod.Get, url);
                foreach (var h in headers) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                pending = client.SendAsync(message);
            }
            else
            {
                Fail("Cannot resolve destination host");
                finished = true;
            }
            return new UnityWebRequestAsyncOperation { request = this };
        }

        public bool isDone
        {
            get
            {
                if (Time.frameCount <= sentFrame) return false;
                if (!finished && pending != null && pending.IsCompleted) Complete();
                return finished;
            }
        }

        private void Complete()
        {
            finished = true;
            if (pending.IsFaulted || pending.IsCanceled)
            {
                Fail(pending.Exception?.GetBaseException().Message ?? "Request aborted");
                return;
            }
            var response = pending.Result;
            responseCode = (long)response.StatusCode;
            downloadHandler.data = response.Content.ReadAsByteArrayAsync().Result;
            if (responseCode >= 400)
            {
                isHttpError = true;
                error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            }
        }

        private void Fail(string message)
        {
            isNetworkError = true;
            error = message;
        }

        /// <summary>
        /// Nothing is aborted or released here, so an HttpClient send that has already started
        /// keeps running; Unity's Dispose aborts an unfinished request and frees it.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    /// <summary>The legacy download object, over UnityWebRequest.</summary>
    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly Networking.UnityWebRequest request;

        public WWW(string url)
        {
            request = Networking.UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public bool isDone => request.isDone;
        public override bool keepWaiting => !isDone;
        public void Dispose() => request.Dispose();
    }
}
