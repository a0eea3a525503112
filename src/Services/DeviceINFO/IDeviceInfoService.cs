/*
 * Exposes the latest peripheral device info, which may be null, its update event and a refresh
 * request.
 */
using HWiNFO_Monitor.Services.CommProtocol;
using System;

namespace HWiNFO_Monitor.Services.DeviceINFO
{
    public interface IDeviceInfoService
    {
        PeripheralDeviceInfo? LatestDeviceInfo { get; }

        event EventHandler<PeripheralDeviceInfo> DeviceInfoUpdated;

        void RequestLatestInfo();
    }
}
