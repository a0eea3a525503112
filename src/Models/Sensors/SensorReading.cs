using HWiNFO_Monitor.Models.Enums;

namespace HWiNFO_Monitor.Models.Sensors
{
    /// <summary>
    /// One reading of one sensor: the eight fields that SensorKey copies, plus the value and its
    /// unit.
    /// </summary>
    public class SensorReading
    {
        public HWinfo_SensorDefs.ESENSOR_LOCATION SensorLocation { get; set; }
        public int SensorIndex { get; set; }
        public string SensorName { get; set; } = string.Empty;
        public string SensorName2 { get; set; } = string.Empty;
        public HWinfo_SensorDefs.EREADING_LOCATION ReadingLocation { get; set; }
        public int ReadingLocIndex { get; set; }
        public string ReadingName { get; set; } = string.Empty;
        public HWinfo_SensorDefs.EREADING_TYPE Type { get; set; }
        public double Value { get; set; }
        public string Unit { get; set; } = string.Empty;
    }
}
