using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text;
using HWiNFO_Monitor.Services.OTA;
using HWiNFO_Monitor.Services.USB;

namespace HWiNFO_Monitor.Services.CommProtocol
{
    /// <summary>
    /// Frames exchanged with the display: 0xAA 0x55, command, payload length (2 bytes, big-endian),
    /// payload, then SecurityAlgorithms.Crc16 over every byte before it, high byte first. Received
    /// chunks are gathered into frames; the display's requests are answered, its 0x10 answer raises
    /// PeripheralDeviceInfoReceived and OTA answers go to the waiting SendOtaCommandAsync.
    /// </summary>
    public class CommProtocolService : ICommProtocolService
    {
        private const byte PcInfoCommand = 0x01;
        private const byte ReadingsCommand = 0x02;
        private const byte MediaCommand = 0x03;
        private const byte DeviceInfoCommand = 0x10;
        private const int HeaderLength = 5;
        private const int FrameOverhead = HeaderLength + 2;
        private const int OtaResponseTimeoutMs = 2000;

        internal static class NativeMethods
        {
            public const uint KEYEVENTF_EXTENDEDKEY = 0x1;
            public const uint KEYEVENTF_KEYUP = 0x2;

            [DllImport("user32.dll")]
            public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);
        }

        private readonly IUsbService _usbService;
        private readonly ISensorDataService _sensorDataService;
        private readonly List<byte> _receiveBuffer = new();
        private readonly object _otaLock = new();
        private (byte Command, TaskCompletionSource<byte[]> Response)? _pendingOta;
        private volatile bool _isInOtaMode;

        public bool IsInOtaMode => _isInOtaMode;

        public event EventHandler<PeripheralDeviceInfoEventArgs>? PeripheralDeviceInfoReceived;

        public CommProtocolService(IUsbService usbService, ISensorDataService sensorDataService)
        {
            _usbService = usbService;
            _sensorDataService = sensorDataService;
            _usbService.DataReceived += OnDataReceived;
        }

        public void EnterOtaMode() => _isInOtaMode = true;

        public void ExitOtaMode() => _isInOtaMode = false;

        public byte[] CreateDeviceInfoRequest() => BuildFrame(DeviceInfoCommand, Array.Empty<byte>());

        /// <summary>
        /// Returns the whole answer frame, or an empty array for a bad frame, a command that is no
        /// request, or a readings request in OTA mode.
        /// </summary>
        public byte[] ProcessRequest(byte[] request)
        {
            if (!IsValidFrame(request)) return Array.Empty<byte>();
            var payload = request[HeaderLength..^2];
            return request[2] switch
            {
                PcInfoCommand => BuildFrame(PcInfoCommand, BuildPcInfo()),
                ReadingsCommand when !IsInOtaMode => BuildFrame(ReadingsCommand, BuildReadings()),
                MediaCommand => BuildFrame(MediaCommand, new[] { PressMediaKey(payload) }),
                _ => Array.Empty<byte>()
            };
        }

        /// <summary>
        /// Returns the payload of the display's answer to the same command, or null when none
        /// arrives within 2 s. Only one OTA command waits at a time.
        /// </summary>
        public async Task<byte[]?> SendOtaCommandAsync(byte commandCode, byte[] data, CancellationToken cancellationToken = default)
        {
            var response = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Set before sending, so an answer that comes back at once still finds it.
            lock (_otaLock) _pendingOta = (commandCode, response);
            try
            {
                await _usbService.SendDataAsync(BuildFrame(commandCode, data));
                var finished = await Task.WhenAny(response.Task, Task.Delay(OtaResponseTimeoutMs, cancellationToken));
                cancellationToken.ThrowIfCancellationRequested();
                return finished == response.Task ? response.Task.Result : null;
            }
            finally
            {
                lock (_otaLock)
                {
                    if (_pendingOta?.Response == response) _pendingOta = null;
                }
            }
        }

        private static byte[] BuildFrame(byte command, byte[] payload)
        {
            var frame = new byte[payload.Length + FrameOverhead];
            frame[0] = 0xAA;
            frame[1] = 0x55;
            frame[2] = command;
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(3), (ushort)payload.Length);
            payload.CopyTo(frame, HeaderLength);
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(frame.Length - 2), SecurityAlgorithms.Crc16(frame, frame.Length - 2));
            return frame;
        }

        private static bool IsValidFrame(byte[] frame)
        {
            return frame.Length >= FrameOverhead && frame[0] == 0xAA && frame[1] == 0x55
                && BinaryPrimitives.ReadUInt16BigEndian(frame.AsSpan(3)) == frame.Length - FrameOverhead
                && BinaryPrimitives.ReadUInt16BigEndian(frame.AsSpan(frame.Length - 2)) == SecurityAlgorithms.Crc16(frame, frame.Length - 2);
        }

        /// <summary>
        /// Each field is its type, its length and at most 255 bytes of UTF-8, cut on a character
        /// boundary. A value that is not known, as when the SDK failed, is sent as empty text.
        /// </summary>
        private byte[] BuildPcInfo()
        {
            var info = _sensorDataService.StaticHardwareInfo;
            var fields = new (DeviceInfoFieldType Type, string? Text)[]
            {
                (DeviceInfoFieldType.CpuName, _sensorDataService.CpuName),
                (DeviceInfoFieldType.GpuName, _sensorDataService.GpuName),
                (DeviceInfoFieldType.MotherboardName, _sensorDataService.MotherBoardName),
                (DeviceInfoFieldType.MemoryName, _sensorDataService.MemoryName),
                (DeviceInfoFieldType.PcName, info?.System.ComputerName),
                (DeviceInfoFieldType.MemorySize, info?.Memory.TotalSize),
                (DeviceInfoFieldType.GpuMemorySize, info?.Gpu.Memory)
            };
            var data = new List<byte>();
            foreach (var (type, text) in fields)
            {
                var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                var length = Math.Min(bytes.Length, 255);
                while (length < bytes.Length && (bytes[length] & 0xC0) == 0x80) length--;
                data.Add((byte)type);
                data.Add((byte)length);
                data.AddRange(bytes.Take(length));
            }
            return data.ToArray();
        }

        /// <summary>
        /// The 13 readings in ISensorDataService's order, each a big-endian float32, 0 where unset.
        /// </summary>
        private byte[] BuildReadings()
        {
            var s = _sensorDataService;
            var readings = new[]
            {
                s.CpuLoad, s.CpuTemp, s.CpuFreq, s.CpuFanSpeed, s.GpuLoad, s.GpuTemp, s.GpuFreq, s.GpuFanSpeed,
                s.GpuMemoryUsage, s.MemoryLoad, s.DiskLoad, s.NetUpload, s.NetDownload
            };
            var data = new byte[readings.Length * 4];
            for (var i = 0; i < readings.Length; i++)
                BinaryPrimitives.WriteSingleBigEndian(data.AsSpan(i * 4), (float)(readings[i]?.Value ?? 0));
            return data;
        }

        /// <summary>
        /// Presses the media key for the command and returns 1; a missing or unknown command presses
        /// nothing and returns 0.
        /// </summary>
        private static byte PressMediaKey(byte[] payload)
        {
            if (payload.Length == 0 || payload[0] > (byte)AudioControlCommand.Mute) return 0;
            byte virtualKey = (AudioControlCommand)payload[0] switch
            {
                AudioControlCommand.PreviousTrack => 0xB1, // VK_MEDIA_PREV_TRACK
                AudioControlCommand.NextTrack => 0xB0,     // VK_MEDIA_NEXT_TRACK
                AudioControlCommand.PlayPause => 0xB3,     // VK_MEDIA_PLAY_PAUSE
                AudioControlCommand.VolumeUp => 0xAF,      // VK_VOLUME_UP
                AudioControlCommand.VolumeDown => 0xAE,    // VK_VOLUME_DOWN
                _ => 0xAD                                  // VK_VOLUME_MUTE
            };
            NativeMethods.keybd_event(virtualKey, 0, NativeMethods.KEYEVENTF_EXTENDEDKEY, UIntPtr.Zero);
            NativeMethods.keybd_event(virtualKey, 0, NativeMethods.KEYEVENTF_EXTENDEDKEY | NativeMethods.KEYEVENTF_KEYUP, UIntPtr.Zero);
            return 1;
        }

        private void OnDataReceived(object? sender, UsbDataReceivedEventArgs e)
        {
            var frames = new List<byte[]>();
            lock (_receiveBuffer)
            {
                _receiveBuffer.AddRange(e.Data);
                while (true)
                {
                    // Bytes before the next 0xAA 0x55 belong to no frame.
                    while (_receiveBuffer.Count > 0 &&
                           (_receiveBuffer[0] != 0xAA || (_receiveBuffer.Count > 1 && _receiveBuffer[1] != 0x55)))
                        _receiveBuffer.RemoveAt(0);
                    if (_receiveBuffer.Count < HeaderLength) break;
                    var frameLength = FrameOverhead + ((_receiveBuffer[3] << 8) | _receiveBuffer[4]);
                    if (_receiveBuffer.Count < frameLength) break;
                    var frame = _receiveBuffer.GetRange(0, frameLength).ToArray();
                    if (IsValidFrame(frame))
                    {
                        frames.Add(frame);
                        _receiveBuffer.RemoveRange(0, frameLength);
                    }
                    else
                    {
                        // A bad frame is dropped by searching again after its first byte.
                        _receiveBuffer.RemoveAt(0);
                    }
                }
            }
            foreach (var frame in frames) Route(frame);
        }

        private void Route(byte[] frame)
        {
            var command = frame[2];
            var payload = frame[HeaderLength..^2];
            if (command is PcInfoCommand or ReadingsCommand or MediaCommand)
            {
                var answer = ProcessRequest(frame);
                if (answer.Length > 0) _ = _usbService.SendDataAsync(answer);
            }
            else if (command == DeviceInfoCommand)
            {
                if (payload.Length < 5) return;
                var info = new PeripheralDeviceInfo
                {
                    DeviceType = (DeviceType)payload[0],
                    FirmwareVersion = BinaryPrimitives.ReadUInt32BigEndian(payload.AsSpan(1))
                };
                PeripheralDeviceInfoReceived?.Invoke(this, new PeripheralDeviceInfoEventArgs(info));
            }
            else
            {
                lock (_otaLock)
                {
                    if (_pendingOta is { } pending && pending.Command == command)
                        pending.Response.TrySetResult(payload);
                }
            }
        }
    }
}
