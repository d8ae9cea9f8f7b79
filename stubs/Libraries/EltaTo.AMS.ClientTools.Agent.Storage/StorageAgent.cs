// Stand-in for the EltaTo.AMS.ClientTools library: the agent that asks an AMS media server about its storage.
using System;
using System.Collections.Generic;
using EltaTo.Storage;

namespace EltaTo.AMS.ClientTools.Agent.Storage
{
    /// <summary>
    /// Asks the server for its storage report (GET storage/report) or for the locations with room
    /// for some bytes (GET storage/select). Events come on the thread that started the query.
    /// </summary>
    public class StorageAgent
    {
        public delegate void CompleteDelegate(object sender, bool cancelled, Exception error);
        public delegate void ReportAvailableDelegate(object sender, StorageLocationReport report);
        public delegate void LocationsSelectedDelegate(object sender, List<StorageLocation> locations);

        private readonly AgentWorker _worker;
        private readonly object _eventLocker = new object();
        private CompleteDelegate _onComplete;
        private ReportAvailableDelegate _onReportAvailable;
        private LocationsSelectedDelegate _onLocationsSelected;

        public StorageAgent(AMSServerAddress server)
        {
            _worker = new AgentWorker(server);
        }

        #region Events
        // Removing null detaches every handler at once.
        public event CompleteDelegate OnComplete
        {
            add { lock (_eventLocker) _onComplete += value; }
            remove { lock (_eventLocker) { if (value == null) _onComplete = null; else _onComplete -= value; } }
        }

        public event ReportAvailableDelegate OnReportAvailable
        {
            add { lock (_eventLocker) _onReportAvailable += value; }
            remove { lock (_eventLocker) { if (value == null) _onReportAvailable = null; else _onReportAvailable -= value; } }
        }

        public event LocationsSelectedDelegate OnLocationsSelected
        {
            add { lock (_eventLocker) _onLocationsSelected += value; }
            remove { lock (_eventLocker) { if (value == null) _onLocationsSelected = null; else _onLocationsSelected -= value; } }
        }

        private void NotifyOnComplete(bool cancelled, Exception error)
        {
            CompleteDelegate handler; lock (_eventLocker) handler = _onComplete;
            if (handler != null) handler(this, cancelled, error);
        }
        #endregion

        /// <summary>
        /// OnReportAvailable(report), then OnComplete.
        /// </summary>
        public void FetchReport()
        {
            _worker.Start(() =>
            {
                StorageLocationReport report = _worker.Get<StorageLocationReport>("storage/report");
                _worker.Raise(() =>
                {
                    ReportAvailableDelegate handler; lock (_eventLocker) handler = _onReportAvailable;
                    if (handler != null) handler(this, report);
                });
            }, NotifyOnComplete);
        }

        /// <summary>
        /// OnLocationsSelected(the locations with room for sizeInBytes, maybe none), then OnComplete.
        /// </summary>
        public void SelectLocations(MediaKind kind, ulong sizeInBytes)
        {
            _worker.Start(() =>
            {
                List<StorageLocation> locations = _worker.Get<StorageLocationReport>("storage/select?kind=" + kind + "&bytes=" + sizeInBytes).Locations ?? new List<StorageLocation>();
                _worker.Raise(() =>
                {
                    LocationsSelectedDelegate handler; lock (_eventLocker) handler = _onLocationsSelected;
                    if (handler != null) handler(this, locations);
                });
            }, NotifyOnComplete);
        }

        /// <summary>
        /// Stops the query; it ends with OnComplete(cancelled: true).
        /// </summary>
        public void Cancel()
        {
            _worker.Cancel();
        }
    }
}
