/*
 * Sends the display a 0x10 request frame built by CommProtocolService, and when that service
 * decodes an answer and raises PeripheralDeviceInfoReceived, stores it and passes it on as
 * DeviceInfoUpdated. RequestLatestInfo returns at once, and nothing links a request to the answer
 * that follows.
 */
using HWiNFO_Monitor.Services.CommProtocol;
using HWiNFO_Monitor.Services.USB;
using System;

namespace HWiNFO_Monitor.Services.DeviceINFO
{
    /// <summary>
    /// Asks the display for its type and firmware version and keeps the last answer.
    /// </summary>
    public class DeviceInfoService : IDeviceInfoService
    {
        private readonly ICommProtocolService _commProtocolService;
        private readonly IUsbService _usbService;

        /// <summary>
        /// Null until the first answer arrives; each answer replaces it, including one that came
        /// without a request.
        /// </summary>
        public PeripheralDeviceInfo? LatestDeviceInfo { get; private set; }

        public event EventHandler<PeripheralDeviceInfo>? DeviceInfoUpdated;

        public DeviceInfoService(ICommProtocolService commProtocolService, IUsbService usbService)
        {
            _commProtocolService = commProtocolService;
            _usbService = usbService;
            // Attached in the constructor, so an answer that arrives before any request is still
            // kept.
            _commProtocolService.PeripheralDeviceInfoReceived += OnPeripheralDeviceInfoReceived;
        }

        /// <summary>
        /// The answer arrives later through PeripheralDeviceInfoReceived.
        /// </summary>
        public void RequestLatestInfo()
        {
            // The send task is discarded, so a failed send is not seen here and LatestDeviceInfo
            // keeps its old value.
            _ = _usbService.SendDataAsync(_commProtocolService.CreateDeviceInfoRequest());
        }

        private void OnPeripheralDeviceInfoReceived(object? sender, PeripheralDeviceInfoEventArgs e)
        {
            LatestDeviceInfo = e.DeviceInfo;
            // Raised on the thread that raised PeripheralDeviceInfoReceived, so UI handlers may
            // need to dispatch.
            DeviceInfoUpdated?.Invoke(this, e.DeviceInfo);
        }
    }
}
