// Stand-in for the EltaTo.AMS.ClientTools library: the agent that lists the videos (here: the video series) of an AMS media server.
using System;
using System.Collections.Generic;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;

namespace EltaTo.AMS.ClientTools.Agent.Video.Browser.List
{
    /// <summary>
    /// Reads a server list of T, pageSize items per request. The server serves T = VSeries (GET
    /// video/series). Events come on the thread that called Start.
    /// </summary>
    public class ListVideoAgent<T>
    {
        /// <summary>
        /// A selection to apply once a fetch is done; the stand-in server gives none, so it is null.
        /// </summary>
        public class PostFetchSelection
        {
        }

        public delegate void CompleteDelegate(object sender, List<T> items, int total, bool cancelled, Exception error, PostFetchSelection postFetchSelection);

        private readonly AgentWorker _worker;
        private readonly int _pageSize;
        private readonly object _eventLocker = new object();
        private CompleteDelegate _onComplete;
        private ListProgressDelegate _onProgress;

        /// <summary>
        /// The flag's meaning is not given by the program (which always passes true); it is kept.
        /// </summary>
        public ListVideoAgent(AMSServerAddress server, int pageSize, bool flag)
        {
            _worker = new AgentWorker(server);
            _pageSize = pageSize;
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
        /// Only first and count matter: the program passes no filter, sort or age setting.
        /// </summary>
        public void Start(int first = 0, int count = -1, string p3 = null, string p4 = null, Participation[] participations = null, string[] p6 = null, Guid g1 = default(Guid), Guid g2 = default(Guid), Guid g3 = default(Guid), AudienceRating audienceRating = default(AudienceRating), bool b11 = true, string p12 = null, bool walkList_setMinAge = false, int p14 = 0)
        {
            ListAnswer<T> answer = null;
            _worker.Start(() =>
            {
                if (typeof(T) != typeof(VSeries))
                {
                    throw new NotSupportedException("The media server lists no " + typeof(T).Name + ".");
                }
                answer = _worker.GetList<T>("video/series", first, count, _pageSize, progress =>
                {
                    ListProgressDelegate handler; lock (_eventLocker) handler = _onProgress;
                    if (handler != null) handler(this, progress);
                });
            }, (cancelled, error) =>
            {
                bool ok = !cancelled && error == null;
                CompleteDelegate handler; lock (_eventLocker) handler = _onComplete;
                if (handler != null) handler(this, ok ? answer.Items : null, ok ? answer.Total : 0, cancelled, error, null);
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
