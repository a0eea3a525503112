/*
 * Holds display details, mostly as preformatted text, with the refresh rate as the one numeric
 * field; each setter writes through the base class's SetField.
 */
namespace HWiNFO_Monitor.Models.Hardware
{
    public class MonitorInfo : ObservableObject
    {
        private string _name = string.Empty;
        private string _manufactureDate = string.Empty;
        private string _resolution = string.Empty;
        /// <summary>
        /// An int that stays 0 until assigned, unlike RefreshRange, which is free text and is not
        /// derived from this value.
        /// </summary>
        private int _refreshRateHz;
        private string _refreshRange = string.Empty;
        private string _sizeInch = string.Empty;

        public string Name { get => _name; set => SetField(ref _name, value); }
        public string ManufactureDate { get => _manufactureDate; set => SetField(ref _manufactureDate, value); }
        public string Resolution { get => _resolution; set => SetField(ref _resolution, value); }
        public int RefreshRateHz { get => _refreshRateHz; set => SetField(ref _refreshRateHz, value); }
        public string RefreshRange { get => _refreshRange; set => SetField(ref _refreshRange, value); }
        public string SizeInch { get => _sizeInch; set => SetField(ref _sizeInch, value); }
    }
}
