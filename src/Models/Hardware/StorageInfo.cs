/*
 * Models storage at two levels: DiskInfo for a physical drive's identity, health and controller
 * details, and LogicalDrive for one volume's size and usage. Both classes write every property
 * through the base class's SetField. Nothing here links the two; DiskInfo carries its volumes only
 * as the DriveLetters text, and each LogicalDrive names its own letter.
 */
namespace HWiNFO_Monitor.Models.Hardware
{
    public class DiskInfo : ObservableObject
    {
        /// <summary>
        /// Has no initialiser, so it holds DRIVE_TYPE's zero value until set, while the other
        /// fields start as empty strings.
        /// </summary>
        private DRIVE_TYPE _driveType;
        private string _model = string.Empty;
        private string _capacityGb = string.Empty;
        /// <summary>
        /// Health, power cycles, power-on hours and rotation rate are all text, so these counters
        /// arrive preformatted and cannot be compared numerically without parsing.
        /// </summary>
        private string _health = string.Empty;
        private string _powerCycles = string.Empty;
        private string _powerOnHours = string.Empty;
        private string _serialNumber = string.Empty;
        private string _driveController = string.Empty;
        private string _hostController = string.Empty;
        private string _worldWideName = string.Empty;
        private string _mediaRotationRate = string.Empty;
        private string _nominalFormFactor = string.Empty;
        private string _ataTransportVersion = string.Empty;
        private string _driveLetters = string.Empty;

        public DRIVE_TYPE DriveType { get => _driveType; set => SetField(ref _driveType, value); }
        public string Model { get => _model; set => SetField(ref _model, value); }
        public string CapacityGb { get => _capacityGb; set => SetField(ref _capacityGb, value); }
        public string Health { get => _health; set => SetField(ref _health, value); }
        public string PowerCycles { get => _powerCycles; set => SetField(ref _powerCycles, value); }
        public string PowerOnHours { get => _powerOnHours; set => SetField(ref _powerOnHours, value); }
        public string SerialNumber { get => _serialNumber; set => SetField(ref _serialNumber, value); }
        public string DriveController { get => _driveController; set => SetField(ref _driveController, value); }
        public string HostController { get => _hostController; set => SetField(ref _hostController, value); }
        public string WorldWideName { get => _worldWideName; set => SetField(ref _worldWideName, value); }
        public string MediaRotationRate { get => _mediaRotationRate; set => SetField(ref _mediaRotationRate, value); }
        public string NominalFormFactor { get => _nominalFormFactor; set => SetField(ref _nominalFormFactor, value); }
        public string AtaTransportVersion { get => _ataTransportVersion; set => SetField(ref _ataTransportVersion, value); }
        public string DriveLetters { get => _driveLetters; set => SetField(ref _driveLetters, value); }
    }

    /// <summary>
    /// The sizes here are text but UsedPercentage is a double. The class does not compute the
    /// percentage from Used and TotalSize, so it is whatever the caller assigns, whether or not it
    /// matches the two strings.
    /// </summary>
    public class LogicalDrive : ObservableObject
    {
        private string _driveLetter = string.Empty;
        private string _totalSize = string.Empty;
        private string _used = string.Empty;
        private string _available = string.Empty;
        private double _usedPercentage;

        public double UsedPercentage { get => _usedPercentage; set => SetField(ref _usedPercentage, value); }
        public string DriveLetter { get => _driveLetter; set => SetField(ref _driveLetter, value); }
        public string TotalSize { get => _totalSize; set => SetField(ref _totalSize, value); }
        public string Used { get => _used; set => SetField(ref _used, value); }
        public string Available { get => _available; set => SetField(ref _available, value); }
    }
}
