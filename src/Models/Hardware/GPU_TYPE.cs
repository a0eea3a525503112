/*
 * Classifies a GPU as integrated or discrete; zero means unknown.
 */
namespace HWiNFO_Monitor.Models.Hardware
{
    public enum GPU_TYPE
    {
        GPU_TYPE_UNKNOWN = 0,
        GPU_TYPE_INTEGRATED = 1,
        GPU_TYPE_DISCRETE = 2
    }
}
