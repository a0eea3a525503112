using System;
using System.Threading;
using System.Threading.Tasks;

namespace HWiNFO_Monitor.Services.CommProtocol
{
    /// <summary>
    /// Builds and parses the byte frames exchanged with the peripheral, including OTA command
    /// traffic.
    /// </summary>
    public interface ICommProtocolService
    {
        /// <summary>
        /// 处理接收到的请求
        /// </summary>
        byte[] ProcessRequest(byte[] request);

        /// <summary>
        /// 创建获取设备信息的请求
        /// </summary>
        byte[] CreateDeviceInfoRequest();

        /// <summary>
        /// 是否处于OTA固件升级模式
        /// </summary>
        bool IsInOtaMode { get; }

        /// <summary>
        /// 进入OTA固件升级模式
        /// </summary>
        void EnterOtaMode();

        /// <summary>
        /// 退出OTA固件升级模式
        /// </summary>
        void ExitOtaMode();

        /// <summary>
        /// 发送OTA命令并等待响应
        /// </summary>
        Task<byte[]> SendOtaCommandAsync(byte commandCode, byte[] data, CancellationToken cancellationToken = default);

        /// <summary>
        /// 设备信息接收事件，当接收到设备信息响应时触发
        /// </summary>
        event EventHandler<PeripheralDeviceInfoEventArgs> PeripheralDeviceInfoReceived;
    }
}
