using System.Text;
using HWiNFO_Monitor.Services.OTA;

namespace HWiNFO_Monitor.Tests;

public class CrcTests
{
    private static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

    [Fact]
    public void Crc16_IsModbusCrcWithItsBytesSwapped()
    {
        // CRC-16/MODBUS of "123456789" is 0x4B37; Crc16 returns it high byte first as sent.
        Assert.Equal(0x374B, SecurityAlgorithms.Crc16(Check, Check.Length));
    }

    [Fact]
    public void Crc32_MatchesPublishedCheckValue()
    {
        Assert.Equal(0xCBF43926u, SecurityAlgorithms.Crc32(0, Check, Check.Length));
    }
}
