using System.Buffers.Binary;
using HWiNFO_Monitor.Services.OTA;
using HWiNFO_Monitor.Services.USB;

namespace HWiNFO_Monitor.Tests;

/// <summary>
/// Plays the display on the other end of the link: decodes each frame the PC sends, answers the
/// OTA commands and the 0x10 info request, and keeps every other frame in Received. Answers come
/// back in two chunks, so the protocol has to gather them.
/// </summary>
internal sealed class TestDisplay : IUsbService
{
    public bool IsConnected => true;
    public bool Answers { get; set; } = true;
    public int? NakPackage { get; set; }
    public int? WrongIndexPackage { get; set; }
    public byte[] Info { get; set; } = { 0x01, 0x01, 0x02, 0x03, 0x04 };
    public List<byte[]> Received { get; } = new();
    public List<byte> Firmware { get; } = new();

    public event EventHandler<DeviceConnectionEventArgs>? ConnectionChanged;
    public event EventHandler<UsbDataReceivedEventArgs>? DataReceived;

    public static byte[] Frame(byte command, params byte[] payload)
    {
        var frame = new byte[] { 0xAA, 0x55, command, (byte)(payload.Length >> 8), (byte)payload.Length }
            .Concat(payload).Concat(new byte[2]).ToArray();
        BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(frame.Length - 2), SecurityAlgorithms.Crc16(frame, frame.Length - 2));
        return frame;
    }

    /// <summary>Checks header, length and CRC and returns the command and payload.</summary>
    public static (byte Command, byte[] Payload) Decode(byte[] frame)
    {
        Assert.Equal(new byte[] { 0xAA, 0x55 }, frame[..2]);
        Assert.Equal(frame.Length - 7, BinaryPrimitives.ReadUInt16BigEndian(frame.AsSpan(3)));
        Assert.Equal(SecurityAlgorithms.Crc16(frame, frame.Length - 2), BinaryPrimitives.ReadUInt16BigEndian(frame.AsSpan(frame.Length - 2)));
        return (frame[2], frame[5..^2]);
    }

    public void Send(byte[] data)
    {
        var half = data.Length / 2;
        DataReceived?.Invoke(this, new UsbDataReceivedEventArgs(data[..half]));
        DataReceived?.Invoke(this, new UsbDataReceivedEventArgs(data[half..]));
    }

    public Task SendDataAsync(byte[] data)
    {
        var (command, payload) = Decode(data);
        byte[]? answer = command switch
        {
            0x10 => Info,
            0x20 or 0x22 or 0x26 => new byte[] { 1 },
            0x24 => AnswerPackage(payload),
            _ => null
        };
        if (answer == null) Received.Add(data);
        else if (Answers) Send(Frame(command, answer));
        return Task.CompletedTask;
    }

    private byte[] AnswerPackage(byte[] payload)
    {
        var index = BinaryPrimitives.ReadUInt16BigEndian(payload);
        var body = payload[2..^4];
        Assert.Equal(499, body.Length);
        Assert.Equal(SecurityAlgorithms.Crc32(0, body, body.Length), BitConverter.ToUInt32(payload, payload.Length - 4));
        Firmware.AddRange(body);
        var answeredIndex = index == WrongIndexPackage ? index + 1 : index;
        return new[] { (byte)(index == NakPackage ? 0 : 1), (byte)(answeredIndex >> 8), (byte)answeredIndex };
    }

    public Task<bool> InitializeAsync() => Task.FromResult(true);

    public void Dispose() { }
}
