/*
 * Copies the HWiNFO service's static info and each sensor refresh into ISensorDataService, where
 * CommProtocolService reads them to answer the display, and keeps the main window so it can be
 * restored from the tray. The static info must be in place before sensor updates are useful:
 * OnSensorDataUpdated reads the service's StaticInfo to pick the GPU load sensor and the drive.
 * ShowWindowCommand does nothing until InitializeWindow has passed in the window.
 */
using HWiNFO_Monitor.Models.Hardware;
using HWiNFO_Monitor.Models.Sensors;
using HWiNFO_Monitor.Services;
using HWiNFO_Monitor.Services.HWiNFO;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;

namespace HWiNFO_Monitor.ViewModels
{
    /// <summary>
    /// View model of the main window: turns the service's static info and each sensor refresh into
    /// the bindable values of ISensorDataService, and restores the window from the tray.
    /// </summary>
    public class MainWindowViewModel : BindableBase
    {
        /// <summary>
        /// Public so MainWindow can read CloseAction when its close button is pressed.
        /// </summary>
        public readonly ISettingService _settingService;
        private readonly IHWiNfoService _hwiNfoService;
        private readonly ISensorDataService _sensorDataService;
        private Window? _window;

        /// <summary>
        /// This class only ever sets it to false, in ShowWindow.
        /// </summary>
        private bool _isMinimizedToTray;
        public bool IsMinimizedToTray
        {
            get => _isMinimizedToTray;
            set => SetProperty(ref _isMinimizedToTray, value);
        }

        public DelegateCommand ShowWindowCommand { get; }

        public MainWindowViewModel(IHWiNfoService hwiNfoService, ISensorDataService sensorDataService, ISettingService settingService)
        {
            _hwiNfoService = hwiNfoService;
            _sensorDataService = sensorDataService;
            _settingService = settingService;
            ShowWindowCommand = new DelegateCommand(ShowWindow);
            // Both handlers are attached before the replay below, so the replayed static info
            // reaches OnStaticInfoUpdated.
            _hwiNfoService.StaticInfoUpdated += OnStaticInfoUpdated;
            _hwiNfoService.SensorDataUpdated += OnSensorDataUpdated;
            // The static info was loaded before this view model existed, so it is asked for again.
            _hwiNfoService.NotifyExistingStaticInfo();
        }

        public void InitializeWindow(Window window)
        {
            _window = window;
        }

        private void ShowWindow()
        {
            if (_window == null) return;
            // Show makes a hidden window visible, setting Normal undoes a minimized state, and
            // Activate then brings it to the foreground.
            _window.Show();
            _window.WindowState = WindowState.Normal;
            _window.Activate();
            IsMinimizedToTray = false;
        }

        private void OnStaticInfoUpdated(StaticHardwareInfo info)
        {
            // The whole object is stored as well, because CommProtocolService reads the computer
            // name, memory size and GPU memory from it.
            _sensorDataService.StaticHardwareInfo = info;
            _sensorDataService.CpuName = info.Cpu.Name;
            _sensorDataService.GpuName = info.Gpu.Name;
            _sensorDataService.MotherBoardName = info.Motherboard.Model;
            // With a module listed, Manufacturer A and Type B give the name "A B"; with none, the
            // total size text stands in.
            var module = info.Memory.Modules.FirstOrDefault();
            _sensorDataService.MemoryName = module != null ? $"{module.Manufacturer} {module.Type}" : info.Memory.TotalSize;
        }

        private void OnSensorDataUpdated(DynamicSensorData data)
        {
            // Read on every refresh rather than cached, so a later static info update changes
            // which GPU sensor and drive are used.
            var info = _hwiNfoService.StaticInfo;
            // These are the 13 values that CommProtocolService packs, in this same order, into its
            // readings answer; a value added there also has to be set here.
            _sensorDataService.CpuLoad = SensorDataHelper.GetSensorReadingData(data, EDEVICE_TYPE.DEVICE_TYPE_CPU_TOTAL_USAGE);
            _sensorDataService.CpuTemp = SensorDataHelper.GetSensorReadingData(data, EDEVICE_TYPE.DEVICE_TYPE_CPU_TEMP);
            // Unlike the others, this value comes from CalcUniversalCoreClockAvg rather than a
            // single sensor lookup, and its MHz unit is set here instead of being taken from a
            // reading.
            _sensorDataService.CpuFreq = new ReadingValue { Value = SensorDataHelper.CalcUniversalCoreClockAvg(data), Unit = "MHz" };
            _sensorDataService.CpuFanSpeed = SensorDataHelper.GetSensorReadingData(data, EDEVICE_TYPE.DEVICE_TYPE_CPU_FAN);
            // On an integrated GPU the helper files the usage under D3D usage.
            _sensorDataService.GpuLoad = SensorDataHelper.GetSensorReadingData(data,
                info.Gpu.EGpuType == GPU_TYPE.GPU_TYPE_DISCRETE ? EDEVICE_TYPE.DEVICE_TYPE_GPU_CORE_USAGE : EDEVICE_TYPE.DEVICE_TYPE_GPU_D3D_USAGE);
            _sensorDataService.GpuTemp = SensorDataHelper.GetSensorReadingData(data, EDEVICE_TYPE.DEVICE_TYPE_GPU_TEMP);
            _sensorDataService.GpuFreq = SensorDataHelper.GetSensorReadingData(data, EDEVICE_TYPE.DEVICE_TYPE_GPU_CORE_CLK);
            _sensorDataService.GpuFanSpeed = SensorDataHelper.GetSensorReadingData(data, EDEVICE_TYPE.DEVICE_TYPE_GPU_FAN);
            _sensorDataService.GpuMemoryUsage = SensorDataHelper.GetSensorReadingData(data, EDEVICE_TYPE.DEVICE_TYPE_GPU_MEM_USAGE);
            _sensorDataService.MemoryLoad = SensorDataHelper.GetSensorReadingData(data, EDEVICE_TYPE.DEVICE_TYPE_MEM_USAGE);
            // With no drive in the static info, an empty ReadingValue is set and the helper is not
            // called.
            var drive = info.Drives.FirstOrDefault();
            _sensorDataService.DiskLoad = drive != null
                ? SensorDataHelper.GetSensorReadingData(data, EDEVICE_TYPE.DEVICE_TYPE_DISK_TOTAL_ACTIVE, drive.SerialNumber)
                : new ReadingValue();
            _sensorDataService.NetUpload = SensorDataHelper.GetSensorReadingData(data, EDEVICE_TYPE.DEVICE_TYPE_NET_CUR_UP);
            _sensorDataService.NetDownload = SensorDataHelper.GetSensorReadingData(data, EDEVICE_TYPE.DEVICE_TYPE_NET_CUR_DL);
        }
    }
}
