/*
 * Finds a USB CDC serial device through WMI by fixed vendor and product IDs, opens its COM port at
 * 115200 baud, 8 data bits, no parity, and relays incoming bytes through DataReceived and link
 * changes through ConnectionChanged. Initialize tears down and restarts two detectors that both
 * end in TryConnectToDevice: a WMI watcher for plug events and a 2-second polling timer. Serial
 * errors schedule delayed reinitializations, at most five before a successful connect resets the
 * count. Every path that creates or closes _serialPort holds _syncLock, which is reentrant, so
 * nested calls do not deadlock. Dispose sets _disposed under that lock, which stops further
 * connects.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace HWiNFO_Monitor.Services.USB
{
    public class CdcSerialService : IUsbService
    {
        /// <summary>
        /// Matched as four-digit uppercase hex inside PnP DeviceID strings; for example, 0x303A
        /// becomes VID_303A.
        /// </summary>
        private const int VendorID = 0x303A;
        private const int ProductID = 0x4000;

        private SerialPort _serialPort;
        private readonly object _syncLock = new object();
        private bool _disposed;
        private bool _isMonitoring;
        private ManagementEventWatcher _deviceWatcher;
        /// <summary>
        /// Counts reinitializations started by serial errors. TryReconnect stops at 5, and a
        /// successful connect resets it to 0.
        /// </summary>
        private int _reTryCount;

        // 轮询检测相关
        private Timer _pollingTimer;
        /// <summary>
        /// Serves as both the initial delay and the period of _pollingTimer, in milliseconds.
        /// </summary>
        private const int POLLING_INTERVAL = 2000; // 2秒轮询间隔

        public bool IsConnected
        {
            get
            {
                lock (_syncLock)
                {
                    // A null port, because it was never connected or was already cleaned up, reads
                    // as disconnected.
                    return _serialPort?.IsOpen ?? false;
                }
            }
        }

        public event EventHandler<DeviceConnectionEventArgs> ConnectionChanged;
        public event EventHandler<UsbDataReceivedEventArgs> DataReceived;

        public async Task<bool> InitializeAsync()
        {
            // Runs the synchronous Initialize, which queries WMI and opens the port, on a pool
            // thread so the caller is not blocked.
            return await Task.Run(Initialize);
        }

        private bool Initialize()
        {
            lock (_syncLock)
            {
                try
                {
                    // A reconnect that was pending when the service was disposed starts nothing.
                    if (_disposed) return false;
                    // Both detectors are stopped first, so a repeat call from TryReconnect does
                    // not leave a second watcher or an orphaned timer running.
                    StopDeviceMonitoring();
                    StopPolling();

                    // 首先尝试直接连接
                    bool connected = TryConnectToDevice();

                    // 启动事件监控和轮询
                    StartDeviceMonitoring();
                    // The detectors start even when the first attempt fails, so a device plugged
                    // in later is still picked up; the return value reflects only this first
                    // attempt.
                    StartPolling();

                    return connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private void StartPolling()
        {
            // The callback runs on a pool thread every POLLING_INTERVAL ms, starting one interval
            // after creation.
            _pollingTimer = new Timer(PollDeviceStatus, null, POLLING_INTERVAL, POLLING_INTERVAL);
        }

        private void StopPolling()
        {
            _pollingTimer?.Dispose();
            _pollingTimer = null;
        }

        private void PollDeviceStatus(object state)
        {
            try
            {
                // Each tick runs a WMI query outside the lock; only the reconnect and removal
                // paths below take it.
                bool currentDeviceExists = CheckDeviceExistence();

                // If the device is present but closed, a reconnect is scheduled. If it is absent,
                // OnDeviceRemoved runs, which does nothing unless a port is still open, so
                // repeated ticks with no device raise no events.
                if (currentDeviceExists)
                {
                    // 设备存在，如果当前未连接则尝试重新连接
                    if (!IsConnected)
                    {
                        // The connect attempt is deferred by 1 s and not awaited.
                        // TryConnectToDevice returns at once if another path has connected in the
                        // meantime.
                        Task.Delay(1000).ContinueWith(_ => { TryConnectToDevice(); });
                    }
                }
                else
                {
                    // 设备不存在，处理移除
                    OnDeviceRemoved();
                }
            }
            catch (Exception)
            {
            }
        }

        // 设备存在性检查
        private bool CheckDeviceExistence()
        {
            try
            {
                // The device counts as present only if a COM port name can be parsed for it. A
                // matching device whose Name lacks "(COM", or any WMI failure, counts as absent.
                if (!string.IsNullOrEmpty(FindComPortByVidPid(VendorID, ProductID)))
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs under _syncLock, so two attempts never build ports at once, and none opens a port
        /// once the service is disposed.
        /// </summary>
        private bool TryConnectToDevice()
        {
            lock (_syncLock)
            {
                if (_disposed)
                {
                    return false;
                }

                // Repeat calls from the watcher, the poller and TryReconnect return true here
                // without touching the open port.
                if (IsConnected)
                {
                    return true;
                }

                try
                {
                    string comPort = FindComPortByVidPid(VendorID, ProductID);

                    if (string.IsNullOrEmpty(comPort))
                    {
                        return false;
                    }

                    // Sets 115200 baud, 8 data bits, no parity and no handshake, leaving stop bits
                    // at the SerialPort default. DTR and RTS stay low, and 1 s read and write
                    // timeouts bound blocking calls.
                    _serialPort = new SerialPort(comPort)
                    {
                        BaudRate = 115200,
                        Parity = Parity.None,
                        DataBits = 8,
                        Handshake = Handshake.None,
                        ReadTimeout = 1000,
                        WriteTimeout = 1000,
                        DtrEnable = false,
                        RtsEnable = false
                    };

                    // CleanupResources detaches exactly these two handlers before closing the
                    // port.
                    _serialPort.DataReceived += SerialPort_DataReceived;
                    _serialPort.ErrorReceived += SerialPort_ErrorReceived;

                    _serialPort.Open();

                    // Clears anything buffered from before this session before the connection is
                    // announced.
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();

                    // A successful open resets the error-retry budget.
                    _reTryCount = 0;
                    // Raised while _syncLock is still held, so handlers run inside the lock on the
                    // connecting thread.
                    OnConnectionChanged(true);
                    return true;
                }
                catch (Exception)
                {
                    // A failed Open or setup disposes the half-built port and nulls it, so
                    // IsConnected stays false and a later attempt starts fresh.
                    CleanupResources();
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs on a SerialPort worker thread without taking _syncLock. The null and IsOpen checks
        /// skip a port that has already been cleaned up, and exceptions from a port closed mid-read
        /// are swallowed.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (_serialPort == null || !_serialPort.IsOpen)
                    return;

                int bytesToRead = _serialPort.BytesToRead;
                if (bytesToRead == 0) return;

                // The buffer is sized to what is waiting now, for example 37 bytes. Read may
                // return fewer, so only the first bytesRead bytes are forwarded, as a fresh array.
                byte[] buffer = new byte[bytesToRead];
                int bytesRead = _serialPort.Read(buffer, 0, bytesToRead);

                if (bytesRead > 0)
                {
                    OnDataReceived(buffer.Take(bytesRead).ToArray());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Any serial error reported by the port schedules TryReconnect on a pool thread; the port
        /// itself is left as it is here.
        /// </summary>
        private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // 出现错误可能是设备被拔出，尝试重连
            Task.Run(TryReconnect);
        }

        private async Task TryReconnect()
        {
            // Once the count reaches 5, further errors are ignored until a successful connect
            // resets _reTryCount. Each attempt waits 3000 ms and then reruns the full Initialize,
            // which restarts the watcher and the timer.
            if(_reTryCount >= 5) return;
            await Task.Delay(3000);
            _reTryCount++;
            this.Initialize();
        }

        public async Task SendDataAsync(byte[] data)
        {
            // The write runs on a pool thread under _syncLock, so it cannot overlap a connect,
            // cleanup or Dispose. With no open port, the data is dropped silently.
            await Task.Run(() =>
            {
                lock (_syncLock)
                {
                    if (_disposed || _serialPort == null || !_serialPort.IsOpen)
                    {
                        return;
                    }

                    try
                    {
                        // Blocks for at most WriteTimeout (1000 ms). A timeout or I/O error raises
                        // ConnectionChanged(false) but leaves the port and IsConnected unchanged.
                        _serialPort.Write(data, 0, data.Length);
                    }
                    catch (Exception)
                    {
                        OnConnectionChanged(false);
                    }
                }
            });
        }

        // 检测VID/PID函数
        private string FindComPortByVidPid(int vid, int pid)
        {
            try
            {
                // X4 gives four uppercase hex digits, so 0x303A and 0x4000 become 303A and 4000 to
                // match the VID_ and PID_ parts of DeviceID.
                string vidStr = vid.ToString("X4");
                string pidStr = pid.ToString("X4");

                // The query is limited to one device setup class by its GUID; the vendor and
                // product matching happens in the loop.
                using var searcher = new ManagementObjectSearcher(
                    $"SELECT * FROM Win32_PnPEntity WHERE ClassGuid='{{4d36e978-e325-11ce-bfc1-08002be10318}}'");
                using var devices = searcher.Get();

                foreach (ManagementBaseObject device in devices)
                {
                    string deviceId = device["DeviceID"]?.ToString() ?? "";
                    string name = device["Name"]?.ToString() ?? "";

                    if (deviceId.Contains($"VID_{vidStr}") && deviceId.Contains($"PID_{pidStr}"))
                    {
                        // Takes the text between "(" and ")". For example, with Name "Device
                        // (COM5)", "(COM" is at 7 and ")" at 12, so Substring(8, 4) gives "COM5".
                        // A Name that starts with "(COM" at index 0 is not accepted.
                        int comIndex = name.IndexOf("(COM");
                        if (comIndex > 0)
                        {
                            int closeParen = name.IndexOf(")", comIndex);
                            if (closeParen > comIndex)
                            {
                                return name.Substring(comIndex + 1, closeParen - comIndex - 1);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Null covers no match, a match without a parsable COM name, and any WMI exception;
            // otherwise the first parsable match is returned.
            return null;
        }

        // 设备监控
        private void StartDeviceMonitoring()
        {
            // The _isMonitoring guard keeps repeated starts to a single watcher;
            // StopDeviceMonitoring clears the flag.
            if (_isMonitoring)
            {
                return;
            }

            try
            {
                // 监听目标端口设备变化
                WqlEventQuery query = new WqlEventQuery(
                    "__InstanceOperationEvent",
                    new TimeSpan(0, 0, 1),
                    $"TargetInstance ISA 'Win32_PnPEntity' AND (TargetInstance.ClassGuid = '{{4d36e978-e325-11ce-bfc1-08002be10318}}') AND " +
                    $"(TargetInstance.DeviceID LIKE '%VID_{VendorID:X4}%' " +
                    $"AND TargetInstance.DeviceID LIKE '%PID_{ProductID:X4}%')"); 

                // Watches creation, deletion and modification of PnP entities in the same class
                // with both IDs in DeviceID; the TimeSpan makes WMI poll every 1 s.
                _deviceWatcher = new ManagementEventWatcher(query);
                _deviceWatcher.EventArrived += OnDeviceEventArrived;
                _deviceWatcher.Start();

                // If building the query or Start throws, the flag stays false, so the next
                // Initialize tries again while polling still covers detection.
                _isMonitoring = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on a WMI thread; the event's class name tells creation, deletion and modification
        /// apart.
        /// </summary>
        private void OnDeviceEventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                ManagementBaseObject targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                string deviceId = targetInstance["DeviceID"]?.ToString();
                string deviceName = targetInstance["Name"]?.ToString();
                string eventType = e.NewEvent.ClassPath.ClassName;

                // 忽略复合设备和非目标设备
                if (ShouldIgnoreDevice(deviceName, deviceId))
                {
                    return;
                }

                // Creation and modification both wait 1 s before a connect attempt. Deletion
                // reports disconnected at once and cleans up 500 ms later, when OnDeviceRemoved
                // raises a second disconnected event only if the port was still open.
                switch (eventType)
                {
                    case "__InstanceCreationEvent":
                        // 延迟检查确保设备完全就绪
                        Task.Delay(1000).ContinueWith(_ => TryConnectToDevice());
                        break;

                    case "__InstanceDeletionEvent":
                        // 立即更新连接状态
                        OnConnectionChanged(false);
                        Task.Delay(500).ContinueWith(_ => OnDeviceRemoved());
                        break;

                    case "__InstanceModificationEvent":
                        // 设备状态改变
                        Task.Delay(1000).ContinueWith(_ => TryConnectToDevice());
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        private bool ShouldIgnoreDevice(string deviceName, string deviceId)
        {
            // Keeps only entries that have both strings, no "Composite Device" in the name, both
            // IDs in DeviceID, and "(COM" or "Serial" in the name; anything else is ignored.
            if (string.IsNullOrEmpty(deviceName) || string.IsNullOrEmpty(deviceId))
                return true;

            // 忽略复合设备
            if (deviceName.Contains("Composite Device"))
                return true;

            // 检查是否是我们的设备
            string vidHex = VendorID.ToString("X4");
            string pidHex = ProductID.ToString("X4");

            if (!deviceId.Contains($"VID_{vidHex}") || !deviceId.Contains($"PID_{pidHex}"))
                return true;

            // 检查是否包含COM端口信息
            if (!deviceName.Contains("(COM") && !deviceName.Contains("Serial"))
                return true;

            return false;
        }

        private void StopDeviceMonitoring()
        {
            // Returns at once when no watcher is running. If Stop throws, the exception is
            // swallowed and _isMonitoring stays true.
            if (!_isMonitoring)
                return;

            try
            {
                if (_deviceWatcher != null)
                {
                    _deviceWatcher.EventArrived -= OnDeviceEventArrived;
                    _deviceWatcher.Stop();
                    _deviceWatcher.Dispose();
                    _deviceWatcher = null;
                }

                _isMonitoring = false;
            }
            catch (Exception)
            {
            }
        }

        // 设备移除处理
        private void OnDeviceRemoved()
        {
            // Checks and cleans up under _syncLock, so a connect in progress finishes first.
            // Returning when nothing is open keeps poll ticks without a device from raising
            // events.
            lock (_syncLock)
            {
                if (!IsConnected)
                {
                    return;
                }

                // 释放资源
                CleanupResources();

                // 通知应用程序设备已断开
                OnConnectionChanged(false);
            }
        }

        private void CleanupResources()
        {
            // Handlers are detached before Close, so this port's events no longer reach the
            // service.
            try
            {
                if (_serialPort != null)
                {
                    _serialPort.DataReceived -= SerialPort_DataReceived;
                    _serialPort.ErrorReceived -= SerialPort_ErrorReceived;

                    if (_serialPort.IsOpen)
                    {
                        _serialPort.Close();
                    }

                    _serialPort.Dispose();
                    // Nulling the field is what makes IsConnected report false.
                    _serialPort = null;
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnConnectionChanged(bool isConnected)
        {
            // Raised synchronously on whichever thread called it: the connecting thread, a WMI
            // thread or a pool thread.
            ConnectionChanged?.Invoke(this, new DeviceConnectionEventArgs(isConnected));
        }

        private void OnDataReceived(byte[] data)
        {
            DataReceived?.Invoke(this, new UsbDataReceivedEventArgs(data));
        }

        public void Dispose()
        {
            lock (_syncLock)
            {
                if (_disposed) return;

                // Setting _disposed under the lock makes every later TryConnectToDevice and
                // Initialize return false, including delayed attempts already scheduled.
                _disposed = true;
                StopDeviceMonitoring();
                StopPolling();
                // The detectors stop before the port closes, so neither can start a new attempt
                // during cleanup.
                CleanupResources();
            }
        }
    }
}
