/*
 * Event data telling subscribers whether the device link is now connected (true) or disconnected
 * (false).
 */
using System;

namespace HWiNFO_Monitor.Services.USB
{
    public class DeviceConnectionEventArgs : EventArgs
    {
        public bool IsConnected { get; }

        public DeviceConnectionEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }
}
