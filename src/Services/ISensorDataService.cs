/*
 * Contract for a bindable store of hardware names, static hardware info and current CPU, GPU,
 * memory, disk and network readings. INotifyPropertyChanged lets views observe changes to them.
 */
using HWiNFO_Monitor.Models.Hardware;
using HWiNFO_Monitor.Models.Sensors;
using System.ComponentModel;

namespace HWiNFO_Monitor.Services
{
    public interface ISensorDataService : INotifyPropertyChanged
    {
        string CpuName { get; set; }
        string GpuName {  get; set; }
        string MemoryName { get; set; }
        string MotherBoardName { get; set; }
        StaticHardwareInfo StaticHardwareInfo { get; set; }
        /// <summary>
        /// Each reading is a ReadingValue with a public setter, so any holder of the interface can
        /// replace it.
        /// </summary>
        ReadingValue CpuLoad { get; set; }
        ReadingValue CpuTemp { get; set; }
        ReadingValue CpuFreq { get; set; }
        ReadingValue CpuFanSpeed { get; set; }
        ReadingValue GpuLoad { get; set; }
        ReadingValue GpuTemp { get; set; }
        ReadingValue GpuFreq { get; set; }
        ReadingValue GpuFanSpeed { get; set; }
        ReadingValue GpuMemoryUsage { get; set; }
        ReadingValue MemoryLoad { get; set; }
        ReadingValue DiskLoad { get; set; }
        ReadingValue NetUpload { get; set; }
        ReadingValue NetDownload { get; set; }
    }
}
