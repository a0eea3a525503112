/*
 * Loads an OTA firmware file that has a 256-byte header followed by a body, and sends it to a USB
 * device. The header is checked in order: magic, CRC16, SHA256 of the body, password frame, then
 * body size. The body is cut into 499-byte chunks and cached in _packageInfo, which must be set by
 * a successful load before an upgrade can start. The upgrade runs handshake 0x20, package info
 * 0x22, one 0x24 per chunk with an echoed-index ACK, then finish 0x26. _isUpgrading and the
 * cancellation source exist for one run and are reset in its finally block.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HWiNFO_Monitor.Services.CommProtocol;
using HWiNFO_Monitor.Services.USB;

namespace HWiNFO_Monitor.Services.OTA
{
    /// <summary>
    /// Holds at most one loaded package, which is replaced on each load attempt. Status and
    /// progress reach callers only through the two events.
    /// </summary>
    public class OtaService : IOtaService
    {
        private readonly IUsbService _usbService;
        private readonly ICommProtocolService _commProtocolService;
        /// <summary>
        /// Set while parsing inside LoadBinFileAsync and cleared in its finally block when any
        /// check fails. Every builder and sender method reads it and returns an empty or false
        /// result when it is null.
        /// </summary>
        private OtaPackageInfo? _packageInfo;
        /// <summary>
        /// Raised at the start of StartOtaUpgradeAsync and lowered in its finally block;
        /// CancelUpgrade acts only while it is true.
        /// </summary>
        private bool _isUpgrading;
        /// <summary>
        /// Created fresh for each upgrade run, cancelled by CancelUpgrade, and disposed and nulled
        /// when the run ends.
        /// </summary>
        private CancellationTokenSource? _otaCancellationTokenSource;

        public OtaPackageInfo? PackageInfo => _packageInfo;
        public event EventHandler<OtaProgressEventArgs>? ProgressChanged;
        public event EventHandler<OtaStatusEventArgs>? StatusChanged;

        public OtaService(IUsbService usbService, ICommProtocolService commProtocolService)
        {
            _usbService = usbService;
            _commProtocolService = commProtocolService;
        }

        /// <summary>
        /// Each failed check raises an Error status and returns false. Parsing comes first because
        /// the hash, password and size checks all read fields taken from the header.
        /// </summary>
        public async Task<bool> LoadBinFileAsync(string filePath)
        {
            // A load that fails leaves no package behind, so an upgrade cannot start from it.
            var isLoaded = false;
            try
            {
                // 安全验证：检查文件是否存在
                if (!File.Exists(filePath))
                {
                    OnStatusChanged("文件不存在", OtaStatus.Error);
                    return false;
                }

                var fileInfo = new FileInfo(filePath);

                // 检查文件大小是否足够包含256字节包头
                if (fileInfo.Length < 256)
                {
                    OnStatusChanged("文件大小不足256字节", OtaStatus.Error);
                    return false;
                }
                // This stream stays open through the preload and is disposed when the method
                // exits. The hash check opens its own stream.
                using var fileStream = File.OpenRead(filePath);

                // 读取256字节包头
                var headerBuffer = new byte[256];
                // A read that returns fewer than 256 bytes is treated as a malformed header.
                var headerBytesRead = await fileStream.ReadAsync(headerBuffer, 0, 256);
                if (headerBytesRead != 256)
                {
                    OnStatusChanged("文件格式错误，包头不完整", OtaStatus.Error);
                    return false;
                }

                // 解析包头
                _packageInfo = ParsePackageHeader(headerBuffer, filePath);
                // Null here means the magic did not match or the header could not be read.
                if (_packageInfo == null)
                {
                    OnStatusChanged("包头解析失败", OtaStatus.Error);
                    return false;
                }

                // 验证包头CRC
                if (!ValidateHeaderCrc(headerBuffer))
                {
                    OnStatusChanged("包头CRC校验失败", OtaStatus.Error);
                    return false;
                }

                // 验证包体哈希
                if (!await ValidateFileHashAsync(filePath))
                {
                    OnStatusChanged("包体哈希验证失败", OtaStatus.Error);
                    return false;
                }

                // 验证密码帧
                if (!ValidatePasswordFrame(_packageInfo))
                {
                    OnStatusChanged("密码帧验证失败", OtaStatus.Error);
                    return false;
                }

                // 验证包体大小
                var bodySize = fileInfo.Length - 256;
                // The body must be exactly the header's firmware size. For example, a 1000-byte
                // firmware needs a 1256-byte file. The PackageCount cast to ushort below wraps if
                // the body needs more than 65535 chunks.
                if (bodySize != _packageInfo.OriginalFileSize)
                {
                    OnStatusChanged("包体大小验证失败", OtaStatus.Error);
                    return false;
                }

                // 计算包总数
                _packageInfo.PackageCount = (ushort)Math.Ceiling(bodySize / 499.0);

                // 预计算并缓存所有包体数据
                await PreloadPackageBodiesAsync(fileStream, bodySize);

                // Reached only after every check and the preload have succeeded. The status
                // reports the trimmed device name and the raw version number.
                OnStatusChanged($"安全验证通过: {_packageInfo.DeviceName} " +
                    $"v{_packageInfo.Version}", OtaStatus.Ready);
                isLoaded = true;
                return true;
            }
            catch (Exception ex)
            {
                // A short body read in PreloadPackageBodiesAsync throws and ends up here.
                OnStatusChanged($"加载失败{ex.Message}", OtaStatus.Error);
                return false;
            }
            finally
            {
                // Runs on every exit path, including early returns and exceptions, so a partly
                // parsed header is never kept.
                if (!isLoaded) _packageInfo = null;
            }
        }
        /// <summary>
        /// 预加载并缓存所有包体数据，每个包体为499字节
        /// </summary>
        private async Task PreloadPackageBodiesAsync(FileStream fileStream, long bodyLength)
        {
            if (_packageInfo == null) return;
            _packageInfo.PackageBodies.Clear();
            // 读取包体数据
            var bodyBuffer = new byte[bodyLength];
            // Seeks back to the start of the body, whatever the stream position was after the
            // header read.
            fileStream.Seek(256, SeekOrigin.Begin);
            // A single read must return the whole body; anything shorter throws to the caller's
            // catch block.
            int totalBytesRead = await fileStream.ReadAsync(bodyBuffer, 0, (int)bodyLength);
            if (totalBytesRead != bodyLength)
            {
                throw new InvalidOperationException($"包体读取不完整，期望{bodyLength}字节，实际{totalBytesRead}字节");
            }
            // 预计算每个499字节包体
            for (int i = 0; i < _packageInfo.PackageCount; i++)
            {
                var packageBody = new byte[499];
                int start = i * 499;
                // For a 1000-byte body there are 3 chunks, and chunk 2 starts at 998, so its
                // length is Math.Min(499, 2) = 2.
                int length = Math.Min(499, totalBytesRead - start);
                Array.Copy(bodyBuffer, start, packageBody, 0, length);
                // 最后一个包不足499字节时用0xFF填充
                if (length < 499)
                {
                    // In that example, the last 497 bytes of chunk 2 become 0xFF. Every cached
                    // chunk is therefore exactly 499 bytes.
                    Array.Fill(packageBody, (byte)0xFF, length, 499 - length);
                }
                // The list index equals the package index that is sent to the device.
                _packageInfo.PackageBodies.Add(packageBody);
            }
        }

        /// <summary>
        /// Requires a loaded package and a connected device. It returns true only when the finish
        /// command is acknowledged.
        /// </summary>
        public async Task<bool> StartOtaUpgradeAsync()
        {
            if (_packageInfo == null || !_usbService.IsConnected)
            {
                OnStatusChanged("未加载文件或设备未连接", OtaStatus.Error);
                return false;
            }

            // A second call during a run is refused with a warning, and the running state is left
            // untouched.
            if (_isUpgrading)
            {
                OnStatusChanged("升级正在进行中", OtaStatus.Waring);
                return false;
            }

            _isUpgrading = true;
            _otaCancellationTokenSource = new CancellationTokenSource();

            try
            {
                // 进入OTA模式，降低进度上报频率
                _commProtocolService.EnterOtaMode();

                OnStatusChanged("开始OTA升级", OtaStatus.Upgrading);

                // 1. 握手确认
                var handshakeResult = await SendOtaCommandWithRetry(0x20, new byte[0], 3, _otaCancellationTokenSource.Token);
                if (handshakeResult == null || handshakeResult.Length < 1 || handshakeResult[0] != 0x01)
                {
                    OnStatusChanged("设备未就绪", OtaStatus.Error);
                    _commProtocolService.ExitOtaMode();
                    return false;
                }

                // 2. 发送包信息
                var packageInfoData = BuildPackageInfoData();
                // Sends the 42-byte payload from BuildPackageInfoData, which must be acknowledged
                // with 0x01 before any chunk is sent.
                var packageInfoResult = await SendOtaCommandWithRetry(0x22, packageInfoData, 3, _otaCancellationTokenSource.Token);
                if (packageInfoResult == null || packageInfoResult.Length < 1 || packageInfoResult[0] != 0x01)
                {
                    OnStatusChanged("发送包信息失败", OtaStatus.Error);
                    _commProtocolService.ExitOtaMode();
                    return false;
                }

                // 3. 分包发送并等待每包ACK响应
                var packageResult = await SendPackageDataWithAck();
                if (!packageResult)
                {
                    return false;
                }

                // 4. 结束命令
                var finishResult = await SendOtaCommandWithRetry(0x26, new byte[0], 3, _otaCancellationTokenSource.Token);
                if (finishResult == null || finishResult.Length < 1 || finishResult[0] != 0x01)
                {
                    OnStatusChanged("升级结束确认失败", OtaStatus.Error);
                    _commProtocolService.ExitOtaMode();
                    return false;
                }

                OnStatusChanged("OTA升级完成", OtaStatus.Completed);
                return true;
            }
            catch (Exception ex)
            {
                // Cancellation during a retry delay throws from Task.Delay and is reported here as
                // a failure.
                OnStatusChanged($"升级失败: {ex.Message}", OtaStatus.Error);
                return false;
            }
            finally
            {
  
                // Clearing the flag and the token source lets a new StartOtaUpgradeAsync run
                // begin.
                _commProtocolService.ExitOtaMode();
                _isUpgrading = false;
                _otaCancellationTokenSource?.Dispose();
                _otaCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Builds 42 big-endian bytes: size (4), count (2), version (4), then the 32-byte hash. For
        /// example, a size of 1000 with 3 packages starts 00 00 03 E8 00 03.
        /// </summary>
        private byte[] BuildPackageInfoData()
        {
            if (_packageInfo == null) return Array.Empty<byte>();

            var data = new System.Collections.Generic.List<byte>();

            // 固件大小（4字节）
            var firmwareSizeBytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(firmwareSizeBytes, _packageInfo.OriginalFileSize);
            data.AddRange(firmwareSizeBytes);

            // 包总数（2字节）
            var packageCountBytes = new byte[2];
            BinaryPrimitives.WriteUInt16BigEndian(packageCountBytes, _packageInfo.PackageCount);
            data.AddRange(packageCountBytes);

            // 版本号（4字节）
            var versionBytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(versionBytes, _packageInfo.Version);
            data.AddRange(versionBytes);

            // SHA256校验（32字节）
            data.AddRange(_packageInfo.OriginalHash);
         
            return data.ToArray();
        }

        /// <summary>
        /// 带重试的命令发送方法
        /// </summary>
        private async Task<byte[]?> SendOtaCommandWithRetry(byte commandCode, byte[] data, int maxRetries, CancellationToken cancellationToken)
        {
            // Only a null response is retried. Any non-null response, including a rejecting one,
            // is returned at once for the caller to check.
            for (int retry = 0; retry < maxRetries; retry++)
            {
                var response = await _commProtocolService.SendOtaCommandAsync(commandCode, data, cancellationToken);
                if (response != null)
                {
                    return response;
                }

                // 重试前等待时间递增
                if (retry < maxRetries - 1)
                {
                    // With maxRetries 3, the waits are 200 ms and then 400 ms, with no wait after
                    // the last attempt. A cancelled token throws instead of waiting.
                    await Task.Delay(200 * (retry + 1), cancellationToken);
                }
            }
            return null;
        }

        /// <summary>
        /// 发送包数据并等待每包ACK响应
        /// </summary>
        private async Task<bool> SendPackageDataWithAck()
        {
            // Chunks are sent strictly in order, and the next one goes only after the previous one
            // is acknowledged.
            if (_packageInfo == null) return false;

            // 逐包发送
            for (ushort i = 0; i < _packageInfo.PackageCount; i++)
            {
                // 检查是否被取消
                if (_otaCancellationTokenSource?.Token.IsCancellationRequested == true)
                {
                    // Cancellation is checked before each chunk, so a chunk already in flight
                    // finishes first.
                    OnStatusChanged("OTA升级已取消", OtaStatus.Error);
                    return false;
                }

                var packageBody = _packageInfo.PackageBodies[i];
                var data = BuildPackageData(i, packageBody);

                // 发送包并等待设备响应，带重试机制
                var packageResult = await SendOtaCommandWithRetry(0x24, data, 3, _otaCancellationTokenSource?.Token ?? CancellationToken.None);

                // A valid acknowledgement needs at least 3 bytes: status 0x01 and then a
                // big-endian package index.
                if (packageResult == null || packageResult.Length < 3 || packageResult[0] != 0x01)
                {
                    OnStatusChanged($"包 {i} 发送失败", OtaStatus.Error);
                    return false;
                }
                // 检查设备返回的包索引是否匹配
                var responsePackageIndex = (ushort)((packageResult[1] << 8) | packageResult[2]);
                // For example, response bytes 01 00 05 give index 5, which must equal the index
                // just sent. Any other value stops the transfer.
                if (responsePackageIndex != i)
                {
                    OnStatusChanged($"包索引不匹配: 发送{i}, 响应{responsePackageIndex}", OtaStatus.Error);
                    return false;
                }

                // Reports i + 1 of the total, so the final report equals PackageCount.
                OnProgressChanged(i + 1, _packageInfo.PackageCount);
            }

            return true;
        }

        /// <summary>
        /// Produces a 505-byte frame: 2-byte big-endian index, 499-byte body, then a 4-byte CRC32.
        /// The CRC covers the body only, not the index.
        /// </summary>
        private byte[] BuildPackageData(ushort packageIndex, byte[] packageBody)
        {
            if (_packageInfo == null) return Array.Empty<byte>();

            // 构建包头（2字节包索引）
            var packageHeader = new System.Collections.Generic.List<byte>
            {
                (byte)(packageIndex >> 8),    // 包索引高字节
                (byte)(packageIndex & 0xFF),   // 包索引低字节
            };

            packageHeader.AddRange(packageBody);

            // 添加CRC32校验
            var crc = SecurityAlgorithms.Crc32(0, packageBody, packageBody.Length);
            // BitConverter writes the CRC in the machine's byte order, unlike the big-endian index
            // before it.
            packageHeader.AddRange(BitConverter.GetBytes(crc));

            return packageHeader.ToArray();
        }

        /// <summary>
        /// Reads the header at these offsets: 0–1 magic, 2–5 device name, 6–13 build date, 14–17
        /// version, 18–21 firmware size, 22–53 SHA256, 54–57 password frame. Multi-byte numbers are
        /// big-endian. Bytes 58–253 are not read, and 254–255 hold the CRC checked elsewhere.
        /// </summary>
        private OtaPackageInfo? ParsePackageHeader(byte[] header, string filePath)
        {
            try
            {
                var info = new OtaPackageInfo
                {
                    FilePath = filePath,
                    FileSize = new FileInfo(filePath).Length
                };

                int index = 0;

                // The magic is read big-endian and must equal 0x5A5A, or the header is rejected as
                // unparseable.
                var magic = (ushort)((header[index++] << 8) | header[index++]);
                if (magic != 0x5A5A)
                    return null;

                // Trim removes NUL padding from both ends of the 4-byte name.
                info.DeviceName = System.Text.Encoding.ASCII.GetString(header, index, 4).Trim('\0');
                index += 4;

                // The date is kept untrimmed because CalculatePasswordFrame reads fixed character
                // positions from it.
                info.BuildDate = System.Text.Encoding.ASCII.GetString(header, index, 8);
                index += 8;

                info.Version = (uint)((header[index++] << 24) | (header[index++] << 16) |
                                        (header[index++] << 8) | header[index++]);

                info.OriginalFileSize = (uint)((header[index++] << 24) | (header[index++] << 16) |
                                                 (header[index++] << 8) | header[index++]);

                info.OriginalHash = new byte[32];
                Array.Copy(header, index, info.OriginalHash, 0, 32);
                index += 32;

                // This is the last field read, so index is not advanced past it.
                info.PasswordFrame = (uint)((header[index++] << 24) | (header[index++] << 16) |
                                            (header[index++] << 8) | header[index]);

                return info;
            }
            catch (Exception)
            {
                // Any exception while parsing becomes null, which the caller reports as a parse
                // failure.
                return null;
            }
        }

        private bool ValidateHeaderCrc(byte[] header)
        {
            try
            {
                // CRC16 covers bytes 0–253. Its byte-swapped result is compared with bytes 254–255
                // read big-endian.
                var calculatedCrc = SecurityAlgorithms.Crc16(header, 254);
                var providedCrc = (ushort)((header[254] << 8) | header[255]);
                return calculatedCrc == providedCrc;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task<bool> ValidateFileHashAsync(string filePath)
        {
            try
            {
                if (_packageInfo == null) return false;

                // 计算SHA256哈希
                var calculatedHash = await CalculateFileBodyHashAsync(filePath);
                var expectedHash = _packageInfo.OriginalHash;

                // SequenceEqual also requires equal lengths, and both hashes are 32 bytes.
                return calculatedHash.SequenceEqual(expectedHash);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool ValidatePasswordFrame(OtaPackageInfo packageInfo)
        {
            try
            {
                // A malformed build date makes CalculatePasswordFrame throw, which counts as a
                // failed check.
                var calculatedPass = SecurityAlgorithms.CalculatePasswordFrame(packageInfo.BuildDate, packageInfo.OriginalFileSize, packageInfo.Version);
                var expectedPass = packageInfo.PasswordFrame;

                return calculatedPass == expectedPass;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task<byte[]> CalculateFileBodyHashAsync(string filePath)
        {
            try
            {
                await using var fileStream = File.OpenRead(filePath);
                // 跳过前256字节包头，只对包体计算SHA256哈希
                fileStream.Seek(256, SeekOrigin.Begin);

                using var sha256 = System.Security.Cryptography.SHA256.Create();
                // Hashes from offset 256 to the end of the file, so any trailing data after the
                // firmware also fails this check.
                var hash = await sha256.ComputeHashAsync(fileStream);

                return hash;
            }
            catch (Exception)
            {
                // Rethrows so that ValidateFileHashAsync turns the error into a false result.
                throw;
            }
        }

        /// <summary>
        /// 取消正在进行的OTA升级
        /// </summary>
        public void CancelUpgrade()
        {
            // Does nothing when no upgrade is running. The cancel takes effect at the next chunk
            // check or retry delay.
            if (_isUpgrading && _otaCancellationTokenSource != null)
            {
                _otaCancellationTokenSource.Cancel();
                OnStatusChanged("正在取消OTA升级...", OtaStatus.Waring);
            }
        }

        private void OnProgressChanged(int current, int total)
        {
            // Handlers run synchronously on whatever thread is sending packages.
            ProgressChanged?.Invoke(this, new OtaProgressEventArgs(current, total));
        }
        private void OnStatusChanged(string message, OtaStatus status)
        {
            StatusChanged?.Invoke(this, new OtaStatusEventArgs(message, status));
        }
    }

    /// <summary>
    /// 安全算法类
    /// </summary>
    public static class SecurityAlgorithms
    {
        /// <summary>
        /// CRC16校验算法
        /// </summary>
        public static ushort Crc16(byte[] data, int len)
        {
            // Uses the reflected 0xA001 polynomial with a 0xFFFF start value, the MODBUS CRC-16
            // form.
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            // Swaps the two bytes, so 0x1234 becomes 0x3412. The shifted halves do not overlap, so
            // the addition acts as an OR, and the cast drops bits above 16.
            return (ushort)((crc >> 8) + (crc << 8));
        }

        /// <summary>
        /// CRC32校验算法
        /// </summary>
        public static uint Crc32(uint crc, byte[] buf, int len)
        {
            // The reflected 0xEDB88320 table is rebuilt on every call. Passing crc 0 starts a
            // fresh checksum, and passing an earlier result continues it.
            uint[] crcTable = new uint[256];
            for (int i = 0; i < 256; i++)
            {
                uint rem = (uint)i;
                for (int j = 0; j < 8; j++)
                {
                    if ((rem & 1) == 1)
                    {
                        rem >>= 1;
                        rem ^= 0xedb88320;
                    }
                    else
                    {
                        rem >>= 1;
                    }
                }
                crcTable[i] = rem;
            }

            // Inverting both before and after matches the standard CRC-32, so the effective start
            // value for crc 0 is 0xFFFFFFFF.
            crc = ~crc;
            for (int i = 0; i < len; i++)
            {
                byte octet = buf[i];
                crc = (crc >> 8) ^ crcTable[(crc & 0xFF) ^ octet];
            }
            return ~crc;
        }
        /// <summary>
        /// 计算Password帧（类似于VerifyCode校验）
        /// Build时间（4\2字节,年-256，如2024,实际值1768），固件大小，版本号
        /// </summary>
        public static uint CalculatePasswordFrame(string buildDate, uint fileSize, uint version)
        {
            // buildDate格式："YYYYMMDD" (8字符)
            if (buildDate.Length < 8)
                throw new ArgumentException("buildDate长度不足8位");

            // 提取年份：取前4位并减256
            if (!int.TryParse(buildDate.Substring(0, 4), out int year))
                throw new ArgumentException("buildDate年份格式错误");

            // A year field below 256 turns negative. For example, 0100 becomes -156, which formats
            // as "-0156", fails the uint parse and throws.
            year -= 0x0000_0100;  // 减256 (0x0000_0100)
            // D4 zero-pads a small positive year, so 300 becomes 44 and is written as "0044".
            string adjustedDate = $"{year:D4}{buildDate.Substring(4, 4)}";

            if (!uint.TryParse(adjustedDate, out uint buildDateValue))
                throw new ArgumentException($"调整后的日期格式错误: {adjustedDate}");

            // 使用位操作加密
            var code = buildDateValue ^ fileSize;
            // Rotates left by 5 bits. For example, 0x80000001 becomes 0x00000030.
            code = (code << 5) | (code >> 27);
            code ^= version;
            // Rotates left by 3 bits after mixing in the version, so every input bit is kept.
            code = (code << 3) | (code >> 29);

            return code;
        }
    }
}
