/*
 * Drives the firmware-update path end to end: a package is built in memory, written to a temp file
 * and loaded by OtaService, which then sends it through CommProtocolService to a TestDisplay whose
 * Firmware collects what arrives. xUnit builds the class anew for each test, so every test gets
 * fresh services and empty event lists, and [^1] reads the last status reported. Dispose deletes
 * the temp file. The faults either corrupt the package or make the display misbehave while it
 * receives.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using HWiNFO_Monitor.Services;
using HWiNFO_Monitor.Services.CommProtocol;
using HWiNFO_Monitor.Services.OTA;

namespace HWiNFO_Monitor.Tests;

public class FirmwareUpdateTests : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"firmware-{Guid.NewGuid():N}.bin");
    /// <summary>
    /// 1200 bytes, each the low byte of i * 7, so the bytes vary and any reordering or extra
    /// padding shows in the comparison.
    /// </summary>
    private readonly byte[] _body = Enumerable.Range(0, 1200).Select(i => (byte)(i * 7)).ToArray();
    private readonly TestDisplay _display = new();
    private readonly CommProtocolService _comm;
    private readonly OtaService _ota;
    private readonly List<OtaProgressEventArgs> _progress = new();
    private readonly List<OtaStatusEventArgs> _status = new();

    public FirmwareUpdateTests()
    {
        // Joined as RegisterTypes joins them.
        _comm = new CommProtocolService(_display, new SensorDataService());
        _ota = new OtaService(_display, _comm);
        _ota.ProgressChanged += (_, e) => _progress.Add(e);
        _ota.StatusChanged += (_, e) => _status.Add(e);
    }

    public void Dispose() => File.Delete(_path);

    /// <summary>Magic, name, date, version, size, SHA-256, password frame, header CRC.</summary>
    private static byte[] Package(byte[] body)
    {
        // Header by offset: 0 magic, 2 name (4 bytes), 6 date (8), 14 version, 18 body size, 22
        // SHA-256 (32 bytes, up to 54), 54 password frame; bytes 58 to 253 stay zero and 254 holds
        // the CRC.
        var header = new byte[256];
        BinaryPrimitives.WriteUInt16BigEndian(header, 0x5A5A);
        Encoding.ASCII.GetBytes("CS01").CopyTo(header, 2);
        Encoding.ASCII.GetBytes("20261201").CopyTo(header, 6);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(14), 0x00010203);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(18), (uint)body.Length);
        SHA256.HashData(body).CopyTo(header, 22);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(54),
            SecurityAlgorithms.CalculatePasswordFrame("20261201", (uint)body.Length, 0x00010203));
        // Written last because it covers the 254 bytes before it, every other field included.
        BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(254), SecurityAlgorithms.Crc16(header, 254));
        return header.Concat(body).ToArray();
    }

    private async Task<bool> Load(byte[] file)
    {
        await File.WriteAllBytesAsync(_path, file);
        return await _ota.LoadBinFileAsync(_path);
    }

    [Fact]
    public async Task Upgrade_SendsEveryPackageAndCompletes()
    {
        Assert.True(await Load(Package(_body)));
        // The padding check below implies packages of 499 bytes: two hold 998, leaving 202 for a
        // third, which gets 297 bytes of 0xFF.
        Assert.Equal(("CS01", (ushort)3), (_ota.PackageInfo.DeviceName, _ota.PackageInfo.PackageCount));

        Assert.True(await _ota.StartOtaUpgradeAsync());

        Assert.Equal(new[] { 1, 2, 3 }, _progress.Select(p => p.Current));
        // The last package is filled up with 0xFF.
        Assert.Equal(_body.Concat(Enumerable.Repeat((byte)0xFF, 3 * 499 - 1200)), _display.Firmware);
        Assert.Equal(OtaStatus.Completed, _status[^1].Status);
        Assert.False(_comm.IsInOtaMode);
    }

    [Theory]
    [InlineData("header crc")]
    [InlineData("hash")]
    [InlineData("short")]
    public async Task Load_RefusesABrokenPackage(string fault)
    {
        var file = Package(_body);
        switch (fault)
        {
            // Flips one bit of the stored CRC; "hash" flips the last body byte, which keeps the
            // header CRC valid but fails the SHA-256; "short" cuts the file below the 256-byte
            // header.
            case "header crc": file[255] ^= 0x01; break;
            case "hash": file[^1] ^= 0x01; break;
            case "short": file = file[..255]; break;
        }

        Assert.False(await Load(file));
        Assert.Equal(OtaStatus.Error, _status[^1].Status);
        // Nothing of the refused package is left to upgrade from.
        Assert.False(await _ota.StartOtaUpgradeAsync());
        Assert.Empty(_display.Firmware);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Upgrade_FailsOnANakOrAWrongPackageIndex(bool nak)
    {
        Assert.True(await Load(Package(_body)));
        if (nak) _display.NakPackage = 1; else _display.WrongIndexPackage = 1;

        Assert.False(await _ota.StartOtaUpgradeAsync());

        // The display misbehaves on package 1, so exactly one progress report precedes the
        // failure, and OTA mode must be left anyway.
        Assert.Single(_progress);
        Assert.Equal(OtaStatus.Error, _status[^1].Status);
        Assert.False(_comm.IsInOtaMode);
    }

    [Fact]
    public async Task OtaCommand_WithoutAnswer_GivesNullAfterTwoSecondsOrThrowsWhenCancelled()
    {
        _display.Answers = false;

        Assert.Null(await _comm.SendOtaCommandAsync(0x20, Array.Empty<byte>()));
        // The token fires after 100 ms; ThrowsAnyAsync also accepts subclasses such as
        // TaskCanceledException.
        using var cancel = new CancellationTokenSource(100);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => _comm.SendOtaCommandAsync(0x20, Array.Empty<byte>(), cancel.Token));
    }
}
