/*
 * Holds the latest hardware snapshot as bindable properties: four name strings and a
 * StaticHardwareInfo that change rarely, plus thirteen ReadingValue readings for CPU, GPU, memory,
 * disk and network. It only stores values; the code that assigns them and the views that bind to
 * them share state through the ISensorDataService interface. Prism's BindableBase raises
 * PropertyChanged on each effective change.
 */
using HWiNFO_Monitor.Models.Hardware;
using Prism.Mvvm;

namespace HWiNFO_Monitor.Services
{
    public class SensorDataService : BindableBase, ISensorDataService
    {
        /// <summary>
        /// Backing fields are written only through the property setters below, so every change
        /// passes through SetProperty.
        /// </summary>
        private string _cpuName;
        private string _gpuName;
        private string _memoryName;
        private string _motherBoardName;
        private StaticHardwareInfo _staticHardwareInfo;
        // 动态数据属性
        private ReadingValue _cpuLoad;
        private ReadingValue _cpuTemp;
        private ReadingValue _cpuFreq;
        private ReadingValue _cpuFanSpeed;

        private ReadingValue _gpuLoad;
        private ReadingValue _gpuTemp;
        private ReadingValue _gpuFreq;
        private ReadingValue _gpuFanSpeed;
        private ReadingValue _gpuMemoryUsage;

        private ReadingValue _memoryLoad;
        private ReadingValue _diskLoad;
        private ReadingValue _netUpload;
        private ReadingValue _netDownload;

        // 静态数据属性
        public string CpuName
        {
            get => _cpuName;
            // SetProperty compares with the default equality comparer. Only on a difference does
            // it store the value and raise PropertyChanged with the caller's property name, so
            // assigning an equal string again notifies nothing.
            set => SetProperty(ref _cpuName, value);
        }

        public string GpuName
        {
            get => _gpuName;
            set => SetProperty(ref _gpuName, value);
        }

        public string MemoryName
        {
            get => _memoryName;
            set => SetProperty(ref _memoryName, value);
        }

        public string MotherBoardName
        {
            get => _motherBoardName;
            set => SetProperty(ref _motherBoardName, value);
        }
        public StaticHardwareInfo StaticHardwareInfo
        {
            get => _staticHardwareInfo;
            // Replacing the StaticHardwareInfo object notifies. Changes made inside the same
            // object do not pass through this setter.
            set => SetProperty(ref _staticHardwareInfo, value);
        }
        // 动态数据属性
        public ReadingValue CpuLoad
        {
            get => _cpuLoad;
            // Readings follow the same rule: an assignment notifies binders only when the new
            // ReadingValue is not equal to the stored one under its own equality.
            set => SetProperty(ref _cpuLoad, value);
        }

        public ReadingValue CpuTemp
        {
            get => _cpuTemp;
            set => SetProperty(ref _cpuTemp, value);
        }

        public ReadingValue CpuFreq
        {
            get => _cpuFreq;
            set => SetProperty(ref _cpuFreq, value);
        }

        public ReadingValue CpuFanSpeed
        {
            get => _cpuFanSpeed;
            set => SetProperty(ref _cpuFanSpeed, value);
        }
        public ReadingValue GpuLoad
        {
            get => _gpuLoad;
            set => SetProperty(ref _gpuLoad, value);
        }
        public ReadingValue GpuTemp
        {
            get => _gpuTemp;
            set => SetProperty(ref _gpuTemp, value);
        }
        public ReadingValue GpuFreq
        {
            get => _gpuFreq;
            set => SetProperty(ref _gpuFreq, value);
        }
        public ReadingValue GpuFanSpeed
        {
            get => _gpuFanSpeed;
            set => SetProperty(ref _gpuFanSpeed, value);
        }
        public ReadingValue GpuMemoryUsage { 
            get => _gpuMemoryUsage;
            set => SetProperty(ref _gpuMemoryUsage, value);
        }

        public ReadingValue MemoryLoad
        {
            get => _memoryLoad;
            set => SetProperty(ref _memoryLoad, value);
        }

        public ReadingValue DiskLoad
        {
            get => _diskLoad;
            set => SetProperty(ref _diskLoad, value);
        }

        public ReadingValue NetUpload
        {
            get => _netUpload;
            set => SetProperty(ref _netUpload, value);
        }

        public ReadingValue NetDownload
        {
            get => _netDownload; 
            set => SetProperty(ref _netDownload, value);
        }
    }
}
