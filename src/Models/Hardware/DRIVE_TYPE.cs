namespace HWiNFO_Monitor.Models.Hardware
{
    /// <summary>
    /// Drive kinds; ATA drives are listed as HDD and NVMe drives as SSD.
    /// </summary>
    public enum DRIVE_TYPE
    {
        DRIVE_TYPE_HDD,
        DRIVE_TYPE_SSD
    }
}
