namespace HWiNFO_Monitor.Services.CommProtocol
{
    /// <summary>
    /// What the display reports about itself in its 0x10 answer.
    /// </summary>
    public class PeripheralDeviceInfo
    {
        public DeviceType DeviceType { get; set; }
        public uint FirmwareVersion { get; set; }
    }
}
