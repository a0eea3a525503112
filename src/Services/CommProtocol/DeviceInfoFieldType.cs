/*
 * Byte codes, 0x01 to 0x07, for the hardware name and size fields of device information.
 */
namespace HWiNFO_Monitor.Services.CommProtocol
{
    public enum DeviceInfoFieldType : byte
    {
        CpuName = 0x01,          // CPU名称
        GpuName = 0x02,          // GPU名称
        MotherboardName = 0x03,  // 主板名称
        MemoryName = 0x04,       // 内存名称
        PcName = 0x05,           // 电脑名称
        MemorySize = 0x06,       // 内存容量
        GpuMemorySize = 0x07     // 显存容量
    }
}
