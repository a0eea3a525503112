/*
 * Wraps the HWiNFO SDK manager for a WPF app. InitializeAsync starts the SDK on the thread pool,
 * then turns a generated XML report into static hardware info and takes one sensor read to build
 * the key cache. StartDataRefreshAsync then polls sensors once a second. Each read fills a back
 * buffer that is swapped into SensorData under SensorDataLock, and events are raised through the
 * UI dispatcher. StopAsyncTask or Dispose cancels the loop and releases the manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using HWiNFO_Monitor.Models.Hardware;
using HWiNFO_Monitor.Models.Sensors;
using HWinfo_SDK;

namespace HWiNFO_Monitor.Services.HWiNFO
{
    public class HWiNfoService : IHWiNfoService, IDisposable
    {
        private readonly HWiNFO_Manager _hwiNfoManager = new();
        private bool _isCacheBuilt = false;
        private bool _isInitialized = false;
        /// <summary>
        /// Stays unset until the first sensor notification runs on the dispatcher;
        /// FirstDataUpdateTask waits on it.
        /// </summary>
        private readonly ManualResetEventSlim _firstDataEvent = new(false);
        private CancellationTokenSource? _refreshCts;
        private Task? _refreshTask;
        private bool _isDisposed = false;

        public enum InitializationStatus { NotStarted, InProgress, Succeeded, Failed }
        public InitializationStatus Status { get; private set; } = InitializationStatus.NotStarted;
        /// <summary>
        /// Each access starts a new thread-pool task that blocks until the first update; once the
        /// event is set, new tasks finish at once.
        /// </summary>
        public Task FirstDataUpdateTask => Task.Run(() => _firstDataEvent.Wait());

        public StaticHardwareInfo StaticInfo { get; private set; } = new();
        public bool IsStaticInfoInitialized { get; private set; } = false;

        private readonly object SensorDataLock = new();
        /// <summary>
        /// After each swap the previous SensorData object becomes this buffer and is rewritten on
        /// the next read, so a reference kept from an earlier event changes later.
        /// </summary>
        private DynamicSensorData _backBuffer = new();
        public DynamicSensorData SensorData { get; private set; } = new();

        public event Action<StaticHardwareInfo>? StaticInfoUpdated;
        public event Action<DynamicSensorData>? SensorDataUpdated;

        /// <summary>
        /// Returns true at once if already initialized. An SDK failure, or an exception while
        /// loading the report or cache, sets Failed, disposes the service and returns false.
        /// </summary>
        public async Task<bool> InitializeAsync()
        {
            if (_isInitialized) return true;
            Status = InitializationStatus.InProgress;
            if (!await Task.Run(() =>
            {
                try
                {
                    return _hwiNfoManager.Initialize();
                }
                catch (Exception)
                {
                    Status = InitializationStatus.Failed;
                    return false;
                }
            }))
            {
                Status = InitializationStatus.Failed;
                Dispose(true);
                return false;
            }
            try
            {
                // Static info is loaded first because BuildSensorCache passes StaticInfo to the
                // key cache.
                LoadStaticHardwareInfo();
                BuildSensorCache();
            }
            catch (Exception)
            {
                // A report that cannot be made or read fails the start like the SDK itself.
                Status = InitializationStatus.Failed;
                Dispose(true);
                return false;
            }
            _isInitialized = true;
            Status = InitializationStatus.Succeeded;
            return true;
        }

        /// <summary>
        /// Waits for the loop to end before disposing, so the manager is not released during a
        /// read.
        /// </summary>
        public async Task StopAsyncTask()
        {
            _refreshCts?.Cancel();
            if (_refreshTask != null)
            {
                try
                {
                    await _refreshTask;
                }
                catch (OperationCanceledException)
                { }
            }
            Dispose(true);
        }

        public async Task StartDataRefreshAsync(CancellationToken cancellationToken)
        {
            // Returns without starting the loop if initialization fails.
            if (!_isInitialized) if (!(await InitializeAsync())) return;
            // Linked to the caller's token, so either that token or StopAsyncTask and Dispose stop
            // the loop.
            _refreshCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _refreshTask = Task.Run(async () =>
            {
                // The first tick comes one second after start, so the first SensorDataUpdated is
                // about a second later. The read in BuildSensorCache raises no event.
                using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
                try
                {
                    // On cancellation WaitForNextTickAsync throws OperationCanceledException,
                    // which is caught so the task ends quietly.
                    while (await timer.WaitForNextTickAsync(_refreshCts.Token))
                    {
                        RefreshSensorData();
                        NotifySensorDataUpdated();
                    }
                }
                catch (OperationCanceledException)
                { }
            }, _refreshCts.Token);
        }

        private void LoadStaticHardwareInfo()
        {
            // The report is written next to the executable and deleted once parsed, or when
            // that fails. A failed delete is ignored.
            var reportFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XmlReport.xml");
            try
            {
                _hwiNfoManager.GenerateReport(reportFile);
                var analyzer = new XmlAnalyzer();
                analyzer.Parse(reportFile);
                StaticInfo = analyzer.HardwareInfo;
                IsStaticInfoInitialized = true;
            }
            finally
            {
                try { File.Delete(reportFile); } catch { }
            }
            // Dispatcher.Invoke blocks until the StaticInfoUpdated handlers have run on the UI
            // thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                StaticInfoUpdated?.Invoke(StaticInfo);
            });
        }

        private void RefreshSensorData()
        {
            // The callback gets one full set of readings; the buffers are only touched inside it,
            // under SensorDataLock.
            _hwiNfoManager.ReadSensors(data =>
            {
                lock (SensorDataLock)
                {
                    DynamicSensorData bufferData = _backBuffer;
                    lock (bufferData)
                    {
                        // SensorKey matches a reading across reads. Example: with keys A, B, C in
                        // the buffer and B, C, D read now, A is removed, B and C are replaced and
                        // D is added.
                        var newKeys = new HashSet<SensorKey>(
                            data.Select(r => new SensorKey(r))
                        );
                        // Keys missing from this read are removed from the back buffer, which
                        // becomes the front buffer after the swap.
                        var staleKeys = bufferData.AllReadings.Keys
                                                  .Except(newKeys)
                                                  .ToList();
                        foreach (var key in staleKeys)
                            bufferData.AllReadings
                                .TryRemove(key, out _);
                        foreach (var reading in data)
                        {
                            var key = new SensorKey(reading);
                            _backBuffer.AllReadings.AddOrUpdate(key, reading, (k, old) => reading);
                        }
                    }
                    // SensorDataLock is already held here; Monitor locks are reentrant on the same
                    // thread, so this does not block.
                    lock (SensorDataLock)
                    {
                        bufferData = _backBuffer;
                        var oldData = SensorData;
                        // Readers of SensorData now see the complete new set, and the old front
                        // object becomes the next back buffer.
                        SensorData = bufferData;
                        _backBuffer = oldData;
                    }
                }
            });
        }

        private void BuildSensorCache()
        {
            RefreshSensorData();
            // With no readings the cache is left unbuilt and _isCacheBuilt stays false.
            if (_isCacheBuilt || SensorData.AllReadings.IsEmpty)
                return;
            SensorDataHelper.BuildSensorKeyCache(SensorData.AllReadings, StaticInfo);
            _isCacheBuilt = true;
        }

        /// <summary>
        /// Lets a subscriber that attached after initialization receive static info; does nothing
        /// before the report has been parsed.
        /// </summary>
        public void NotifyExistingStaticInfo()
        {
            if (IsStaticInfoInitialized)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    StaticInfoUpdated?.Invoke(StaticInfo);
                });
            }
        }

        private void NotifySensorDataUpdated()
        {
            // Skipped once disposed or cancelled, so no update is raised after a stop is
            // requested.
            if (_isDisposed || _refreshCts?.IsCancellationRequested == true)
                return;

            // Also skipped when there is no application or its dispatcher is shutting down, since
            // Invoke could not run then.
            if (Application.Current == null || Application.Current.Dispatcher == null ||
                Application.Current.Dispatcher.HasShutdownStarted)
                return;

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Set on the UI thread just before the handlers run, which releases any
                // FirstDataUpdateTask waiting for the first update.
                if (!_firstDataEvent.IsSet)
                    _firstDataEvent.Set();
                SensorDataUpdated?.Invoke(SensorData);
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A repeat call does nothing, and the manager is released whatever the value of
            // disposing. A running refresh loop is cancelled first, so no later tick reads from
            // the released manager.
            if (_isDisposed)
                return;
            if (disposing)
            {
                _refreshCts?.Cancel();
                _refreshCts?.Dispose();
            }
            // An AccessViolationException thrown while releasing the manager is caught, so
            // _isDisposed is still set.
            try 
            {
                _hwiNfoManager.Dispose();
            }
            catch (AccessViolationException) { }
            _isDisposed = true;
        }
    }
}
