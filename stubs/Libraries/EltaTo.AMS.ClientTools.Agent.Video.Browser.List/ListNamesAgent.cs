// Stand-in for the EltaTo.AMS.ClientTools library: the common part of the agents that list the category, genre and participant names of an AMS media server.
using System;
using System.Collections.Generic;

namespace EltaTo.AMS.ClientTools.Agent.Video.Browser.List
{
    /// <summary>
    /// Reads a server list of names (GET {path}), each turned into a TItem. Events come on the
    /// thread that called Start.
    /// </summary>
    public abstract class ListNamesAgent<TItem>
    {
        public delegate void CompleteDelegate(object sender, List<TItem> items, int total, bool cancelled, Exception error);

        private readonly AgentWorker _worker;
        private readonly string _path;
        private readonly Converter<string, TItem> _convert;
        private readonly object _eventLocker = new object();
        private CompleteDelegate _onComplete;
        private ListProgressDelegate _onProgress;

        protected ListNamesAgent(AMSServerAddress server, string path, Converter<string, TItem> convert)
        {
            _worker = new AgentWorker(server);
            _path = path;
            _convert = convert;
        }

        // Removing null detaches every handler at once.
        public event CompleteDelegate OnComplete
        {
            add { lock (_eventLocker) _onComplete += value; }
            remove { lock (_eventLocker) { if (value == null) _onComplete = null; else _onComplete -= value; } }
        }

        public event ListProgressDelegate OnProgress
        {
            add { lock (_eventLocker) _onProgress += value; }
            remove { lock (_eventLocker) { if (value == null) _onProgress = null; else _onProgress -= value; } }
        }

        /// <summary>
        /// Reads count items from the first (count -1: all), then OnComplete(items, total, ...).
        /// </summary>
        public void Start(int first, int count)
        {
            ListAnswer<string> answer = null;
            _worker.Start(() => answer = _worker.GetList<string>(_path, first, count, 0, progress =>
            {
                ListProgressDelegate handler; lock (_eventLocker) handler = _onProgress;
                if (handler != null) handler(this, progress);
            }), (cancelled, error) =>
            {
                bool ok = !cancelled && error == null;
                CompleteDelegate handler; lock (_eventLocker) handler = _onComplete;
                if (handler != null) handler(this, ok ? answer.Items.ConvertAll(_convert) : null, ok ? answer.Total : 0, cancelled, error);
            });
        }

        /// <summary>
        /// Stops the fetch; it ends with OnComplete(cancelled: true).
        /// </summary>
        public void Cancel()
        {
            _worker.Cancel();
        }
    }
}
