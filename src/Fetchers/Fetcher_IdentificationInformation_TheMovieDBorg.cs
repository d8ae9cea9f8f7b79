/*
 * Fetches identification metadata from TheMovieDB on a BackgroundWorker, either for one movie or
 * for a TV show season and a run of its episodes. A Start overload packs its arguments into a
 * RequestParameters object, resets progress to 0 and launches the worker. DoWork tells the request
 * kind by the argument's type, builds an IdentificationInformation through MetadataMigrationTool,
 * and wraps it with timings in a RequestResult. RunWorkerCompleted clears the worker, unpacks that
 * result and raises OnProgress and then OnComplete. The _worker field is the shared state: while
 * it is set, further Start calls are ignored, and Cancel acts on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Alvotor.Logging;
using Alvotor.MetadataServices.TheMovieDB.org;
using Alvotor.MetadataServices.TheMovieDB.org.JSON;
using EltaTo.AMS.ClientTools.Agent.Video.Import;
using EltaTo.AMS.ClientTools.Agent.Video.ImportEx;

namespace EltaTo.AMS.VideoImportUtility2.Fetchers
{
    /// <summary>
    /// Runs one TheMovieDB lookup at a time on a BackgroundWorker and reports through OnProgress
    /// and OnComplete. A fetch exception ends DoWork, so a failed lookup arrives as a null result
    /// with that error.
    /// </summary>
    public class Fetcher_IdentificationInformation_TheMovieDBorg
    {
        #region Private
            /// <summary>
            /// Non-null only while a fetch runs. Start sets it and RunWorkerCompleted clears it
            /// first thing, so it doubles as the busy flag.
            /// </summary>
            private BackgroundWorker _worker;

            #region Logging
                private LogMessageSource _logSource = new LogMessageSource("Metadata Retrieval Agent", "Core");
                public LogMessageSource LogSource
                {
                    get { return _logSource; }
                    set { _logSource = value; }
                }

                public LogLevel _logFilter = LogLevel.Warning;
                public LogLevel LogFilter
                {
                    get { return _logFilter; }
                    set { _logFilter = value; }
                }

                /// <summary>
                /// Drops messages whose level ranks below _logFilter and passes the rest to the
                /// shared Logger instance, tagged with _logSource. Calls that omit the level use
                /// LogLevel.unknown.
                /// </summary>
                protected void Log(string message, LogLevel level = LogLevel.unknown)
                {
                    if (level < _logFilter)
                        return;

                    LogMessage lm = new LogMessage(_logSource, message, level);
                    Logger logger = Logger.GetInstance();
                    logger.Log(lm);
                }
            #endregion

            #region Begin_work
                /// <summary>
                /// Worker argument for a movie request. DoWork recognizes it by its type and uses
                /// the tool both to fetch the movie and to build the poster URL.
                /// </summary>
                public class RequestParameters_Movie
                {
                    private TheMovieDBTool _tool;
                    private long _movieID;

                    public TheMovieDBTool Tool
                    {
                        get { return _tool; }
                    }

                    public long MovieID
                    {
                        get { return _movieID; }
                    }

                    public RequestParameters_Movie(TheMovieDBTool tool, long movieID)
                    {
                        _tool = tool;
                        _movieID = movieID;
                    }
                }

                /// <summary>
                /// Worker argument for a TV request. Start always supplies a list of one to 21
                /// consecutive episode numbers, and DoWork reads index 0 without checking.
                /// </summary>
                public class RequestParameters_TVShow
                {
                    private TheMovieDBTool _tool;
                    private long _tvShowID;
                    private int _season;
                    private List<int> _episodes = new List<int>();

                    public TheMovieDBTool Tool
                    {
                        get { return _tool; }
                    }

                    public long TVShowID
                    {
                        get { return _tvShowID; }
                    }

                    public int Season
                    {
                        get { return _season; }
                    }

                    public List<int> Episodes
                    {
                        get { return _episodes; }
                    }

                    public RequestParameters_TVShow(TheMovieDBTool tool, long tvShowID, int season, List<int> episodes)
                    {
                        _tool = tool;
                        _tvShowID = tvShowID;
                        _season = season;
                        // Keeps the caller's list instance, replacing the empty list that the
                        // field initializer created.
                        _episodes = episodes;
                    }
                }
            #endregion

            #region EventLocking
                /// <summary>
                /// Guards both event delegate fields, so that add, remove and the snapshot taken
                /// before raising do not race between threads. The getter recreates the object if
                /// it is ever null.
                /// </summary>
                private object _eventLocker = new object();
                protected object EventLocker
                {
                    get
                    {
                        if (_eventLocker == null)
                            _eventLocker = new object();
                        return _eventLocker;
                    }
                }
            #endregion
        #endregion

        #region Events
            #region OnComplete
                /// <summary>
                /// Carries the fetched information out of DoWork together with wall-clock start and
                /// stop times. For example, a start of 10:00:00.0 and a stop of 10:00:02.5 give a
                /// Delta of 2.5 seconds.
                /// </summary>
                public class RequestResult
                {
                    private DateTime _start;
                    private DateTime _stop;
                    private IdentificationInformation _result;

                    public DateTime Start
                    {
                        get { return _start; }
                    }

                    public DateTime Stop
                    {
                        get { return _stop; }
                    }

                    public IdentificationInformation Result
                    {
                        get { return _result; }
                    }

                    public RequestResult(DateTime start, DateTime stop, IdentificationInformation result)
                    {
                        _start = start;
                        _stop = stop;
                        _result = result;
                    }

                    public TimeSpan Delta
                    {
                        get { return this.Stop - this.Start; }
                    }
                }
            #endregion

            #region OnProgress
                public delegate void ProgressDelegate(object sender, double progress);
                protected ProgressDelegate _onProgress;
                public event ProgressDelegate OnProgress
                {
                    add
                    {
                        lock (EventLocker)
                            this._onProgress += value;
                    }
                    remove
                    {
                        lock (EventLocker)
                        {
                            // Removing null clears every OnProgress subscriber at once instead of
                            // doing nothing.
                            if (value == null)
                                this._onProgress = null;
                            else
                                this._onProgress -= value;
                        }
                    }
                }

                /// <summary>
                /// Copies the delegate under the lock and invokes the copy outside it. A slow
                /// handler therefore does not block subscription, and a concurrent removal cannot
                /// null the delegate between the check and the call.
                /// </summary>
                protected virtual void NotifyOnProgress(double progress)
                {
                    ProgressDelegate x;
                    lock (EventLocker)
                        x = _onProgress;
                    if (x != null)
                        x(this, progress);
                }
            #endregion

            #region OnComplete
                /// <summary>
                /// Raised once per finished fetch with the result, the elapsed time, a cancel flag
                /// and any exception thrown by DoWork.
                /// </summary>
                public delegate void CompleteDelegate(object sender, IdentificationInformation result, TimeSpan time, bool cancelled, Exception error);
                protected CompleteDelegate _onComplete;
                public event CompleteDelegate OnComplete
                {
                    add
                    {
                        lock (EventLocker)
                            this._onComplete += value;
                    }
                    remove
                    {
                        lock (EventLocker)
                        {
                            // Follows the same rule as OnProgress: removing null detaches all
                            // completion handlers.
                            if (value == null)
                                this._onComplete = null;
                            else
                                this._onComplete -= value;
                        }
                    }
                }

                protected virtual void NotifyOnComplete(IdentificationInformation result, TimeSpan time, bool cancelled, Exception error)
                {
                    CompleteDelegate x;
                    lock (EventLocker)
                        x = _onComplete;
                    if (x != null)
                        x(this, result, time, cancelled, error);
                }
            #endregion
        #endregion

        #region Drivers
            /// <summary>
            /// Ignores the call while a fetch is running, so a second request is dropped silently
            /// rather than queued. Each accepted call wires the handlers to a new worker.
            /// </summary>
            public void Start(TheMovieDBTool tool, long movieID)
            {
                if (_worker != null)
                    return;

                _worker = new BackgroundWorker();
                _worker.WorkerSupportsCancellation = true;
                _worker.WorkerReportsProgress = true;
                _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
                _worker.ProgressChanged += new ProgressChangedEventHandler(_worker_ProgressChanged);
                _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);

                // Progress is reset before the worker starts, so subscribers see 0 even if the
                // fetch finishes at once.
                NotifyOnProgress(0);
                _worker.RunWorkerAsync(new RequestParameters_Movie(tool, movieID));
            }

            /// <summary>
            /// Uses the same busy guard as the movie overload. The episode range is normalized
            /// before use, and the worker receives the full list of episode numbers.
            /// </summary>
            public void Start(TheMovieDBTool tool, long tvShowID, int season, int episode_first, int episode_last)
            {
                if (_worker != null)
                    return;

                _worker = new BackgroundWorker();
                _worker.WorkerSupportsCancellation = true;
                _worker.WorkerReportsProgress = true;
                _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
                _worker.ProgressChanged += new ProgressChangedEventHandler(_worker_ProgressChanged);
                _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);

                NotifyOnProgress(0);

                // A reversed range collapses to its first episode; for example, 5..2 becomes 5..5.
                if (episode_last < episode_first)
                    episode_last = episode_first;

                // A range of more than 21 episodes is not truncated but collapses to the first
                // episode. For example, 3..30 becomes 3..3 because 23 < 30, while 3..23 keeps all
                // 21 episodes.
                if ((episode_first + 20) < episode_last)
                    episode_last = episode_first;

                List<int> episodes = new List<int>();
                for (int e = episode_first; e <= episode_last; e++)
                    episodes.Add(e);
                _worker.RunWorkerAsync(new RequestParameters_TVShow(tool, tvShowID, season, episodes));
            }

            /// <summary>
            /// Only requests cancellation. The TV loop checks the flag between episodes, so a movie
            /// fetch, or an episode fetch already under way, still runs to its end.
            /// </summary>
            public void Cancel()
            {
                if (_worker != null)
                    _worker.CancelAsync();
            }
        #endregion

        #region Background Worker
            /// <summary>
            /// Runs on a pool thread. Both argument type checks run, but only the one matching the
            /// argument's type does any work; if neither matches, the result stays null.
            /// </summary>
            private void _worker_DoWork(object sender, DoWorkEventArgs e)
            {
                BackgroundWorker worker = sender as BackgroundWorker;

                this.Log("Starting metadata retrieval thread...");

                DateTime start = DateTime.Now;
                IdentificationInformation result = null;

                RequestParameters_Movie rpm = e.Argument as RequestParameters_Movie;
                if (rpm != null)
                {
                    try
                    {
                        Movie mv = rpm.Tool.FetchMovie(rpm.MovieID, rpm.Tool.PreferredLanguage);
                        if (mv != null)
                        {
                            string posterURL = rpm.Tool.PosterUrl(100, mv.poster_path);
                            Uri poster = null;
                            // An unparsable poster URL leaves poster null instead of failing the
                            // request.
                            try { poster = new Uri(posterURL); }
                            catch { }
                            result = MetadataMigrationTool.NewIdentificationInformation(mv, poster);
                        }
                    }
                    catch (Exception) { throw; }                    
                }

                // A TV show request...
                RequestParameters_TVShow rpt = e.Argument as RequestParameters_TVShow;
                if (rpt != null)
                {
                    try
                    {
                        TVShow ts = rpt.Tool.FetchTVShow(rpt.TVShowID, rpt.Tool.PreferredLanguage);
                        if (ts != null)
                        {
                            // First we create a IdentificationInformation instance shell with the TV show information...
                            string posterURL = rpt.Tool.PosterUrl(100, ts.poster_path);
                            Uri poster = null;
                            try { poster = new Uri(posterURL); }
                            catch { }

                            // Episodes always has at least one entry, so index 0 is valid. The
                            // first episode and the show's content rating form the result shell.
                            // A first episode the service lacks ends the request with an error.
                            Episode ep_start = rpt.Tool.FetchTVEpisode(ts.id, rpt.Season, rpt.Episodes[0]);
                            if (ep_start != null)
                            {
                                // The content rating is fetched once and reused for the shell and
                                // for every episode added later.
                                ContentRatings cr = rpt.Tool.FetchTVContentRating(rpt.TVShowID, rpt.Tool.PreferredLanguage);
                                result = MetadataMigrationTool.NewIdentificationInformation(ts, ep_start, poster, cr);

                                // We use a for loop so we can select the Episodes we want to load.
                                for (int i = 1; i < rpt.Episodes.Count; i++)
                                {
                                    // Cancellation is checked before each extra episode. The
                                    // episodes merged so far stay in result, but
                                    // RunWorkerCompleted cannot read a cancelled run's result.
                                    if (worker.CancellationPending)
                                    {
                                        e.Cancel = true;
                                        break;
                                    }

                                    Episode ep = rpt.Tool.FetchTVEpisode(ts.id, rpt.Season, rpt.Episodes[i]);
                                    // After the first episode, any episode the service lacks is
                                    // skipped instead of failing the run.
                                    if (ep != null)
                                        result = MetadataMigrationTool.AddIdentificationInformation(result, ep, cr);
                                }
                            }
                            else
                                throw new KeyNotFoundException("Season " + rpt.Season + " has no episode " + rpt.Episodes[0] + ".");
                        }
                    }
                    catch (Exception) { throw; }
                }

                // Reached only when no fetch threw; a failed run reports no timing.
                e.Result = new RequestResult(start, DateTime.Now, result);

                this.Log("Import thread complete. (" + ((RequestResult)e.Result).Delta.TotalSeconds.ToString() + " sec)");
            }

            /// <summary>
            /// Forwards the worker's percentage unchanged to OnProgress subscribers.
            /// </summary>
            private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                NotifyOnProgress(e.ProgressPercentage);
            }

            /// <summary>
            /// Runs on the thread that started the worker when that thread has a synchronization
            /// context. Clearing _worker first lets an OnComplete handler start the next fetch.
            /// </summary>
            private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                _worker = null;

                TimeSpan elapsed = TimeSpan.Zero;
                // RunWorkerCompletedEventArgs.Result throws when the run was cancelled or failed.
                // These guards therefore leave elapsed at zero and result null in those cases.
                try { elapsed = (e.Result as RequestResult).Delta; }
                catch { }

                IdentificationInformation result = null;
                try { result = (e.Result as RequestResult).Result; }
                catch { }

                // A failed or cancelled run drops progress back to 0. A successful run reports
                // 10000 as its finished value and passes a null error.
                if (e.Cancelled || e.Error != null)
                {
                    NotifyOnProgress(0);
                    if (e.Cancelled)
                        NotifyOnComplete(result, elapsed, true, null);
                    else
                        NotifyOnComplete(result, elapsed, false, e.Error);
                }
                else
                {
                    NotifyOnProgress(10000);
                    NotifyOnComplete(result, elapsed, false, e.Error);
                }
            }
        #endregion
    }
}
