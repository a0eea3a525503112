/*
 * Holds the CPU facts for one machine: the descriptive values as text, the core counts and the
 * vendor as numbers, with every setter going through ObservableObject's SetField.
 */
namespace HWiNFO_Monitor.Models.Hardware
{
    public class CpuInfo : ObservableObject
    {
        /// <summary>
        /// The string fields start empty rather than null, so reading one before anything is set
        /// gives empty text.
        /// </summary>
        private string _name = string.Empty;
        private string _baseFrequency = string.Empty;
        private string _maxTurboFrequency = string.Empty;
        private string _maxTemperature = string.Empty;
        private string _tdp = string.Empty;
        private string _physicalCores = string.Empty;
        private string _logicalCores = string.Empty;
        /// <summary>
        /// The counts start at 0 until set, so a 0 here cannot be told apart from a value that was
        /// never filled in.
        /// </summary>
        private int _coreNum;
        private int _pCores;
        private int _eCores;
        /// <summary>
        /// Defaults to CPU_TYPE_OTHER, the zero member of the enum, until a vendor is set.
        /// </summary>
        private CPU_TYPE _cpuType;

        public string Name { get => _name; set => SetField(ref _name, value); }
        public string BaseFrequency { get => _baseFrequency; set => SetField(ref _baseFrequency, value); }
        public string MaxTurboFrequency { get => _maxTurboFrequency; set => SetField(ref _maxTurboFrequency, value); }
        public string MaxTemperature { get => _maxTemperature; set => SetField(ref _maxTemperature, value); }
        public string TDP { get => _tdp; set => SetField(ref _tdp, value); }
        public string PhysicalCores { get => _physicalCores; set => SetField(ref _physicalCores, value); }
        public string LogicalCores { get => _logicalCores; set => SetField(ref _logicalCores, value); }
        public int CoreNum { get => _coreNum; set => SetField(ref _coreNum, value); }
        public int PCores { get => _pCores; set => SetField(ref _pCores, value); }
        public int ECores { get => _eCores; set => SetField(ref _eCores, value); }
        public CPU_TYPE CpuType { get => _cpuType; set => SetField(ref _cpuType, value); }
    }
}
