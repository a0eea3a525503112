using System.Collections.Concurrent;

namespace HWiNFO_Monitor.Models.Sensors
{
    /// <summary>
    /// One set of readings, keyed by the sensor they come from.
    /// </summary>
    public class DynamicSensorData
    {
        public ConcurrentDictionary<SensorKey, SensorReading> AllReadings { get; } = new();
    }
}
