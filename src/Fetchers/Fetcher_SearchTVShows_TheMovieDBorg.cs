/*
 * Runs a TV-show title search against the TheMovieDB tool on a BackgroundWorker and reports back
 * through progress and completion events. Start packs the query into RequestParameters and hands
 * it to the worker. _worker_DoWork pages through the search and converts each JSON entry into a
 * generic entry. It returns a RequestResult that _worker_RunWorkerCompleted unpacks into
 * OnComplete. The _worker field doubles as the busy flag: it is set in Start and cleared on
 * completion, so only one search runs per instance at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Alvotor.Logging;
using Alvotor.MetadataServices.Generic;
using Alvotor.MetadataServices.TheMovieDB.org;
using JSON = Alvotor.MetadataServices.TheMovieDB.org.JSON;

namespace EltaTo.AMS.VideoImportUtility2.Fetchers
{
  public class Fetcher_SearchTVShows_TheMovieDBorg
  {
    #region Types Definitions
    public delegate void ProgressDelegate(object sender, double progress);
    public delegate void CompleteDelegate(Object sender, List<SearchTVShows_Entry> results, TimeSpan time, bool cancelled, Exception error);
    #endregion

    #region Definitions
    private LogMessageSource _logSource = new LogMessageSource("Metadata Movie Search Agent", "Core");
    public LogLevel _logFilter = LogLevel.Warning;

    private BackgroundWorker _worker = null;
    #endregion

    #region Logging
    public LogMessageSource LogSource
    {
      get { return _logSource; }
      set { _logSource = value; }
    }

    public LogLevel LogFilter
    {
      get { return _logFilter; }
      set { _logFilter = value; }
    }

    /// <summary>
    /// A message is written only when its level is not below _logFilter; a call without a level
    /// uses LogLevel.All.
    /// </summary>
    protected void Log(string message, LogLevel level = LogLevel.All)
    {
      if (level < _logFilter)
        return;

      Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
    }
    #endregion

    #region Custom Events
    object _eventLocker = new object();

    /// <summary>
    /// Recreates the lock object if it is null, so the event accessors always have something to
    /// lock on.
    /// </summary>
    protected object EventLocker
    {
      get
      {
        if (_eventLocker == null)
          _eventLocker = new object();

        return _eventLocker;
      }
    }

    protected ProgressDelegate _onProgress = null;
    public event ProgressDelegate OnProgress
    {
      add { lock (EventLocker) _onProgress += value; }
      // Passing null to remove clears every handler instead of removing one.
      remove  { lock (EventLocker) if (value == null) _onProgress = null; else _onProgress -= value; }
    }

    /// <summary>
    /// Copies the delegate under the lock and invokes the copy outside it, so a handler that
    /// unsubscribes concurrently cannot null the field between the check and the call, and the
    /// callback never runs while the lock is held.
    /// </summary>
    protected virtual void NotifyOnProgress(double progress)
    {
      ProgressDelegate localCallbackEvent;

      lock (EventLocker)
        localCallbackEvent = _onProgress;

      if (localCallbackEvent != null)
        localCallbackEvent(this, progress);
    }

    protected CompleteDelegate _onComplete = null;
    public event CompleteDelegate OnComplete
    {
      add { lock (EventLocker) _onComplete += value; }
      remove { lock (EventLocker) if (value == null) _onComplete = null; else _onComplete -= value; }
    }

    protected virtual void NotifyOnComplete(List<SearchTVShows_Entry> results, TimeSpan time, bool cancelled, Exception error)
    {
      CompleteDelegate localCompleteEvent;

      lock (EventLocker)
        localCompleteEvent = _onComplete;

      if (localCompleteEvent != null)
        localCompleteEvent(this, results, time, cancelled, error);
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Silently ignored while a search is still running. Progress is reset to 0 before the worker
    /// starts.
    /// </summary>
    public void Start(TheMovieDBTool tool, string query, int year, bool all)
    {
      if (_worker != null)
        return;

      _worker = new BackgroundWorker();
      _worker.WorkerSupportsCancellation = true;
      _worker.WorkerReportsProgress = true;
      _worker.DoWork += _worker_DoWork;
      _worker.ProgressChanged += _worker_ProgressChanged;
      _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
      NotifyOnProgress(0);
      _worker.RunWorkerAsync(new RequestParameters(tool, query, year, all));
    }

    /// <summary>
    /// CancelAsync only sets a flag; the search stops once DoWork next checks it after an entry,
    /// and does nothing when no search is running.
    /// </summary>
    public void Cancel()
    {
      if (_worker == null)
        return;

      _worker.CancelAsync();
    }
    #endregion

    #region Private Methods
    public class RequestParameters
    {
      public TheMovieDBTool Tool { get { return _tool; } }
      public string Query { get { return _query; } }
      public int Year { get { return _year; } }
      public bool All { get { return _all; } }

      public RequestParameters(TheMovieDBTool tool, string query, int year, bool all)
      {
        _tool = tool;
        _query = query;
        _year = year;
        _all = all;
      }

      private TheMovieDBTool _tool;
      private string _query;
      private int _year;
      private bool _all;
    }

    public class RequestResult
    {
      private DateTime _start;
      private DateTime _stop;

      public DateTime Start { get { return _start; } }
      public DateTime Stop { get { return _stop; } }
      public List<SearchTVShows_Entry> Results { get { return _results; } }

      private List<SearchTVShows_Entry> _results = new List<SearchTVShows_Entry>();

      public RequestResult(DateTime start, DateTime stop, List<SearchTVShows_Entry> results)
      {
        _start = start;
        _stop = stop;
        _results = results;
      }

      /// <summary>
      /// For example, Start 10:00:00 and Stop 10:00:03.5 give a Delta of 3.5 seconds.
      /// </summary>
      public TimeSpan Delta { get { return Stop - Start; } }
    }

    private void _worker_DoWork(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker worker = sender as BackgroundWorker;

      Log("Starting metadata retrieval thread...");

      RequestParameters requestParameters = e.Argument as RequestParameters;

      // The exception is caught by the BackgroundWorker and delivered as e.Error in the completion
      // handler.
      if (requestParameters == null)
        throw new ArgumentNullException("Thread Parameters Missing");

      DateTime start = DateTime.Now;

      List<SearchTVShows_Entry> results = new List<SearchTVShows_Entry>();

      try
      {
        int page = 1;
        // total_pages stays 1 unless All is set, so without All only page 1 is fetched. With All
        // and a first response reporting 3 pages, pages 1, 2 and 3 are requested in turn.
        int total_pages = 1;
        do
        {
          JSON.SearchTVShows requestResult;
          requestResult = requestParameters.Tool.SearchTVShows(requestParameters.Query, requestParameters.Tool.PreferredLanguage, requestParameters.Year, page);

          if (requestParameters.All)
            total_pages = requestResult.total_pages;
            
          foreach (JSON.SearchTVShows_Entry entry in requestResult.results)
          {
            SearchTVShows_Entry genericEntry = new SearchTVShows_Entry(entry);
            genericEntry.ArtUrl = requestParameters.Tool.PosterUrl(0, entry.poster_path);
            
            results.Add(genericEntry);

            // Cancellation is checked after each entry is added, so the entry in hand is kept and
            // the remaining entries and pages are skipped.
            if (worker.CancellationPending)
            {
              e.Cancel = true;
              break;
            }
          }

          page++;
        } 
        while (page <= total_pages && !e.Cancel);
      }
      catch (Exception)
      {
        // A failed page ends the search, and the error reaches the completion handler as e.Error.
        throw;
      }

      e.Result = new RequestResult(start, DateTime.Now, results);

      Log("Import thread complete. (" + ((RequestResult)e.Result).Delta.TotalSeconds + " sec)");
    }

    private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      NotifyOnProgress(e.ProgressPercentage);
    }

    private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Cleared first so a handler of OnComplete may call Start again.
      _worker = null;

      TimeSpan duration = TimeSpan.Zero;
      // RunWorkerCompletedEventArgs.Result throws when the work was cancelled or failed. In those
      // cases duration stays zero and results stay an empty list, so entries gathered before a
      // cancel are not passed on.
      try { duration = (e.Result as RequestResult).Delta; }
      catch { }

      List<SearchTVShows_Entry> results = new List<SearchTVShows_Entry>();
      try { results = (e.Result as RequestResult).Results; }
      catch { }

      // Either failure path resets progress to 0; a cancel is reported with no error even if one
      // also occurred.
      if (e.Cancelled || e.Error != null)
      {
        NotifyOnProgress(0);
        if (e.Cancelled)
          NotifyOnComplete(results, duration, true, null);
        else
          NotifyOnComplete(results, duration, false, e.Error);
      }
      else
      {
        // A successful run always sends 10000 as its final progress value, which is the only
        // progress reported besides the initial 0.
        NotifyOnProgress(10000);
        NotifyOnComplete(results, duration, false, e.Error);
      }
    }
    #endregion
  }
}
