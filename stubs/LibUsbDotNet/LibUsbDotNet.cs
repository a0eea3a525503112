// Stand-in for the LibUsbDotNet USB library (not the real package; no USB library is served): the
// members LibUsbService calls. It finds no device: AllDevices is empty and OpenUsbDevice returns
// null, so LibUsbService reports "not connected".
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        public static List<UsbRegistry> AllDevices { get; } = new();

        public static UsbDevice? OpenUsbDevice(UsbDeviceFinder finder) => null;

        public abstract bool IsOpen { get; }

        public abstract UsbEndpointReader OpenEndpointReader(ReadEndpointID endpointId);

        public abstract UsbEndpointWriter OpenEndpointWriter(WriteEndpointID endpointId);

        public abstract bool Close();
    }

    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);

        bool ClaimInterface(int interfaceId);

        bool ReleaseInterface(int interfaceId);
    }

    public abstract class UsbEndpointReader : IDisposable
    {
        public abstract ErrorCode Read(byte[] buffer, int timeout, out int transferLength);

        public abstract void Dispose();
    }

    public abstract class UsbEndpointWriter : IDisposable
    {
        public abstract ErrorCode Write(byte[] buffer, int timeout, out int transferLength);

        public abstract void Dispose();
    }

    public class UsbException : Exception
    {
    }
}

namespace LibUsbDotNet.Main
{
    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid)
        {
        }
    }

    public class UsbRegistry
    {
        public int Vid { get; }

        public int Pid { get; }
    }

    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81
    }

    public enum WriteEndpointID : byte
    {
        Ep01 = 0x01
    }

    public enum ErrorCode
    {
        None = 0,
        IoTimedOut = -116
    }
}
