/*
 * Byte codes for how a key was pressed, starting at 0x01.
 */
namespace HWiNFO_Monitor.Services.CommProtocol
{
    public enum KeyAction : byte
    {
        ShortPress = 0x01,
        LongPress = 0x02,
        DoublePress = 0x03,
        ContinuousLongPress = 0x04
    }
}
