/*
 * Runs an HTTP server on a free local port for tests, recording every request and handing it to a
 * handler the test supplies. The constructor starts a background thread whose Listen loop accepts
 * connections and queues each one to the thread pool. There, Serve copies the request into a
 * Request snapshot, adds it to a blocking queue, then runs the handler and closes the response.
 * Tests read recorded requests in arrival order through Next or check Count, and reach the server
 * directly through Url or as a proxy through Proxy. Dispose closes the listener, which ends the
 * Listen loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace FentaZa.Tests
{
    /// <summary>
    /// A small HTTP server on this machine that records each request and answers it through the
    /// test's handler. A proxied request, whose host is the marketplace's, carries its whole URL in
    /// RawUrl.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        /// <summary>
        /// Shared GBK encoding that the tests use for response bodies, request bodies and query
        /// strings.
        /// </summary>
        public static readonly Encoding Gbk = Encoding.GetEncoding("gbk");

        /// <summary>
        /// Snapshot of a request taken before the handler runs, so a test can still read it after
        /// the response has been closed.
        /// </summary>
        public class Request
        {
            public string Method;
            public string RawUrl;
            public NameValueCollection Headers;
            public byte[] Body;

            public string Text(Encoding encoding)
            {
                return encoding.GetString(Body);
            }
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Action<Request, HttpListenerResponse> _handle;
        /// <summary>
        /// Filled by Serve before the handler runs, so Count and Next include a request even when
        /// its handler fails.
        /// </summary>
        private readonly BlockingCollection<Request> _requests = new BlockingCollection<Request>();

        public LocalServer(Action<Request, HttpListenerResponse> handle)
        {
            _handle = handle;
            // Binding port 0 lets the OS pick a free loopback port; the probe is stopped right
            // away so HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The wildcard host makes the listener accept a request whatever Host it names, so
            // proxied requests for other hosts are still served.
            _listener.Prefixes.Add("http://*:" + Port + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public WebProxy Proxy
        {
            get { return new WebProxy(Url); }
        }

        public int Count
        {
            get { return _requests.Count; }
        }

        /// <summary>
        /// The next request that reached the server, waiting for it a bounded time.
        /// </summary>
        public Request Next()
        {
            Request request;
            // Waits at most 20 seconds, then fails the test instead of blocking forever.
            Assert.True(_requests.TryTake(out request, 20000), "no request reached the local server");
            return request;
        }

        public static void Send(HttpListenerResponse response, string text, Encoding encoding)
        {
            byte[] bytes = encoding.GetBytes(text);
            // The length is set before writing, so the body goes out with a Content-Length header.
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener; the catch is what ends
                    // this thread.
                    context = _listener.GetContext();
                }
                catch
                {
                    return;
                }
                // Each request is served on the pool, so a slow handler does not hold up accepting
                // the next connection.
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            var request = new Request
            {
                Method = context.Request.HttpMethod,
                RawUrl = context.Request.RawUrl,
                Headers = new NameValueCollection(context.Request.Headers),
                Body = body.ToArray()
            };
            _requests.Add(request);
            try
            {
                _handle(request, context.Response);
            }
            catch
            {
                // An exception from the handler becomes a 500 status instead of escaping the pool
                // work item.
                context.Response.StatusCode = 500;
            }
            try
            {
                // Any error while closing the response is ignored.
                context.Response.Close();
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
