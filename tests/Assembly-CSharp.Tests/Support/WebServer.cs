/*
 * Runs a small HTTP server on a free loopback port so that requests the code makes to its fixed
 * hosts come here through UNITY_WEB_ROOT. A test registers replies with Serve, keyed by the host
 * and path without the query. The background Loop records each request line and body in arrival
 * order. It answers from the registered replies, then from Folder, then with 404. Serve can be
 * called while the loop runs, so a test can change a reply between two requests. Dispose clears
 * the variable and closes the listener, which ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace AssemblyCSharp.Tests
{
    /// <summary>
    /// In-process web server on 127.0.0.1: replies by "HOST/PATH" (the query is not part of the key) and
    /// records each request. UNITY_WEB_ROOT points the code's fixed hosts at it.
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        /// <summary>
        /// Status and body per "HOST/PATH" key; concurrent because Serve runs on the test thread
        /// while Loop reads on another.
        /// </summary>
        readonly ConcurrentDictionary<string, Tuple<int, byte[]>> m_Replies = new ConcurrentDictionary<string, Tuple<int, byte[]>>();
        /// <summary>
        /// Entries are "METHOD HOST/PATH?QUERY", keeping the query so tests can assert the
        /// parameters sent.
        /// </summary>
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> Bodies = new ConcurrentQueue<string>();

        /// <summary>
        /// Binding a TcpListener to port 0 lets the OS pick a free port; the probe is stopped so
        /// HttpListener can bind that same port.
        /// </summary>
        public WebServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Root = "http://127.0.0.1:" + port;
            m_Listener.Prefixes.Add(Root + "/");
            m_Listener.Start();
            Environment.SetEnvironmentVariable("UNITY_WEB_ROOT", Root);
            // Not awaited: the loop runs until the listener is closed in Dispose.
            Task.Run(Loop);
        }

        public string Root { get; private set; }

        /// <summary>When set, a request with no reply of its own is answered from this folder (e.g. stubs/www).</summary>
        public string Folder;

        /// <summary>The repository's stubs/www, which the stand-in web server serves.</summary>
        public static string StubsWww { get { return Path.GetFullPath(Path.Combine(SourceFile(), "../../../../stubs/www")); } }

        /// <summary>
        /// CallerFilePath fills the default with this source file's path, so StubsWww is found
        /// relative to the repository, not the working directory.
        /// </summary>
        static string SourceFile([CallerFilePath] string path = null) { return path; }

        public void Serve(string hostAndPath, string body, int status = 200) { Serve(hostAndPath, Encoding.UTF8.GetBytes(body), status); }
        /// <summary>
        /// A later call for the same key replaces the earlier reply.
        /// </summary>
        public void Serve(string hostAndPath, byte[] body, int status = 200) { m_Replies[hostAndPath] = Tuple.Create(status, body); }

        async Task Loop()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once the listener is closed, which is how the loop stops.
                try { context = await m_Listener.GetContextAsync(); }
                catch (Exception) { return; }
                // For a request to Root + "/pm.example/a/b?x=1" the key is "pm.example/a/b".
                string key = context.Request.Url.AbsolutePath.TrimStart('/');
                Requests.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery.TrimStart('/'));
                // The body is read to the end before replying; a GET records an empty string.
                using (var reader = new StreamReader(context.Request.InputStream)) Bodies.Enqueue(reader.ReadToEnd());
                Tuple<int, byte[]> reply;
                // With Folder null, file is null and File.Exists(null) returns false, so the
                // request gets a 404.
                string file = Folder == null ? null : Path.Combine(Folder, Uri.UnescapeDataString(key));
                // Both lookups use the unescaped key, so percent-encoded names match; a registered
                // reply wins over a file in Folder.
                if (!m_Replies.TryGetValue(Uri.UnescapeDataString(key), out reply))
                    reply = File.Exists(file) ? Tuple.Create(200, File.ReadAllBytes(file)) : Tuple.Create(404, Encoding.UTF8.GetBytes("not found"));
                context.Response.StatusCode = reply.Item1;
                // Write errors, such as a client that went away, are swallowed so one request
                // cannot end the loop.
                try
                {
                    await context.Response.OutputStream.WriteAsync(reply.Item2, 0, reply.Item2.Length);
                    context.Response.Close();
                }
                catch (Exception) { }
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITY_WEB_ROOT", null);
            m_Listener.Close();
        }
    }
}
