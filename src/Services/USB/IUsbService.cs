/*
 * Contract for a disposable USB device link that initialises asynchronously, sends bytes and
 * reports connection state. It raises events when the connection changes or data arrives.
 */
using System;
using System.Threading.Tasks;

namespace HWiNFO_Monitor.Services.USB
{
    public interface IUsbService : IDisposable
    {
        Task<bool> InitializeAsync();

        /// <summary>
        /// 异步发送数据到USB设备
        /// </summary>
        Task SendDataAsync(byte[] data);

        /// <summary>
        /// 获取当前USB设备连接状态
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// USB设备连接状态改变事件
        /// </summary>
        event EventHandler<DeviceConnectionEventArgs>? ConnectionChanged;

        event EventHandler<UsbDataReceivedEventArgs>? DataReceived;
    }
}
