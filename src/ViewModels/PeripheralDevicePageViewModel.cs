/*
 * Backs a page that upgrades a peripheral device's firmware over OTA. The user picks a .bin
 * package, the OTA service loads it, and the user then starts the upgrade. Service events drive
 * the page state: status events set IsUpgrading and refresh the start and cancel commands,
 * progress events move the percentage, and device-info and USB events update DeviceInfo and the
 * connection flag. A one-second timer shows the elapsed time, measured from a start time that
 * StartOta sets and that cancel, error and completion clear. The constructor subscribes the
 * handlers and Dispose removes them and releases the timer.
 */
using HWiNFO_Monitor.Services.CommProtocol;
using HWiNFO_Monitor.Services.DeviceINFO;
using HWiNFO_Monitor.Services.OTA;
using HWiNFO_Monitor.Services.USB;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation.Regions;
using System;
using System.Timers;
using System.Windows;
using Timer = System.Timers.Timer;

namespace HWiNFO_Monitor.ViewModels
{
    public class PeripheralDevicePageViewModel : BindableBase, IDisposable,INavigationAware
    {
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IOtaService _otaService;
        private readonly IUsbService _usbService;
        /// <summary>
        /// Filled only by DeviceInfoUpdated; while it is null, StartOta does nothing.
        /// </summary>
        private PeripheralDeviceInfo _deviceInfo;

        public PeripheralDeviceInfo DeviceInfo
        {
            get => _deviceInfo;
            set => SetProperty(ref _deviceInfo, value);
        }
        /// <summary>
        /// An empty path keeps the start command disabled through CanStartOta.
        /// </summary>
        private string _binFilePath=string.Empty;
        public string BinFilePath
        {
            get => _binFilePath;
            set => SetProperty(ref _binFilePath, value);
        }
        private string _statusMessage;

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }
        private double _progressPercentage;

        public double ProgressPercentage
        {
            get => _progressPercentage;
            set => SetProperty(ref _progressPercentage, value);
        }
        /// <summary>
        /// Only status events set this flag. Setting it does not refresh the commands on its own,
        /// so every handler that changes it calls RaiseCanExecuteChanged afterwards.
        /// </summary>
        private bool _isUpgrading;

        public bool IsUpgrading
        {
            get => _isUpgrading;
            set => SetProperty(ref _isUpgrading, value);
        }
        public DelegateCommand StartOtaCommand { get; }
        public DelegateCommand LoadBinPackCommand { get; }
        public DelegateCommand CancelOtaCommand { get; }

        private bool _isUsbConnectionStatus;
        public bool IsUsbConnectionStatus
        {
            get { return _isUsbConnectionStatus; }
            set { SetProperty(ref _isUsbConnectionStatus, value); }
        }
        /// <summary>
        /// Null means no upgrade is being timed. It is written on the UI thread and read on the
        /// timer's thread.
        /// </summary>
        private DateTime? _otaStartTime;
        private Timer _otaTimer;
        private string _otaElapsedTime = "耗时: 00:00";
        public string OtaElapsedTime
        {
            get => _otaElapsedTime;
            set => SetProperty(ref _otaElapsedTime, value);
        }
        public PeripheralDevicePageViewModel(IDeviceInfoService deviceInfoService, IOtaService otaService, IUsbService usbService)
        {
            _otaService = otaService;
            _deviceInfoService = deviceInfoService;
            _usbService = usbService;
            StartOtaCommand = new DelegateCommand(StartOta, CanStartOta);
            LoadBinPackCommand = new DelegateCommand(LoadBinPack);
            CancelOtaCommand = new DelegateCommand(CancelOta, CanCancelOta);
            // Subscribed before RequestLatestInfo so that the answer reaches OnDeviceInfoUpdated
            // even if it is raised during that call.
            _deviceInfoService.DeviceInfoUpdated += OnDeviceInfoUpdated;
            
            _otaService.ProgressChanged += OnOtaProgressChanged;
            _otaService.StatusChanged += OnOtaStatusChanged;
            _usbService.ConnectionChanged += OnUsbConnectionChanged;

            // The result arrives later through DeviceInfoUpdated, not as a return value.
            _deviceInfoService.RequestLatestInfo();
            //初始化计时器
            InitializeOtaTimer();
            //初始化状态
            IsUsbConnectionStatus = false;
        }      
        private void InitializeOtaTimer()
        {
            _otaTimer = new Timer(1000); // 每秒更新一次
            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
            // UpdateOtaElapsedTime marshals its property write to the dispatcher.
            _otaTimer.Elapsed += (s, e) => UpdateOtaElapsedTime();
            _otaTimer.AutoReset = true;
        }

        private void UpdateOtaElapsedTime()
        {
            // Stop clears the start time, so a tick already queued when the timer stops leaves the
            // displayed text unchanged.
            // Read once, as the UI thread may clear it between the check and the read.
            var otaStartTime = _otaStartTime;
            if (otaStartTime.HasValue)
            {
                var elapsed = DateTime.Now - otaStartTime.Value;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The format shows only the minutes and seconds parts: 75 seconds shows as
                    // "01:15", and 3700 seconds (1 h 1 min 40 s) shows as "01:40".
                    OtaElapsedTime = $"耗时: {elapsed:mm\\:ss}";
                });
            }
        }

        private void StartOtaTimer()
        {
            // The start time is set before the timer starts, so the first tick already has a value
            // to measure from.
            _otaStartTime = DateTime.Now;
            OtaElapsedTime = "耗时: 00:00";
            _otaTimer?.Start();
        }

        private void StopOtaTimer()
        {
            _otaTimer?.Stop();
            _otaStartTime = null;
        }
        /// <summary>
        /// This is async void, so any exception from loading must be caught here or it would escape
        /// to the dispatcher. A cancelled dialog leaves the path and the status unchanged.
        /// </summary>
        private async void LoadBinPack()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "BIN文件 (*.bin)|*.bin|所有文件 (*.*)|*.*",
                Title = "选择OTA升级包"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                BinFilePath = openFileDialog.FileName;

                try
                {
                    var success = await _otaService.LoadBinFileAsync(BinFilePath);
                    if (success && _otaService.PackageInfo != null)
                    {
                        var pkgInfo = _otaService.PackageInfo;
                        // x8 prints the version as eight hex digits; for example, 258 becomes
                        // "00000102".
                        StatusMessage = $"已加载: {pkgInfo.DeviceName} v{pkgInfo.Version:x8} ({pkgInfo.PackageCount}个包)";
                       
                        // The path is now set, so start may become enabled if no upgrade is
                        // running.
                        StartOtaCommand.RaiseCanExecuteChanged();
                    }
                    else
                    {
                        StatusMessage = "加载BIN文件失败";
                    }
                }
                catch (Exception ex)
                {
                    StatusMessage = $"加载失败: {ex.Message}";
                }
            }
        }

        private async void StartOta()
        {
            // With no device info, the click has no effect and no message is shown.
            if (DeviceInfo != null)
            {
                // The timer starts before the await, and IsUpgrading waits for the service's
                // Upgrading status rather than being set here.
                StartOtaTimer();
                await _otaService.StartOtaUpgradeAsync();
            }
        }

        private bool CanStartOta()
        {
            // For example, a loaded path with no upgrade running gives true, and either an empty
            // path or a running upgrade gives false.
            return !string.IsNullOrEmpty(BinFilePath) && !IsUpgrading;
        }

        private bool CanCancelOta()
        {
            return IsUpgrading;
        }
        /// <summary>
        /// Only the timer stops at once. IsUpgrading stays true until the service reports Error or
        /// Completed, which are the only statuses that clear it.
        /// </summary>
        private void CancelOta()
        {
            _otaService.CancelUpgrade();
            StatusMessage = "OTA升级取消中...";
            StopOtaTimer();
        }
        #region event handler
        private void OnOtaStatusChanged(object sender, OtaStatusEventArgs e)
        {
            // Invoke runs the update on the UI thread and waits for it, so the handler works
            // whichever thread raises the event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                StatusMessage = e.Message;

                // Any status not listed here changes only the message.
                switch (e.Status)
                {
                    // An error ends the upgrade, so start is offered again for a retry.
                    case OtaStatus.Error:
                        IsUpgrading = false;
                        StopOtaTimer();
                        StartOtaCommand.RaiseCanExecuteChanged();
                        CancelOtaCommand.RaiseCanExecuteChanged();
                        break;
                    case OtaStatus.Completed:
                        // Forces the bar to full even if the last progress event reported less.
                        ProgressPercentage = 100;
                        IsUpgrading = false;
                        StopOtaTimer();
                        StartOtaCommand.RaiseCanExecuteChanged();
                        CancelOtaCommand.RaiseCanExecuteChanged();
                        break;
                    case OtaStatus.Upgrading:
                        IsUpgrading = true;
                        StartOtaCommand.RaiseCanExecuteChanged();
                        CancelOtaCommand.RaiseCanExecuteChanged();
                        break;
                }
            });
        }

        private void OnOtaProgressChanged(object sender, OtaProgressEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgressPercentage = e.Percentage;
                // F1 rounds to one decimal; for example, 37 of 120 with a percentage of 30.833
                // shows "37/120 (30.8%)".
                StatusMessage = $"升级进度: {e.Current}/{e.Total} ({e.Percentage:F1}%)";
            });
        }

        private void OnDeviceInfoUpdated(object sender, PeripheralDeviceInfo deviceInfo)
        {
             DeviceInfo = deviceInfo;
        }
        private void OnUsbConnectionChanged(object sender, DeviceConnectionEventArgs e)
        {
            IsUsbConnectionStatus = e.IsConnected;
        }
        #endregion
        /// <summary>
        /// Unsubscribing stops the longer-lived services from holding references to this view model
        /// and calling into it after disposal.
        /// </summary>
        public void Dispose()
        {
            _deviceInfoService.DeviceInfoUpdated -= OnDeviceInfoUpdated;
            _otaService.ProgressChanged -= OnOtaProgressChanged;
            _otaService.StatusChanged -= OnOtaStatusChanged;
            _usbService.ConnectionChanged -= OnUsbConnectionChanged;
            _otaTimer?.Stop();
            _otaTimer?.Dispose();
        }
        #region INavigationAware
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Reads the current state directly, since the connection may have changed while no
            // event reached this view model.
            IsUsbConnectionStatus = _usbService.IsConnected;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes navigation always reuse this instance.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
           
        }
        #endregion
    }
}
