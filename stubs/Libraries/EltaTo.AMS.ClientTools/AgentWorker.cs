// Stand-in for the EltaTo.AMS.ClientTools library: the HTTP JSON plumbing its AMS agents share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace EltaTo.AMS.ClientTools
{
    /// <summary>
    /// Runs an agent's work on a background thread and raises its events on the thread that
    /// started it (posted to its SynchronizationContext, as BackgroundWorker does; directly when
    /// there is none). Talks HTTP JSON to http://{ip}:{port}/.
    /// </summary>
    internal class AgentWorker
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly AMSServerAddress _server;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private SynchronizationContext _context;

        public AgentWorker(AMSServerAddress server)
        {
            _server = server;
        }

        public bool IsCancelled
        {
            get { return _cancel.IsCancellationRequested; }
        }

        public CancellationToken Token
        {
            get { return _cancel.Token; }
        }

        public void Cancel()
        {
            _cancel.Cancel();
        }

        /// <summary>
        /// Runs work in the background, then complete(cancelled, error) on the starting thread.
        /// </summary>
        public void Start(Action work, Action<bool, Exception> complete)
        {
            _context = SynchronizationContext.Current;
            Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    error = e;
                }
                bool cancelled = IsCancelled;
                Raise(() => complete(cancelled, cancelled ? null : error));
            });
        }

        /// <summary>
        /// Runs an event raiser on the thread that started the work.
        /// </summary>
        public void Raise(Action raise)
        {
            if (_context == null)
            {
                raise();
            }
            else
            {
                _context.Post(state => raise(), null);
            }
        }

        public T Get<T>(string pathAndQuery)
        {
            return JsonSerializer.Deserialize<T>(Send(_server, HttpMethod.Get, pathAndQuery, null, Token));
        }

        public void Post(string path, object body)
        {
            Send(_server, HttpMethod.Post, path, body, Token);
        }

        /// <summary>
        /// Reads items first.. of a paged list (count -1: to its end), pageSize at a time (0: all in
        /// one request), raising progress (0..100) after each page.
        /// </summary>
        public ListAnswer<T> GetList<T>(string path, int first, int count, int pageSize, Action<double> progress)
        {
            ListAnswer<T> all = new ListAnswer<T>();
            while (true)
            {
                int ask = pageSize <= 0 ? count : (count < 0 ? pageSize : Math.Min(pageSize, count - all.Items.Count));
                ListAnswer<T> page = Get<ListAnswer<T>>(path + "?first=" + (first + all.Items.Count) + "&count=" + ask);
                all.Total = page.Total;
                all.Items.AddRange(page.Items);
                int wanted = Math.Max(0, count < 0 ? page.Total - first : Math.Min(count, page.Total - first));
                double done = wanted == 0 ? 100 : Math.Min(100, 100.0 * all.Items.Count / wanted);
                Raise(() => progress(done));
                if (pageSize <= 0 || page.Items.Count == 0 || all.Items.Count >= wanted)
                {
                    return all;
                }
            }
        }

        /// <summary>
        /// One HTTP exchange; the body goes as JSON. A 4xx/5xx answer throws with the server's
        /// {"Error":"..."} text.
        /// </summary>
        public static byte[] Send(AMSServerAddress server, HttpMethod method, string pathAndQuery, object body, CancellationToken token)
        {
            string host = server.IPAddress.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + server.IPAddress + "]" : server.IPAddress.ToString();
            using (HttpRequestMessage request = new HttpRequestMessage(method, "http://" + host + ":" + server.Port + "/" + pathAndQuery))
            {
                if (body != null)
                {
                    request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
                }
                using (HttpResponseMessage response = Http.Send(request, token))
                using (MemoryStream content = new MemoryStream())
                {
                    response.Content.ReadAsStream(token).CopyTo(content);
                    if (!response.IsSuccessStatusCode)
                    {
                        string message = (int)response.StatusCode + " " + response.ReasonPhrase;
                        try
                        {
                            message = JsonSerializer.Deserialize<ErrorAnswer>(content.ToArray())?.Error ?? message;
                        }
                        catch (JsonException)
                        {
                        }
                        throw new HttpRequestException("Media server: " + message, null, response.StatusCode);
                    }
                    return content.ToArray();
                }
            }
        }

        private class ErrorAnswer
        {
            public string Error { get; set; }
        }
    }

    /// <summary>
    /// A page of a server list: {"Items":[...],"Total":t}.
    /// </summary>
    internal class ListAnswer<T>
    {
        public List<T> Items { get; set; } = new List<T>();
        public int Total { get; set; }
    }
}
