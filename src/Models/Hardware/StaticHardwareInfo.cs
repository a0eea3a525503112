/*
 * Gathers the per-part info objects and the two drive lists into one object, each part replaceable
 * whole through its setter. MainWindowViewModel and CommProtocolService read it after parsing.
 */
namespace HWiNFO_Monitor.Models.Hardware
{
    /// <summary>
    /// Everything the report tells about the PC. Each part starts as an empty instance, so readers
    /// never meet null before a report is parsed.
    /// </summary>
    public class StaticHardwareInfo : ObservableObject
    {
        private SystemInfo _system = new();
        private CpuInfo _cpu = new();
        private GpuInfo _gpu = new();
        private MotherboardInfo _motherboard = new();
        /// <summary>
        /// MainWindowViewModel builds the memory name from the first entry of Memory.Modules and
        /// falls back to Memory.TotalSize, which CommProtocolService also sends as the memory size
        /// field.
        /// </summary>
        private MemoryInfo _memory = new();
        private MonitorInfo _monitor = new();
        private NetworkInfo _network = new();
        /// <summary>
        /// Replacing a list goes through SetField, but adding to or removing from it in place
        /// passes through no setter here.
        /// </summary>
        private List<DiskInfo> _drives = new();
        private List<LogicalDrive> _logicalDrives = new();

        public SystemInfo System { get => _system; set => SetField(ref _system, value); }
        public CpuInfo Cpu { get => _cpu; set => SetField(ref _cpu, value); }
        public GpuInfo Gpu { get => _gpu; set => SetField(ref _gpu, value); }
        public MotherboardInfo Motherboard { get => _motherboard; set => SetField(ref _motherboard, value); }
        public MemoryInfo Memory { get => _memory; set => SetField(ref _memory, value); }
        public MonitorInfo Monitor { get => _monitor; set => SetField(ref _monitor, value); }
        public NetworkInfo Network { get => _network; set => SetField(ref _network, value); }
        /// <summary>
        /// MainWindowViewModel reads disk load only for the first entry, matched by its
        /// SerialNumber, so the order of this list decides which drive is shown.
        /// </summary>
        public List<DiskInfo> Drives { get => _drives; set => SetField(ref _drives, value); }
        public List<LogicalDrive> LogicalDrives { get => _logicalDrives; set => SetField(ref _logicalDrives, value); }
    }
}
