/*
 * Immutable event data pairing a status message with an OtaStatus value, both set once in the
 * constructor.
 */
using System;

namespace HWiNFO_Monitor.Services.OTA
{
    public class OtaStatusEventArgs : EventArgs
    {
        public OtaStatusEventArgs(string message, OtaStatus status)
        {
            Message = message;
            Status = status;
        }

        public string Message { get; }
        public OtaStatus Status { get; }
    }
}
