/*
 * Talks to a USB device with fixed vendor and product IDs through LibUsbDotNet: it opens the
 * device, claims interface 0 where possible, and uses endpoint 1 for both reading and writing.
 * Initialize enumerates devices, starts a WMI watcher that connects on plug-in and cleans up on
 * removal, and then tries to connect. A background thread reads up to 64 bytes at a time and
 * forwards them through DataReceived, while ConnectionChanged reports connects and disconnects.
 * Connect, removal and send hold _syncLock, and CleanupResources stops the read thread before it
 * closes the device.
 */
using LibUsbDotNet;
using LibUsbDotNet.Main;
using System;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace HWiNFO_Monitor.Services.USB
{
    public class LibUsbService : IUsbService
    {
        /// <summary>
        /// Matched as four-digit hex in WMI DeviceIDs and passed to UsbDeviceFinder when opening
        /// the device.
        /// </summary>
        private const int VendorId = 0x303C;
        private const int ProductId = 0x3001;
        /// <summary>
        /// Milliseconds allowed for each endpoint read and write; a read with no data returns
        /// IoTimedOut after this long and the loop goes round again.
        /// </summary>
        private const int Timeout = 5000;

        private UsbDevice _device;
        private UsbEndpointReader _reader;
        private UsbEndpointWriter _writer;
        /// <summary>
        /// The current read thread; ReadDataLoop exits once this field points to a different
        /// thread.
        /// </summary>
        private Thread _readThread;
        private bool _disposed;
        /// <summary>
        /// Set by CleanupResources and cleared just before a new read thread starts.
        /// </summary>
        private bool _shouldStop;
        private ManagementEventWatcher _deviceWatcher;
        private readonly object _syncLock = new object();
        private bool _isMonitoring;

        /// <summary>
        /// Reads the open state of _device without taking the lock. CleanupResources nulls _device,
        /// which makes this false.
        /// </summary>
        public bool IsConnected => _device?.IsOpen ?? false;

        public event EventHandler<DeviceConnectionEventArgs> ConnectionChanged;
        public event EventHandler<UsbDataReceivedEventArgs> DataReceived;

        public Task<bool> InitializeAsync()
        {
            // Enumeration, watcher setup and the open all run on a pool thread.
            return Task.Run(() => Initialize());
        }

        private bool Initialize()
        {
            // Holds _syncLock through enumeration, watcher start and the first connect.
            // TryConnectToDevice takes the same lock again, which Monitor allows on the same
            // thread.
            lock (_syncLock)
            {
                try
                {
                    // 首先枚举所有USB设备信息
                    PrintAllUsbDevices();

                    // 启动事件监控
                    StartDeviceMonitoring();

                    // 尝试连接设备
                    return TryConnectToDevice();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        // 枚举所有USB设备信息
        private void PrintAllUsbDevices()
        {
            try
            {
                // 使用ManagementObjectSearcher查询所有USB设备
                using var searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_USBHub");
                using var usbDevices = searcher.Get();

                foreach (ManagementBaseObject usbDevice in usbDevices)
                {
                    string deviceId = usbDevice["DeviceID"]?.ToString();
                    string name = usbDevice["Name"]?.ToString();
                    string description = usbDevice["Description"]?.ToString();
                    string pnpDeviceId = usbDevice["PNPDeviceID"]?.ToString();

                    // 检查是否是目标设备
                    if (deviceId != null)
                    {
                        if (deviceId.Contains($"VID_{VendorId:X4}"))
                        {
                            bool hasTargetPid = deviceId.Contains($"PID_{ProductId:X4}");
                        }
                    }
                }

                // 同时使用libusb枚举所有设备
                var allDevices = UsbDevice.AllDevices;
                foreach (UsbRegistry device in allDevices)
                {
                    if (device.Vid == VendorId)
                    {
                        bool isTargetDevice = device.Pid == ProductId;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void StartDeviceMonitoring()
        {
            if (_isMonitoring)
            {
                return;
            }

            try
            {
                // 监听USB设备的连接、断开和修改事件
                WqlEventQuery query = new WqlEventQuery(
                    "__InstanceOperationEvent",
                    new TimeSpan(0, 0, 2), // 检查间隔2秒
                    $"TargetInstance ISA 'Win32_PnPEntity' AND " +
                    $"(TargetInstance.DeviceID LIKE '%VID_303C%' AND TargetInstance.DeviceID LIKE '%PID_3001%')");

                // WMI checks for creation, deletion and modification of matching PnP entities
                // every 2 s. The literals 303C and 3001 are the hex forms of VendorId and
                // ProductId.
                _deviceWatcher = new ManagementEventWatcher(query);
                _deviceWatcher.EventArrived += OnUsbEventArrived;
                _deviceWatcher.Start();

                // Stays false if setup throws, so the next Initialize tries the watcher again.
                _isMonitoring = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on a WMI thread. It re-checks both IDs in DeviceID and acts only on creation and
        /// deletion, so modification events are dropped.
        /// </summary>
        private void OnUsbEventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                ManagementBaseObject targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                string deviceId = targetInstance["DeviceID"]?.ToString();
                string deviceDescription = targetInstance["Description"]?.ToString();

                if (string.IsNullOrEmpty(deviceId))
                    return;

                // 检查是否是我们的目标设备
                if (!deviceId.Contains($"VID_{VendorId:X4}") || !deviceId.Contains($"PID_{ProductId:X4}"))
                {
                    return;
                }

                string eventType = e.NewEvent.ClassPath.ClassName;

                // Plug-in connects at once, with no settle delay. Removal goes through
                // OnDeviceRemoved, which cleans up and raises a disconnected event only if the
                // device was open.
                if (eventType == "__InstanceCreationEvent")
                {
                    // 设备接入事件
                    TryConnectToDevice();
                }
                else if (eventType == "__InstanceDeletionEvent")
                {
                    // 设备断开事件  
                    OnDeviceRemoved();
                }
            }
            catch (Exception)
            {
            }
        }

        // 连接设备
        private bool TryConnectToDevice()
        {
            // The lock makes connect attempts from the watcher and Initialize run one at a time.
            // The IsConnected check lets a later attempt return true without reopening. Once
            // disposed, nothing is opened again.
            lock (_syncLock)
            {
                if (_disposed)
                {
                    return false;
                }

                if (IsConnected)
                {
                    return true;
                }

                try
                {
                    // InitializeDevice handles its own failures and cleanup; this catch maps
                    // anything it lets through to false.
                    return InitializeDevice();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        // 初始化USB设备
        private bool InitializeDevice()
        {
            try
            {
                // 创建USB设备查找器
                var usbFinder = new UsbDeviceFinder(VendorId, ProductId);

                // 打开USB设备
                _device = UsbDevice.OpenUsbDevice(usbFinder);

                // A null result ends the attempt here, before the reader, writer or thread are
                // touched.
                if (_device == null)
                {
                    return false;
                }

                // 对于libusb-1.0需要设置配置并claim接口
                var wholeDevice = _device as IUsbDevice;
                // Only devices exposed as IUsbDevice get configuration 1 selected and interface 0
                // claimed; CleanupResources releases interface 0 again.
                if (wholeDevice != null)
                {
                    wholeDevice.SetConfiguration(1);
                    wholeDevice.ClaimInterface(0);
                }

                // 打开端点进行通信
                _reader = _device.OpenEndpointReader(ReadEndpointID.Ep01);
                // Ep01 is used in both directions: reads come from its IN side and writes go to
                // its OUT side.
                _writer = _device.OpenEndpointWriter(WriteEndpointID.Ep01);

                // _shouldStop is cleared before the new thread starts, because the previous
                // cleanup left it true. IsBackground keeps this thread from holding the process
                // open.
                _shouldStop = false;
                _readThread = new Thread(ReadDataLoop)
                {
                    IsBackground = true,
                    Name = "USB-ReadThread",
                    Priority = ThreadPriority.AboveNormal
                };
                _readThread.Start();

                // Raised under _syncLock on the connecting thread, after the read thread is
                // already running.
                OnConnectionChanged(true);
                return true;
            }
            catch (Exception)
            {
                // Any failure after the open, such as a configuration, claim or endpoint error,
                // closes what was opened and nulls the fields.
                CleanupResources();
                return false;
            }
        }

        // 处理设备移除
        private void OnDeviceRemoved()
        {
            lock (_syncLock)
            {
                // Returning when nothing is open keeps duplicate removal events from raising a
                // second disconnect.
                if (!IsConnected)
                {
                    return;
                }

                // 释放资源
                CleanupResources();

                // 触发断开事件
                OnConnectionChanged(false);
            }
        }

        // 读取数据循环
        private void ReadDataLoop()
        {
            // A single 64-byte buffer is reused for every read. Each payload is copied out before
            // it is raised, so each handler receives its own array.
            byte[] buffer = new byte[64];

            // A reconnect starts a new thread and clears _shouldStop; a thread it replaced ends.
            while (!_shouldStop && Thread.CurrentThread == _readThread)
            {
                try
                {
                    // While the reader is null, for example during cleanup, the loop polls every
                    // 100 ms until _shouldStop ends it.
                    if (_reader == null)
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    // Blocks for at most Timeout (5000 ms); bytesRead is then between 0 and 64.
                    var error = _reader.Read(buffer, Timeout, out int bytesRead);

                    // Data is forwarded. A timeout loops at once, and any other error waits 100 ms
                    // before the next read, so a removed device does not spin the thread.
                    if (error == ErrorCode.None && bytesRead > 0)
                    {
                        // 处理接收到的数据
                        byte[] receivedData = new byte[bytesRead];
                        Buffer.BlockCopy(buffer, 0, receivedData, 0, bytesRead);

                        OnDataReceived(receivedData);
                    }
                    else if (error == ErrorCode.IoTimedOut)
                    {
                        // 超时是正常的，继续循环
                        continue;
                    }
                    else
                    {
                        // 其他错误，可能是设备拔出
                        Thread.Sleep(100);
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // An ObjectDisposedException ends the loop; other exceptions are ignored and
                    // reading continues while the loop condition holds.
                    if (ex is ObjectDisposedException)
                        break;
                }
            }
        }

        public Task SendDataAsync(byte[] data)
        {
            // Runs on a pool thread under _syncLock. With no device or writer, or after Dispose,
            // the data is dropped.
            return Task.Run(() =>
            {
                lock (_syncLock)
                {
                    if (_disposed || !IsConnected || _writer == null)
                    {
                        return;
                    }

                    try
                    {
                        // Blocks for at most 5000 ms. A UsbException is reported as
                        // ConnectionChanged(false) without cleaning up the device, and other
                        // exceptions are swallowed.
                        _writer.Write(data, Timeout, out int bytesWritten);
                    }
                    catch (UsbException)
                    {
                        // 设备可能已断开
                        OnConnectionChanged(false);
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        private void OnConnectionChanged(bool isConnected)
        {
            // Invoked synchronously on the calling thread, so subscribers may run inside
            // _syncLock.
            ConnectionChanged?.Invoke(this, new DeviceConnectionEventArgs(isConnected));
        }

        private void OnDataReceived(byte[] data)
        {
            // Invoked on the read thread.
            DataReceived?.Invoke(this, new UsbDataReceivedEventArgs(data));
        }

        private void StopDeviceMonitoring()
        {
            if (!_isMonitoring)
                return;

            try
            {
                if (_deviceWatcher != null)
                {
                    _deviceWatcher.EventArrived -= OnUsbEventArrived;
                    _deviceWatcher.Stop();
                    _deviceWatcher.Dispose();
                }
                _isMonitoring = false;
            }
            catch (Exception)
            {
            }
        }

        private void CleanupResources()
        {
            try
            {
                // Set first so the read loop exits at its next check; the reader and writer are
                // then disposed before the thread is joined.
                _shouldStop = true;

                // 先关闭端点
                _reader?.Dispose();
                _reader = null;

                _writer?.Dispose();
                _writer = null;

                // 等待读取线程结束
                if (_readThread != null && _readThread.IsAlive)
                {
                    // Waits at most 1000 ms. A thread still running is interrupted, which takes
                    // effect only when it sleeps, waits or joins.
                    if (!_readThread.Join(1000))
                    {
                        _readThread.Interrupt();
                    }
                }

                // 最后释放设备
                if (_device != null)
                {
                    // Interface 0 is released before Close, undoing the claim made in
                    // InitializeDevice. Nulling _device makes IsConnected false even if Close was
                    // skipped.
                    if (_device.IsOpen)
                    {
                        // 使用正确方式释放接口
                        var wholeDevice = _device as IUsbDevice;
                        wholeDevice?.ReleaseInterface(0);
                        _device.Close();
                    }
                    _device = null;
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            // Runs without _syncLock. Once _disposed is set, later TryConnectToDevice and
            // SendDataAsync calls do nothing. The device is released before the watcher stops.
            if (_disposed) return;

            _disposed = true;
            CleanupResources();
            StopDeviceMonitoring();
        }
    }
}
