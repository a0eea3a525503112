/*
 * Holds one network adapter's name, address, speed and driver details as text, with each setter
 * going through the base class's SetField.
 */
namespace HWiNFO_Monitor.Models.Hardware
{
    public class NetworkInfo : ObservableObject
    {
        private string _adapterName = string.Empty;
        private string _macAddress = string.Empty;
        /// <summary>
        /// Speed is stored as text, so this class enforces no unit and does no conversion.
        /// </summary>
        private string _maxSpeed = string.Empty;
        private string _driverVersion = string.Empty;
        private string _driverDate = string.Empty;

        public string AdapterName { get => _adapterName; set => SetField(ref _adapterName, value); }
        public string MacAddress { get => _macAddress; set => SetField(ref _macAddress, value); }
        public string MaxSpeed { get => _maxSpeed; set => SetField(ref _maxSpeed, value); }
        public string DriverVersion { get => _driverVersion; set => SetField(ref _driverVersion, value); }
        public string DriverDate { get => _driverDate; set => SetField(ref _driverDate, value); }
    }
}
