/*
 * Looks up metadata on TheMovieDB for a list of video sources on a BackgroundWorker and reports an
 * ImportInformation for each one. Start packs the tool and sources into RequestParameters and
 * launches the worker. _worker_DoWork takes each source down either the TV branch or the movie
 * branch, builds its identification, and raises progress after each source. When lookup fails, it
 * builds a placeholder from the deduced title, season, episode or year. RunWorkerCompleted clears
 * the worker, unpacks the RequestResult and raises OnComplete once.
 */
using Alvotor.Logging;
using Alvotor.MetadataServices.Generic;
using Alvotor.MetadataServices.TheMovieDB.org;
using EltaTo.AMS.ClientTools.Agent.Video.Import;
using EltaTo.AMS.ClientTools.Agent.Video.ImportEx;
using EltaTo.Media.Video;
using System;
using System.Collections.Generic;
using System.ComponentModel;

using org = Alvotor.MetadataServices.TheMovieDB.org;

namespace EltaTo.AMS.VideoImportUtility2.Fetchers
{
    /// <summary>
    /// One instance runs at most one worker at a time, because _worker is non-null from Start until
    /// RunWorkerCompleted.
    /// </summary>
    public class Fetcher_ImportInformation_TheMovieDBorg
    {
        #region [Support for Logging]
        private LogMessageSource _logSource = new LogMessageSource("Metadata Retrieval Agent", "Core");
        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }

        /// <summary>
        /// Log reads this public field directly, so writing the field and writing the LogFilter
        /// property have the same effect.
        /// </summary>
        public LogLevel _logFilter = LogLevel.MEDIUM;
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }

        /// <summary>
        /// A message is forwarded to the shared Logger only when its level compares at or above the
        /// filter.
        /// </summary>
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
                // If the lock object has somehow been nulled, it is rebuilt here so that the
                // accessors and notifiers always have something to lock on.
                if (_eventLocker == null) _eventLocker = new object();
                return _eventLocker;
            }
        }
        protected ProgressDelegate _onProgress = null;
        protected CompleteDelegate _onComplete = null;
        public event ProgressDelegate OnProgress
        {
            add { lock (EventLocker) _onProgress += value; }
            // Removing a null handler clears every subscriber at once instead of removing nothing.
            remove { lock (EventLocker) { if (value == null) _onProgress = null; else _onProgress -= value; } }
        }
        protected virtual void NotifyOnProgress(double progress)
        {
            // The delegate is copied under the lock and invoked outside it, so a handler may
            // subscribe or unsubscribe without deadlocking, and a concurrent removal cannot null
            // the copy mid-call.
            ProgressDelegate handler; lock (EventLocker) handler = _onProgress;
            if (handler != null) handler(this, progress);
        }

        public event CompleteDelegate OnComplete
        {
            add { lock (EventLocker) _onComplete += value; }
            remove { lock (EventLocker) { if (value == null) _onComplete = null; else _onComplete -= value; } }
        }
        protected virtual void NotifyOnComplete(List<ImportInformation> results, TimeSpan time, bool cancelled, Exception error)
        {
            CompleteDelegate handler; lock (EventLocker) handler = _onComplete;
            if (handler != null) handler(this, results, time, cancelled, error);
        }

        public delegate void ProgressDelegate(object sender, double progress);
        public delegate void CompleteDelegate(object sender, List<ImportInformation> results, TimeSpan time, bool cancelled, Exception error);
        #endregion

        /// <summary>
        /// Bundles the tool and the sources into the single argument that RunWorkerAsync accepts.
        /// </summary>
        public class RequestParameters
        {
            private TheMovieDBTool _tool = null;
            public TheMovieDBTool Tool { get { return _tool; } }
            private List<SourceInformation> _sources = null;
            public List<SourceInformation> Sources { get { return _sources; } }

            public RequestParameters(TheMovieDBTool tool, List<SourceInformation> sources)
            {
                _tool = tool;
                _sources = sources;
            }
        }

        /// <summary>
        /// Carries the collected entries plus the wall-clock start and stop out of DoWork through
        /// e.Result.
        /// </summary>
        public class RequestResult
        {
            private DateTime _start;
            public DateTime Start { get { return _start; } }
            private DateTime _stop;
            public DateTime Stop { get { return _stop; } }
            private List<ImportInformation> _results = new List<ImportInformation>();
            public List<ImportInformation> Results { get { return _results; } }

            public RequestResult(DateTime start, DateTime stop, List<ImportInformation> results)
            {
                this._start = start;
                this._stop = stop;
                this._results = results;
            }

            /// <summary>
            /// Derived on each read from the stored times. For example, a 10:00:00 start and a
            /// 10:00:12 stop give 12 seconds.
            /// </summary>
            public TimeSpan Delta { get { return this.Stop - this.Start; } }
        }

        private BackgroundWorker _worker = null;

        /// <summary>
        /// A null source list is rejected on the caller's thread. A call made while a run is active
        /// returns without restarting and without raising any event.
        /// </summary>
        public void Start(TheMovieDBTool tool, List<SourceInformation> sources)
        {
            if (sources == null) throw new ArgumentNullException("sources");
            if (_worker != null) return;
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += _worker_DoWork;
            _worker.ProgressChanged += _worker_ProgressChanged;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            // Raised synchronously on the caller's thread before the worker begins, so listeners
            // can reset to 0 first.
            this.NotifyOnProgress(0);
            _worker.RunWorkerAsync(new RequestParameters(tool, sources));
        }
        public void Cancel()
        {
            if (_worker != null) _worker.CancelAsync();
        }

        /// <summary>
        /// Exceptions thrown here, including the parameter checks, surface in RunWorkerCompleted as
        /// e.Error rather than reaching the caller of Start.
        /// </summary>
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Log("Starting metadata retrieval thread...", LogLevel.NORMAL);

            RequestParameters parameters = e.Argument as RequestParameters;
            if (parameters == null) throw new ArgumentNullException("Thread Parameters Missing");
            if (parameters.Sources == null) throw new ArgumentNullException("Thread Parameters Missing (Sources)");

            DateTime start = DateTime.Now;
            List<ImportInformation> results = new List<ImportInformation>();
            double progress = 0;
            // Held as a double so the percentage below is computed in floating point. An empty
            // list never enters the loop, so the division by zero is never reached.
            double count = parameters.Sources.Count;

            try
            {
                foreach (var source in parameters.Sources)
                {
                    ImportInformation current = new ImportInformation(source);
                    IdentificationInformation identification = null;

                    // The deduction on SourceInformation alone decides which service API is
                    // queried.
                    if (current.SourceInfo.DeducedIsTV)
                    {
                        org.JSON.SearchTVShows searchResults = null;
                        try
                        {
                            // A failed search is swallowed and leaves searchResults null, which
                            // falls through to the plain placeholder without any error text.
                            searchResults = parameters.Tool.SearchTVShows(current.SourceInfo.DeducedTitle, parameters.Tool.PreferredLanguage, 0, 1);
                        }
                        catch { }
                        if (searchResults != null && searchResults.results.Count > 0)
                        {
                            try
                            {
                                // Only the first hit of the first page is used. Any later
                                // candidates are ignored.
                                Alvotor.MetadataServices.Generic.SearchResult sr = new Alvotor.MetadataServices.Generic.SearchResult(searchResults.results[0]);
                                org.JSON.TVShow show = parameters.Tool.FetchTVShow(sr.Id);
                                // The show, this episode, the ratings, the poster and the sibling
                                // fetches all share one try, so any throw among them produces the
                                // placeholder carrying the error text.
                                org.JSON.Episode episode_first = parameters.Tool.FetchTVEpisode(sr.Id, current.SourceInfo.DeducedTVSeason, current.SourceInfo.DeducedTVEpisode_First);
                                // A first episode the show lacks gives the placeholder below.
                                if (episode_first == null)
                                    throw new KeyNotFoundException("Season " + current.SourceInfo.DeducedTVSeason + " has no episode " + current.SourceInfo.DeducedTVEpisode_First + ".");
                                org.JSON.ContentRatings contentratings = parameters.Tool.FetchTVContentRating(sr.Id, parameters.Tool.PreferredLanguage);
                                string coverUrl = parameters.Tool.PosterUrl(100, show.poster_path);
                                // A poster URL that Uri cannot parse leaves the cover null instead
                                // of failing the whole entry.
                                Uri coverUri = null; try { coverUri = new Uri(coverUrl); }
                                catch { }
                                identification = MetadataMigrationTool.NewIdentificationInformation(show, episode_first, coverUri, contentratings);
                                // Merges the remaining episodes of a multi-episode file. With
                                // First 3 and Last 5, episode 3 seeds the identification and
                                // episodes 4 and 5 are added. When Last is not greater than First,
                                // nothing is added.
                                for (int episode = current.SourceInfo.DeducedTVEpisode_First + 1; episode <= current.SourceInfo.DeducedTVEpisode_Last; episode++)
                                {
                                    org.JSON.Episode sibling = parameters.Tool.FetchTVEpisode(sr.Id, current.SourceInfo.DeducedTVSeason, episode);
                                    identification = MetadataMigrationTool.AddIdentificationInformation(identification, sibling, contentratings);
                                }
                                current.IdentificationInfo = identification;
                            }
                            catch (Exception err)
                            {
                                // Falls back to the deduced values and appends the exception
                                // message to each program's display title, so the failure stays
                                // visible in the results.
                                current.IdentificationInfo = MetadataMigrationTool.NewIdentificationInformation(
                                    current.SourceInfo.DeducedTitle,
                                    current.SourceInfo.DeducedTVSeason, current.SourceInfo.DeducedTVEpisode_First, current.SourceInfo.DeducedTVEpisode_Last);
                                foreach (VProgram vp in current.IdentificationInfo.MediumBundle.Programs)
                                    vp.TitleDisplay += " Error = " + err.Message;
                            }
                        }
                        else
                            current.IdentificationInfo = MetadataMigrationTool.NewIdentificationInformation(
                                current.SourceInfo.DeducedTitle,
                                current.SourceInfo.DeducedTVSeason, current.SourceInfo.DeducedTVEpisode_First, current.SourceInfo.DeducedTVEpisode_Last);
                    }
                    else
                    {
                        org.JSON.SearchMovies searchResults = null;
                        try
                        {
                            // The search passes the deduced year and the tool's adult setting, and
                            // asks for page 1.
                            searchResults = parameters.Tool.SearchMovies(
                                current.SourceInfo.DeducedTitle, parameters.Tool.PreferredLanguage, parameters.Tool.IncludeAdult, current.SourceInfo.DeducedMovieYear, 1);
                        }
                        catch { }
                        if (searchResults != null && searchResults.results.Count > 0)
                        {
                            try
                            {
                                Alvotor.MetadataServices.Generic.SearchResult sr = new Alvotor.MetadataServices.Generic.SearchResult(searchResults.results[0]);
                                org.JSON.Movie movie = parameters.Tool.FetchMovie(sr.Id);
                                string coverUrl = parameters.Tool.PosterUrl(100, movie.poster_path);
                                Uri coverUri = null; try { coverUri = new Uri(coverUrl); }
                                catch { }
                                identification = MetadataMigrationTool.NewIdentificationInformation(movie, coverUri);
                                current.IdentificationInfo = identification;
                            }
                            catch (Exception err)
                            {
                                current.IdentificationInfo = MetadataMigrationTool.NewIdentificationInformation(
                                    current.SourceInfo.DeducedTitle, current.SourceInfo.DeducedMovieYear);
                                foreach (VProgram vp in current.IdentificationInfo.MediumBundle.Programs)
                                    vp.TitleDisplay += " Error = " + err.Message;
                            }
                        }
                        else
                            current.IdentificationInfo = MetadataMigrationTool.NewIdentificationInformation(
                                current.SourceInfo.DeducedTitle, current.SourceInfo.DeducedMovieYear);
                    }

                    // Cancellation is checked only after a source is fully processed. That source
                    // is dropped, and the finally block still stores the partial list.
                    if (worker.CancellationPending) { e.Cancel = true; return; }
                    // Entries whose identification came back null are left out of the results.
                    if (current.IdentificationInfo != null)
                        results.Add(current);

                    progress++;
                    // Raised on the worker thread, not through ReportProgress. With 4 sources it
                    // reports 25, 50, 75 and 100.
                    this.NotifyOnProgress((progress * 100) / count);
                }
            }
            finally
            {
                // Always runs, so a RequestResult exists even after an exception or cancellation.
                e.Result = new RequestResult(start, DateTime.Now, results);
                Log("Import thread complete. (" + ((RequestResult)e.Result).Delta.TotalSeconds.ToString() + " sec)", LogLevel.NORMAL);
            }
        }
        private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            NotifyOnProgress(e.ProgressPercentage);
        }
        /// <summary>
        /// BackgroundWorker raises this on the context that started it. The progress reports above,
        /// by contrast, arrive on the worker thread.
        /// </summary>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared first so a handler of OnComplete can call Start again.
            _worker = null;

            TimeSpan time = TimeSpan.Zero;
            // Reading e.Result throws when the run was cancelled or failed. Catching it leaves the
            // time at zero and the results list empty in those cases.
            try { time = (e.Result as RequestResult).Delta; }
            catch { }

            List<ImportInformation> results = new List<ImportInformation>();
            try { results = (e.Result as RequestResult).Results; }
            catch { }

            // A failed or cancelled run resets progress to 0 before completing. Only cancellation
            // sets the cancelled flag, and only a failure passes its error.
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
                // Success reports 100 and then completes, with a null error.
                NotifyOnProgress(100);
                NotifyOnComplete(results, time, false, e.Error);
            }
        }
    }
}
