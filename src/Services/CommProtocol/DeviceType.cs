/*
 * Byte-sized device type codes; zero is Unknown and 0x01 is ChuangShi.
 */
namespace HWiNFO_Monitor.Services.CommProtocol
{
    public enum DeviceType : byte
    {
        Unknown = 0x00,
        ChuangShi = 0x01
    }
}
