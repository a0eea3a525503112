/*
 * Tests CommProtocolService against the TestDisplay fake and a SensorDataService whose values each
 * test sets by hand. Each test builds a request with TestDisplay.Frame, passes it to
 * ProcessRequest or pushes it through the fake link, and checks the answer with
 * TestDisplay.Decode. xUnit creates a new instance for each test, so every test starts with fresh
 * fields.
 */
using System.Buffers.Binary;
using System.Text;
using HWiNFO_Monitor.Models.Hardware;
using HWiNFO_Monitor.Services;
using HWiNFO_Monitor.Services.CommProtocol;
using HWiNFO_Monitor.Services.DeviceINFO;

namespace HWiNFO_Monitor.Tests;

public class PeripheralLinkTests
{
    private readonly TestDisplay _display = new();
    private readonly SensorDataService _sensors = new();
    private readonly CommProtocolService _comm;

    public PeripheralLinkTests() => _comm = new CommProtocolService(_display, _sensors);

    /// <summary>
    /// Walks type-length-value fields: a type byte, a length byte, then that many UTF-8 bytes, so
    /// the index advances by 2 plus the length; for example, bytes 1, 2, 'A', 'B' give (1, "AB").
    /// </summary>
    private static List<(byte Type, string Text)> Fields(byte[] payload)
    {
        var fields = new List<(byte, string)>();
        for (var i = 0; i < payload.Length; i += 2 + payload[i + 1])
            fields.Add((payload[i], Encoding.UTF8.GetString(payload, i + 2, payload[i + 1])));
        return fields;
    }

    [Fact]
    public void PcInfoRequest_AnswersTheSevenFields()
    {
        _sensors.CpuName = "Core i7";
        // Each of these characters takes three UTF-8 bytes, and the expected 85 characters fill
        // 255 bytes, the largest length one length byte can carry.
        _sensors.GpuName = new string('显', 100);
        _sensors.MotherBoardName = "Z690";
        _sensors.StaticHardwareInfo = new StaticHardwareInfo
        {
            System = { ComputerName = "DESK-01" }, Memory = { TotalSize = "32 GB" }, Gpu = { Memory = "12.0 GB" }
        };

        var (command, payload) = TestDisplay.Decode(_comm.ProcessRequest(TestDisplay.Frame(0x01)));

        Assert.Equal(0x01, command);
        // Field 4 is empty because StaticHardwareInfo is given no value for it.
        Assert.Equal(new (byte, string)[]
        {
            (1, "Core i7"), (2, new string('显', 85)), (3, "Z690"), (4, ""), (5, "DESK-01"), (6, "32 GB"), (7, "12.0 GB")
        }, Fields(payload));
    }

    [Fact]
    public void PcInfoRequest_BeforeTheSdkReported_AnswersEmptyFields()
    {
        var (_, payload) = TestDisplay.Decode(_comm.ProcessRequest(TestDisplay.Frame(0x01)));

        Assert.Equal(Enumerable.Range(1, 7).Select(t => ((byte)t, "")), Fields(payload));
    }

    [Fact]
    public void ReadingsRequest_AnswersThirteenBigEndianFloats()
    {
        _sensors.CpuLoad = new ReadingValue { Value = 37.5 };
        _sensors.GpuTemp = new ReadingValue { Value = 48 };
        _sensors.NetDownload = new ReadingValue { Value = 340.25 };

        var (command, payload) = TestDisplay.Decode(_comm.ProcessRequest(TestDisplay.Frame(0x02)));

        Assert.Equal(0x02, command);
        // Splits the payload into consecutive 4-byte big-endian floats; readings that were never
        // set are expected to be 0.
        var values = Enumerable.Range(0, payload.Length / 4).Select(i => BinaryPrimitives.ReadSingleBigEndian(payload.AsSpan(i * 4)));
        Assert.Equal(new[] { 37.5f, 0, 0, 0, 0, 48, 0, 0, 0, 0, 0, 0, 340.25f }, values);
    }

    [Fact]
    public void Requests_GetNoAnswerForABadCrcOrReadingsInOtaMode_AndUnknownMediaGetsZero()
    {
        var badCrc = TestDisplay.Frame(0x01);
        // Flipping a bit in the last CRC byte makes the checksum fail.
        badCrc[^1] ^= 0x01;
        Assert.Empty(_comm.ProcessRequest(badCrc));

        _comm.EnterOtaMode();
        Assert.Empty(_comm.ProcessRequest(TestDisplay.Frame(0x02)));
        _comm.ExitOtaMode();
        Assert.NotEmpty(_comm.ProcessRequest(TestDisplay.Frame(0x02)));

        var (_, payload) = TestDisplay.Decode(_comm.ProcessRequest(TestDisplay.Frame(0x03, (byte)AudioControlCommand.Unknown)));
        Assert.Equal(new byte[] { 0 }, payload);
    }

    [Fact]
    public void RequestsInSplitChunks_AreGatheredAndAnswered()
    {
        var request = TestDisplay.Frame(0x02);
        var broken = TestDisplay.Frame(0x01);
        // ^2 is the CRC's high byte, so this frame is dropped while the valid frame after it is
        // still found.
        broken[^2] ^= 0xFF;

        // The leading 0x00, 0xAA are stray bytes before a header, and Send splits the stream in
        // half, so frames cross chunk boundaries.
        _display.Send(new byte[] { 0x00, 0xAA }.Concat(broken).Concat(request).ToArray());

        Assert.Equal(0x02, TestDisplay.Decode(Assert.Single(_display.Received)).Command);
    }

    [Fact]
    public void RequestLatestInfo_RaisesDeviceInfoUpdatedWithTheDisplaysAnswer()
    {
        var service = new DeviceInfoService(_comm, _display);
        PeripheralDeviceInfo? updated = null;
        service.DeviceInfoUpdated += (_, info) => updated = info;

        // TestDisplay answers the 0x10 request inside Send, so the event has already fired when
        // this returns; the expected values treat Info's first byte as the device type and the
        // next four as a big-endian firmware version.
        service.RequestLatestInfo();

        Assert.NotNull(updated);
        Assert.Same(updated, service.LatestDeviceInfo);
        Assert.Equal((DeviceType.ChuangShi, 0x01020304u), (updated.DeviceType, updated.FirmwareVersion));
    }
}
