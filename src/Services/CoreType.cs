/*
 * Labels a CPU core as performance, efficient or unknown, which is zero.
 */
namespace HWiNFO_Monitor.Services
{
    public enum CoreType
    {
        Unknown = 0,
        Performance = 1,
        Efficient = 2
    }
}
