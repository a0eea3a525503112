/*
 * Event data for OTA progress: a current and total count, plus Percentage derived from them.
 */
#nullable enable
using System;

namespace HWiNFO_Monitor.Services.OTA
{
    public class OtaProgressEventArgs : EventArgs
    {
        public OtaProgressEventArgs(int current, int total)
        {
            Current = current;
            Total = total;
        }

        public int Current { get; }
        public int Total { get; }

        public double Percentage
        {
            get
            {
                if (Total <= 0) return 0;
                // Returns 0 when Total is zero or negative. For example, 30 of 120 gives 25.0, and
                // the double cast keeps integer division from truncating.
                return (double)Current / Total * 100;
            }
        }
    }
}
