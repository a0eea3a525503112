/*
 * Event data carrying the received bytes in the array passed in, without copying it.
 */
using System;

namespace HWiNFO_Monitor.Services.USB
{
    public class UsbDataReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; }

        public UsbDataReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
