/*
 * Holds descriptive GPU details as a model whose setters each pass their backing field by
 * reference to the base class's SetField instead of assigning directly.
 */
namespace HWiNFO_Monitor.Models.Hardware
{
    public class GpuInfo : ObservableObject
    {
        private string _name = string.Empty;
        private string _manufacturer = string.Empty;
        private string _memory = string.Empty;
        private string _driverVersion = string.Empty;
        private string _driverDate = string.Empty;
        private string _videoBus = string.Empty;
        private string _chipsetCodeName = string.Empty;
        /// <summary>
        /// Has no initialiser, so it starts at GPU_TYPE's zero value, whereas the string fields
        /// start as empty strings and are never null before their first assignment.
        /// </summary>
        private GPU_TYPE _eGpuType;

        public string Name { get => _name; set => SetField(ref _name, value); }
        public string Manufacturer { get => _manufacturer; set => SetField(ref _manufacturer, value); }
        /// <summary>
        /// Memory, like the other details, is kept as text, so whoever sets it decides the size and
        /// unit formatting; this class does no parsing.
        /// </summary>
        public string Memory { get => _memory; set => SetField(ref _memory, value); }
        public string DriverVersion { get => _driverVersion; set => SetField(ref _driverVersion, value); }
        public string DriverDate { get => _driverDate; set => SetField(ref _driverDate, value); }
        public string VideoBus { get => _videoBus; set => SetField(ref _videoBus, value); }
        public string ChipsetCodeName { get => _chipsetCodeName; set => SetField(ref _chipsetCodeName, value); }
        public GPU_TYPE EGpuType { get => _eGpuType; set => SetField(ref _eGpuType, value); }
    }
}
