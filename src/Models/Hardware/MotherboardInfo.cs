/*
 * Holds board, BIOS and expansion details as text, and each property writes its backing field
 * through the base class's SetField.
 */
namespace HWiNFO_Monitor.Models.Hardware
{
    public class MotherboardInfo : ObservableObject
    {
        /// <summary>
        /// All eight fields start as empty strings, so callers see no nulls before data is
        /// assigned. PcieSlots is also text, so a slot count is never stored here as a number and
        /// any counting needs parsing first.
        /// </summary>
        private string _model = string.Empty;
        private string _chipset = string.Empty;
        private string _manufacturer = string.Empty;
        private string _biosVersion = string.Empty;
        private string _biosDate = string.Empty;
        private string _usbVersion = string.Empty;
        private string _pcieSlots = string.Empty;
        private string _pcieVersion = string.Empty;

        public string Model { get => _model; set => SetField(ref _model, value); }
        public string Chipset { get => _chipset; set => SetField(ref _chipset, value); }
        public string Manufacturer { get => _manufacturer; set => SetField(ref _manufacturer, value); }
        public string BiosVersion { get => _biosVersion; set => SetField(ref _biosVersion, value); }
        public string BiosDate { get => _biosDate; set => SetField(ref _biosDate, value); }
        public string UsbVersion { get => _usbVersion; set => SetField(ref _usbVersion, value); }
        public string PcieSlots { get => _pcieSlots; set => SetField(ref _pcieSlots, value); }
        public string PcieVersion { get => _pcieVersion; set => SetField(ref _pcieVersion, value); }
    }
}
