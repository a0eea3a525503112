/*
 * Event arguments that carry one PeripheralDeviceInfo to handlers, set in the constructor and
 * read-only afterwards.
 */
using System;

namespace HWiNFO_Monitor.Services.CommProtocol
{
    /// <summary>
    /// 设备信息事件参数
    /// </summary>
    public class PeripheralDeviceInfoEventArgs : EventArgs
    {
        public PeripheralDeviceInfo DeviceInfo { get; }

        public PeripheralDeviceInfoEventArgs(PeripheralDeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }
    }
}
