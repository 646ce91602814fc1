// Stand-in for the Unity engine's networking (WWW, WWWForm, UnityWebRequest and its handlers): real HTTP
// through HttpClient, completed in the background and observed by coroutines on the frame loop; file://
// reads files. With UNITY_WEB_ROOT=http://127.0.0.1:PORT set, http(s)://HOST/PATH?QUERY goes to
// UNITY_WEB_ROOT/HOST/PATH?QUERY, so the code's fixed hosts reach a local server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data
        {
            get
            {
                return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            }
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<WebClient.Reply> m_Task;
        // As in the engine, a reply is seen on a later frame than the one that sent the request.
        readonly int m_Frame = Time.frameCount;

        public WWW(string url) { this.url = url; m_Task = WebClient.Send("GET", url, null, null, null, CancellationToken.None); }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            m_Task = WebClient.Send("POST", url, form.data, form.headers, null, CancellationToken.None);
        }

        public string url { get; private set; }
        public bool isDone { get { return m_Task.IsCompleted && Time.frameCount > m_Frame; } }
        public override bool keepWaiting { get { return !isDone; } }

        WebClient.Reply Reply { get { return isDone ? m_Task.Result : null; } }

        /// <summary>A transport error, or the status line of an HTTP error such as "404 Not Found".</summary>
        public string error
        {
            get
            {
                WebClient.Reply reply = Reply;
                if (reply == null) return null;
                if (reply.error != null) return reply.error;
                return reply.status >= 400 ? reply.status + " " + reply.reason : null;
            }
        }

        public byte[] bytes { get { return Reply != null && Reply.body != null ? Reply.body : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(8, 8) { name = url };
                tex.LoadImage(bytes);
                return tex;
            }
        }

        /// <summary>
        /// Empty in this stub, so a request that is still in flight keeps running; in Unity,
        /// disposing a WWW releases its underlying request.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    internal static class WebClient
    {
        internal sealed class Reply
        {
            public long status;
            public string reason;
            public byte[] body;
            public string error;
        }

        static readonly HttpClient s_Client = new HttpClient();

        internal static string Rewrite(string url)
        {
            string root = Environment.GetEnvironmentVariable("UNITY_WEB_ROOT");
            if (string.IsNullOrEmpty(root)) return url;
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            if (scheme < 0 || !url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return url;
            return root.TrimEnd('/') + "/" + url.Substring(scheme + 3);
        }

        internal static async Task<Reply> Send(string method, string url, byte[] body, Dictionary<string, string> headers,
            string contentType, CancellationToken token)
        {
            await Task.Yield();
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = Uri.UnescapeDataString(url.Substring("file://".Length));
                    if (!File.Exists(path)) return new Reply { error = "Cannot connect to destination host" };
                    return new Reply { status = 200, reason = "OK", body = File.ReadAllBytes(path) };
                }
                var request = new HttpRequestMessage(new HttpMethod(method), Rewrite(url));
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    string type = contentType;
                    if (headers != null)
                    {
                        foreach (var h in headers)
                        {
                            if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) type = h.Value;
                            else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (type != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                }
                using (HttpResponseMessage response = await s_Client.SendAsync(request, token))
                {
                    return new Reply
                    {
                        status = (long)response.StatusCode,
                        reason = response.ReasonPhrase,
                        body = await response.Content.ReadAsByteArrayAsync(token),
                    };
                }
            }
            catch (Exception)
            {
                return new Reply { error = token.IsCancellationRequested ? "Request aborted" : "Cannot connect to destination host" };
            }
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public string text { get { return m_Data == null ? string.Empty : Encoding.UTF8.GetString(m_Data); } }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(() => request.isDone) { webRequest = request; }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        Task<WebClient.Reply> m_Task;
        WebClient.Reply m_Reply;
        int m_SentFrame;

        public string url;
        public string method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        /// <summary>The form's fields url-encoded; a null form posts an empty body.</summary>
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            request.uploadHandler = new UploadHandlerRaw(formData != null ? formData.data : new byte[0]) { contentType = "application/x-www-form-urlencoded" };
            return request;
        }

        /// <summary>
        /// Any name and value is stored without checks here; Unity throws on a null or empty name
        /// and refuses headers it reserves for itself.
        /// </summary>
        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns a new operation that watches the same request and sends
            // nothing more; Unity instead throws an InvalidOperationException when a request that
            // was already sent is sent again.
            if (m_Task == null)
            {
                byte[] body = uploadHandler != null ? uploadHandler.data ?? new byte[0] : null;
                m_Task = WebClient.Send(method, url, body, m_Headers, uploadHandler != null ? uploadHandler.contentType : null, m_Cancel.Token);
                m_SentFrame = Time.frameCount;
            }
            return new UnityWebRequestAsyncOperation(this);
        }

        public AsyncOperation Send() { return SendWebRequest(); }

        public bool isDone
        {
            get
            {
                if (m_Reply != null) return true;
                // As in the engine, a reply is seen on a later frame than the one that sent the request.
                if (m_Task == null || !m_Task.IsCompleted || Time.frameCount <= m_SentFrame) return false;
                m_Reply = m_Task.Result;
                if (downloadHandler != null) downloadHandler.m_Data = m_Reply.body;
                return true;
            }
        }

        /// <summary>A transport error only; an HTTP error status is not one.</summary>
        public bool isError { get { return isDone && m_Reply.error != null; } }
        public string error { get { return isDone ? m_Reply.error : null; } }
        public long responseCode { get { return isDone ? m_Reply.status : 0; } }

        public void Abort()
        {
            m_Cancel.Cancel();
            if (m_Task == null) m_Reply = new WebClient.Reply { error = "Request aborted" };
        }

        /// <summary>
        /// Only the cancellation source is disposed here, so a pending request is not cancelled and
        /// the handlers stay as they were; Unity disposes the upload and download handlers by
        /// default when a request is disposed.
        /// </summary>
        public void Dispose() { m_Cancel.Dispose(); }
    }
}
