/*
 * Runs a TheMovieDB movie search on a BackgroundWorker and returns the hits as SearchMovies_Entry
 * items with poster URLs attached. Start bundles the tool, query, year and all-pages flag into
 * RequestParameters. _worker_DoWork fetches page after page, wrapping each raw entry.
 * RunWorkerCompleted clears the worker and raises OnComplete once with the collected list, elapsed
 * time, cancellation flag and error. Logging and event plumbing match the import fetcher: handlers
 * are copied under a shared lock and invoked outside it.
 */
using Alvotor.Logging;
using Alvotor.MetadataServices.Generic;
using Alvotor.MetadataServices.TheMovieDB.org;
using System;
using System.Collections.Generic;
using System.ComponentModel;

using org = Alvotor.MetadataServices.TheMovieDB.org;

namespace EltaTo.AMS.VideoImportUtility2.Fetchers
{
    public class Fetcher_SearchMovies_TheMovieDBorg
    {
        #region [Support for Logging]
        private LogMessageSource _logSource = new LogMessageSource("Metadata Movie Search Agent", "Core");
        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }

        public LogLevel _logFilter = LogLevel.MEDIUM;
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }

        protected void Log(string message, LogLevel level = LogLevel.NORMAL)
        {
            if (level >= this._logFilter) Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
        #endregion

        #region [Support for Events]
        private object _eventLocker = new object();
        protected object EventLocker
        {
            get
            {
                if (_eventLocker == null) _eventLocker = new object();
                return _eventLocker;
            }
        }
        protected ProgressDelegate _onProgress = null;
        protected CompleteDelegate _onComplete = null;
        public event ProgressDelegate OnProgress
        {
            add { lock (EventLocker) _onProgress += value; }
            remove { lock (EventLocker) { if (value == null) _onProgress = null; else _onProgress -= value; } }
        }
        protected virtual void NotifyOnProgress(double progress)
        {
            // The handler is copied under the lock and called outside it, so handlers can change
            // subscriptions while being notified.
            ProgressDelegate handler; lock (EventLocker) handler = _onProgress;
            if (handler != null) handler(this, progress);
        }

        public event CompleteDelegate OnComplete
        {
            add { lock (EventLocker) _onComplete += value; }
            remove { lock (EventLocker) { if (value == null) _onComplete = null; else _onComplete -= value; } }
        }
        protected virtual void NotifyOnComplete(List<SearchMovies_Entry> results, TimeSpan time, bool cancelled, Exception error)
        {
            CompleteDelegate handler; lock (EventLocker) handler = _onComplete;
            if (handler != null) handler(this, results, time, cancelled, error);
        }

        public delegate void ProgressDelegate(object sender, double progress);
        public delegate void CompleteDelegate(object sender, List<SearchMovies_Entry> results, TimeSpan time, bool cancelled, Exception error);
        #endregion

        /// <summary>
        /// Bundles the tool, query, year and all-pages flag into the single argument that
        /// RunWorkerAsync accepts.
        /// </summary>
        public class RequestParameters
        {
            private TheMovieDBTool _tool = null;
            public TheMovieDBTool Tool { get { return _tool; } }
            private string _query = null;
            public string Query { get { return _query; } }
            private int _year = 0;
            public int Year { get { return _year; } }
            private bool _all = false;
            public bool All { get { return _all; } }

            public RequestParameters(TheMovieDBTool tool, string query, int year, bool all)
            {
                _tool = tool;
                _query = query;
                _year = year;
                _all = all;
            }
        }

        public class RequestResult
        {
            private DateTime _start;
            public DateTime Start { get { return _start; } }
            private DateTime _stop;
            public DateTime Stop { get { return _stop; } }
            private List<SearchMovies_Entry> _results = new List<SearchMovies_Entry>();
            public List<SearchMovies_Entry> Results { get { return _results; } }

            public RequestResult(DateTime start, DateTime stop, List<SearchMovies_Entry> results)
            {
                this._start = start;
                this._stop = stop;
                this._results = results;
            }

            public TimeSpan Delta { get { return this.Stop - this.Start; } }
        }

        private BackgroundWorker _worker = null;

        /// <summary>
        /// A call made while a search is running returns silently. The query is not validated here,
        /// so its problems surface as e.Error on completion.
        /// </summary>
        public void Start(TheMovieDBTool tool, string query, int year, bool all)
        {
            if (_worker != null) return;
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += _worker_DoWork;
            _worker.ProgressChanged += _worker_ProgressChanged;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            // Raised on the caller's thread before the worker starts.
            this.NotifyOnProgress(0);
            _worker.RunWorkerAsync(new RequestParameters(tool, query, year, all));
        }
        /// <summary>
        /// Only requests cancellation. DoWork notices it between entries, and completion still
        /// arrives through OnComplete.
        /// </summary>
        public void Cancel()
        {
            if (_worker != null) _worker.CancelAsync();
        }

        /// <summary>
        /// Runs on the worker thread. Any exception during paging ends the run with that error, and
        /// the entries gathered so far are not reported.
        /// </summary>
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Log("Starting metadata retrieval thread...", LogLevel.NORMAL);

            RequestParameters parameters = e.Argument as RequestParameters;
            if (parameters == null) throw new ArgumentNullException("Thread Parameters Missing");

            DateTime start = DateTime.Now;
            List<SearchMovies_Entry> results = new List<SearchMovies_Entry>();

            try
            {
                int page = 1;
                // Starts at 1, so without All exactly one page is fetched.
                int pages = 1;
                do
                {
                    org.JSON.SearchMovies r = parameters.Tool.SearchMovies(parameters.Query, parameters.Tool.PreferredLanguage, parameters.Tool.IncludeAdult, parameters.Year, page);
                    // With All set, the page count is taken from each response. A total_pages of 3
                    // fetches pages 1, 2 and 3, and a total of 0 stops after page 1.
                    if (parameters.All) pages = r.total_pages;
                    foreach (org.JSON.SearchMovies_Entry entry in r.results)
                    {
                        SearchMovies_Entry newEntry = new SearchMovies_Entry(entry);
                        // The first argument sets the poster size in the tool's PosterUrl call and
                        // differs from the 100 used by the import fetcher.
                        newEntry.ArtUrl = parameters.Tool.PosterUrl(0, entry.poster_path);
                        results.Add(newEntry);
                        // The entry just added is kept. The break leaves only the inner loop, and
                        // the do-while condition then sees e.Cancel and stops paging.
                        if (worker.CancellationPending) { e.Cancel = true; break; }
                    }
                    page++;
                } while (page <= pages && !e.Cancel);
            }
            catch (Exception)
            {
                // Rethrown unchanged so BackgroundWorker reports it as e.Error. The finally block
                // still logs the duration.
                throw;
            }
            finally
            {
                // Stored even on failure or cancellation.
                e.Result = new RequestResult(start, DateTime.Now, results);
                Log("Import thread complete. (" + ((RequestResult)e.Result).Delta.TotalSeconds.ToString() + " sec)", LogLevel.NORMAL);
            }
        }
        private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            NotifyOnProgress(e.ProgressPercentage);
        }
        /// <summary>
        /// Runs on the context that started the worker.
        /// </summary>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared first so an OnComplete handler can start a new search.
            _worker = null;

            TimeSpan time = TimeSpan.Zero;
            try { time = (e.Result as RequestResult).Delta; }
            catch { }
            List<SearchMovies_Entry> results = new List<SearchMovies_Entry>();
            // Reading e.Result throws when the search was cancelled or failed. The catch then
            // leaves an empty list, so partial pages are not delivered.
            try { results = (e.Result as RequestResult).Results; }
            catch { }

            // On failure or cancellation, progress is reset to 0 and completion reports the
            // cancelled flag or the error, never both.
            if (e.Cancelled || e.Error != null)
            {
                NotifyOnProgress(0);
                if (e.Cancelled)
                    NotifyOnComplete(results, time, true, null);
                else
                    NotifyOnComplete(results, time, false, e.Error);
                return;
            }
            else
            {
                // Success passes this value to progress listeners exactly as written and then
                // completes with a null error.
                NotifyOnProgress(10000);
                NotifyOnComplete(results, time, false, e.Error);
            }
        }
    }
}
