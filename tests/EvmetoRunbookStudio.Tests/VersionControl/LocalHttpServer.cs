using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace EvmetoRunbookStudio.Tests.VersionControl
{
    /// <summary>
    /// A loopback HTTP server standing in for a git host's REST API: it answers each request with
    /// the reply registered for its path and query (the query may be left out), and records
    /// what it was asked. It listens on a free port, or on the one given (a client that drops the
    /// port asks port 80).
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, (int Status, string ContentType, byte[] Body)> _replies = new Dictionary<string, (int, string, byte[])>();

        public LocalHttpServer(int port = 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, port);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public int Port { get; }

        public string Address => "http://127.0.0.1:" + Port;

        public ConcurrentQueue<(string PathAndQuery, string Authorization)> Requests { get; } = new ConcurrentQueue<(string, string)>();

        public void Reply(string pathAndQuery, string json, int status = 200) =>
            _replies[pathAndQuery] = (status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));

        public void Reply(string pathAndQuery, byte[] body, string contentType, int status = 200) =>
            _replies[pathAndQuery] = (status, contentType, body);

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var pathAndQuery = context.Request.Url.PathAndQuery;
                Requests.Enqueue((pathAndQuery, context.Request.Headers["Authorization"]));

                if (!_replies.TryGetValue(pathAndQuery, out var reply) && !_replies.TryGetValue(context.Request.Url.AbsolutePath, out reply))
                {
                    reply = (404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                }

                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = reply.Body.Length;
                await context.Response.OutputStream.WriteAsync(reply.Body, 0, reply.Body.Length);
                context.Response.Close();
            }
        }
    }
}
