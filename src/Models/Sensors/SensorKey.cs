/*
 * Immutable value-type key that identifies one sensor reading by its location, index, names and
 * type, copied from a SensorReading. Two keys are equal only when all eight fields match. The hash
 * mixes the same eight fields, so the key works in dictionaries and sets.
 */
using HWiNFO_Monitor.Models.Enums;

namespace HWiNFO_Monitor.Models.Sensors
{
    public readonly struct SensorKey : IEquatable<SensorKey>
    {
        public HWinfo_SensorDefs.ESENSOR_LOCATION SensorLocation { get; }
        public int SensorIndex { get; }
        public string SensorName { get; }
        public string SensorName2 { get; }
        public HWinfo_SensorDefs.EREADING_LOCATION ReadingLocation { get; }
        public int ReadingLocIndex { get; }
        public string ReadingName { get; }
        public HWinfo_SensorDefs.EREADING_TYPE Type { get; }

        /// <summary>
        /// The fields are copied when the key is built, so later changes to the reading do not
        /// alter the key.
        /// </summary>
        public SensorKey(SensorReading reading)
        {
            SensorLocation = reading.SensorLocation;
            SensorIndex = reading.SensorIndex;
            SensorName = reading.SensorName;
            SensorName2 = reading.SensorName2;
            ReadingLocation = reading.ReadingLocation;
            ReadingLocIndex = reading.ReadingLocIndex;
            ReadingName = reading.ReadingName;
            Type = reading.Type;
        }

        public bool Equals(SensorKey other)
        {
            // String == compares ordinally, so names that differ only in case give different keys.
            return SensorLocation == other.SensorLocation &&
                   SensorIndex == other.SensorIndex &&
                   SensorName == other.SensorName &&
                   SensorName2 == other.SensorName2 &&
                   ReadingLocation == other.ReadingLocation &&
                   ReadingLocIndex == other.ReadingLocIndex &&
                   ReadingName == other.ReadingName &&
                   Type == other.Type;
        }

        public override bool Equals(object? obj)
        {
            return obj is SensorKey key && Equals(key);
        }

        public override int GetHashCode()
        {
            // The hash starts at 17 and multiplies by 23 before adding each field's hash. Null
            // names add 0. Overflow wraps in the default unchecked context.
            return (((((((17 * 23 + SensorLocation.GetHashCode()) * 23 + SensorIndex.GetHashCode()) * 23 +
                         (SensorName?.GetHashCode() ?? 0)) * 23 + (SensorName2?.GetHashCode() ?? 0)) * 23 +
                         ReadingLocation.GetHashCode()) * 23 + ReadingLocIndex.GetHashCode()) * 23 +
                         (ReadingName?.GetHashCode() ?? 0)) * 23 + Type.GetHashCode();
        }
    }
}
