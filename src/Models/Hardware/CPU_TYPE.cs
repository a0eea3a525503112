namespace HWiNFO_Monitor.Models.Hardware
{
    /// <summary>
    /// CPU vendors; zero marks a CPU that is neither Intel nor AMD.
    /// </summary>
    public enum CPU_TYPE
    {
        CPU_TYPE_OTHER = 0,
        CPU_TYPE_INTEL = 1,
        CPU_TYPE_AMD = 2
    }
}
