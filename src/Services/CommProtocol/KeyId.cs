/*
 * Byte codes for three keys, Key1 to Key3, numbered from 0x01.
 */
namespace HWiNFO_Monitor.Services.CommProtocol
{
    public enum KeyId : byte
    {
        Key1 = 0x01,
        Key2 = 0x02,
        Key3 = 0x03
    }
}
