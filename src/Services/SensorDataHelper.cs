/*
 * Sorts sensor keys into static per-metric key sets, through which later calls read current
 * values. BuildSensorKeyCache tests every key against a list of matchers, each pairing a check on
 * type, locations, name and sometimes sensor index with the set it fills; one key can enter
 * several sets. Which GPU and CPU-temperature matchers join the list depends on the
 * StaticHardwareInfo given, and until the build runs every set is empty, so lookups return 0 or a
 * new ReadingValue. The averaging methods and both GetSensorReadingData overloads then read a
 * DynamicSensorData's values through those keys, the disk overload also filtering by serial
 * number.
 */
using HWiNFO_Monitor.Models.Hardware;
using HWiNFO_Monitor.Models.Sensors;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace HWiNFO_Monitor.Services
{
    /// <summary>
    /// All state lives in static members, so every caller shares one matcher list and one group of
    /// key sets; no instance holds its own.
    /// </summary>
    public class SensorDataHelper
    {
        /// <summary>
        /// Unanchored and case-insensitive, so any sensor name containing the letters DTS anywhere
        /// passes; only CpuTempKeyMatcher uses it, to narrow the "CPU Package" temperature keys it
        /// accepts.
        /// </summary>
        private static readonly Regex _dtsRegex = new(@"DTS", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Because the match is case-insensitive and unanchored, it also hits inside "P-core 3
        /// Clock" and "E-core 3 Clock", whose substring "core 3 Clock" fits; a name with words
        /// between the number and Clock, such as "Core 0 T0 Effective Clock", does not match.
        /// </summary>
        private static readonly Regex _coreClkRegex = new(@"Core\s+\d+\s+Clock", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Tested before the E-core pattern in GetCoreType; no name can satisfy both, because the
        /// letter before "-core" differs.
        /// </summary>
        private static readonly Regex _pCoreClkRegex = new(@"P-core\s+\d+\s+Clock", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _eCoreClkRegex = new(@"E-core\s+\d+\s+Clock", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Paired with READING_VOLT in GetCoreType; these patterns only classify keys already in
        /// the core voltage set and play no part in building it.
        /// </summary>
        private static readonly Regex _pCoreVoltRegex = new(@"P-core\s+\d+\s+VID", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _eCoreVoltRegex = new(@"E-core\s+\d+\s+VID", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Requires a thread token such as T0 between the core number and Usage, so "P-core 2 T1
        /// Usage" is Performance, while a name without the token falls to Unknown and is left out
        /// of the averages.
        /// </summary>
        private static readonly Regex _pCoreUsageRegex = new(@"P-core\s+\d+\s+T\d+\s+Usage", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _eCoreUsageRegex = new(@"E-core\s+\d+\s+T\d+\s+Usage", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Cache
        private static readonly HashSet<SensorKey> _cpuClkKeysCache = new();
        /// <summary>
        /// Each set here is filled by one or more matchers in BuildSensorKeyCache and read by the
        /// lookup methods; nothing in this class removes keys, so a key added by an earlier build
        /// stays even if its sensor later has no reading.
        /// </summary>
        private static readonly HashSet<SensorKey> _cpuUsageKeysCache = new();
        private static readonly HashSet<SensorKey> _cpuVoltKeysCache = new();
        /// <summary>
        /// Filled by whichever CPU temperature matcher BuildSensorKeyCache registers for the CPU
        /// type.
        /// </summary>
        private static readonly HashSet<SensorKey> _cpuTempKeysCache = new();
        private static readonly HashSet<SensorKey> _cpuFanKeysCache = new();
        private static readonly HashSet<SensorKey> _cpuAIOPumpKeysCache = new();
        private static readonly HashSet<SensorKey> _cpuTotalUsageKeysCache = new();
        private static readonly HashSet<SensorKey> _cpuPowerKeysCache = new();

        /// <summary>
        /// The temperature, D3D usage, core clock and power sets are shared by the discrete and
        /// integrated GPU matchers, so GetSensorReadingData reads them the same way whichever
        /// branch filled them.
        /// </summary>
        private static readonly HashSet<SensorKey> _gpuTempKeysCache = new();
        private static readonly HashSet<SensorKey> _gpuCoreUsageKeysCache = new();
        private static readonly HashSet<SensorKey> _gpuMemUsageKeysCache = new();
        private static readonly HashSet<SensorKey> _gpuD3DUsageKeysCache = new();
        private static readonly HashSet<SensorKey> _gpuCoreClkKeysCache = new();
        private static readonly HashSet<SensorKey> _gpuMemClkKeysCache = new();
        private static readonly HashSet<SensorKey> _gpuPowerKeysCache = new();
        private static readonly HashSet<SensorKey> _gpuVoltKeysCache = new();
        /// <summary>
        /// May hold more than one key, since its matcher accepts two names; GetSensorReadingData
        /// keeps only RPM readings from it.
        /// </summary>
        private static readonly HashSet<SensorKey> _gpuFanKeysCache = new();

        private static readonly HashSet<SensorKey> _memUsageKeysCache = new();
        private static readonly HashSet<SensorKey> _moboTempKeysCache = new();

        /// <summary>
        /// Each disk set holds keys of every drive together; the serial-number overload of
        /// GetSensorReadingData tells them apart by SensorName2.
        /// </summary>
        private static readonly HashSet<SensorKey> _diskTempKeysCache = new();
        private static readonly HashSet<SensorKey> _diskTotalActivityKeysCache = new();
        private static readonly HashSet<SensorKey> _diskReadRateKeysCache = new();
        private static readonly HashSet<SensorKey> _diskWriteRateKeysCache = new();

        /// <summary>
        /// Network matchers do not test sensor index, so keys of every network sensor with these
        /// names collect here, and GetSensorReadingData returns the value of just one of them.
        /// </summary>
        private static readonly HashSet<SensorKey> _netWorkTotalDLKeysCache = new();
        private static readonly HashSet<SensorKey> _netWorkTotalUPKeysCache = new();
        private static readonly HashSet<SensorKey> _netWorkCurDLKeysCache = new();
        private static readonly HashSet<SensorKey> _netWorkCurUPKeysCache = new();

        /// <summary>
        /// Pairs a key test with the set that a passing key joins; BuildSensorKeyCache needs only
        /// these two members, so a new metric needs a matcher class, a set and a registration in
        /// _matchers or in the hardware branches.
        /// </summary>
        private interface ISensorKeyMatcher
        {
            /// <summary>
            /// Runs for every key against every registered matcher; an exception here stops
            /// BuildSensorKeyCache midway and leaves the sets partly filled.
            /// </summary>
            bool IsMatch(SensorKey key);
            /// <summary>
            /// Returns a shared static set, not a copy; several matchers may return the same set.
            /// </summary>
            HashSet<SensorKey> TargetCache { get; }
        }

        /// <summary>
        /// Registered when the CPU type is not CPU_TYPE_AMD. Besides the type, locations and exact
        /// name, the sensor name must contain DTS, so a "CPU Package" temperature from another CPU
        /// sensor is not added.
        /// </summary>
        private class CpuTempKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _cpuTempKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_TEMP
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_CPU
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_PACKAGE
                    && key.ReadingName == "CPU Package" && _dtsRegex.IsMatch(key.SensorName);
            }
        }

        /// <summary>
        /// Registered only for CPU_TYPE_AMD; unlike CpuTempKeyMatcher it ignores the sensor name,
        /// so every CPU sensor reporting "CPU Die (average)" at package location is added.
        /// </summary>
        private class AmdCpuTempKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _cpuTempKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_TEMP
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_CPU
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_PACKAGE
                    && key.ReadingName == "CPU Die (average)";
            }
        }

        /// <summary>
        /// Takes the fan from the motherboard sensor rather than the CPU sensor: sensor location
        /// SENSOR_LOC_MOBO, reading location READING_LOC_CPU and the exact name "CPU".
        /// </summary>
        private class CpuFanKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _cpuFanKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_FAN
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_MOBO
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_CPU
                    && key.ReadingName == "CPU";
            }
        }

        /// <summary>
        /// Same motherboard fan test as CpuFanKeyMatcher but with the pump reading location and
        /// name; DEVICE_TYPE_CPU_AIOPUMP reads the result.
        /// </summary>
        private class CpuAIOPumpKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _cpuAIOPumpKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_FAN
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_MOBO
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_PUMP
                    && key.ReadingName == "AIO Pump";
            }
        }

        /// <summary>
        /// Has no name test, so every CPU clock at core location is collected, including names that
        /// neither the universal clock pattern nor GetCoreType recognise; those callers filter by
        /// name later.
        /// </summary>
        private class CpuClkKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _cpuClkKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_CLOCK
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_CPU
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_CORE;
            }
        }

        /// <summary>
        /// Collects per-thread usage keys; CalcCpuCoreAvg counts only "P-core n Tm Usage" and
        /// "E-core n Tm Usage" names, so the rest are cached but never averaged.
        /// </summary>
        private class CpuUsageKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _cpuUsageKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_USAGE
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_CPU
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_CORE_THREAD;
            }
        }

        /// <summary>
        /// The package-level usage reading by exact name; per-thread usage keys have
        /// READING_LOC_CORE_THREAD, so no key can enter both this set and _cpuUsageKeysCache.
        /// </summary>
        private class CpuTotalUsageKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _cpuTotalUsageKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_USAGE
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_CPU
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_PACKAGE
                    && key.ReadingName == "Total CPU Utility";
            }
        }

        /// <summary>
        /// Takes every CPU core-location voltage regardless of name; CalcCpuCoreAvg later keeps
        /// only the P-core and E-core VID names.
        /// </summary>
        private class CpuVoltKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _cpuVoltKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_VOLT
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_CPU
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_CORE;
            }
        }

        /// <summary>
        /// Package power by exact name; other CPU power readings at package location are left out.
        /// </summary>
        private class CpuPowerKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _cpuPowerKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_POWER
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_CPU
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_PACKAGE
                    && key.ReadingName == "CPU Package Power";
            }
        }

        /// <summary>
        /// Only sensor index 0 is read, which limits the set to one GPU sensor when several exist;
        /// both package and GPU-core reading locations are accepted for the same "GPU Temperature"
        /// name.
        /// </summary>
        private class GpuTempKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuTempKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_TEMP
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_GPU
                    && key.SensorIndex == 0
                    && (key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_PACKAGE
                        || key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_GPU_CORE)
                    && key.ReadingName == "GPU Temperature";
            }
        }

        /// <summary>
        /// Accepts the same name in two shapes, a usage reading at memory location or a
        /// READING_OTHER reading at unknown location; the when guards send every other combination
        /// to false.
        /// </summary>
        private class GpuMemUsageKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuMemUsageKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type switch
                {
                    Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_USAGE when
                        key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_GPU &&
                        key.SensorIndex == 0 &&
                        key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_MEMORY =>
                            key.ReadingName == "GPU Memory Usage",

                    Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_OTHER when
                        key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_GPU &&
                        key.SensorIndex == 0 &&
                        key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_UNKNOWN =>
                            key.ReadingName == "GPU Memory Usage",

                    _ => false
                };
            }
        }

        /// <summary>
        /// Accepts either of two names for core load; if both exist, both keys enter the set and
        /// GetSensorReadingData returns whichever it enumerates last.
        /// </summary>
        private class GpuCoreUsageMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuCoreUsageKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_USAGE
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_GPU
                    && key.SensorIndex == 0
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_GPU_CORE
                    && (key.ReadingName == "GPU Core Load" || key.ReadingName == "GPU Utilization");
            }
        }

        /// <summary>
        /// Same location test as GpuCoreUsageMatcher with a different name, filling a separate set
        /// so D3D usage and core load stay apart.
        /// </summary>
        private class GpuD3DUsageMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuD3DUsageKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_USAGE
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_GPU
                    && key.SensorIndex == 0
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_GPU_CORE
                    && key.ReadingName == "GPU D3D Usage";
            }
        }

        /// <summary>
        /// Package-location power of sensor index 0, read through DEVICE_TYPE_GPU_POWER.
        /// </summary>
        private class GpuPowerKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuPowerKeysCache;
            public bool IsMatch(SensorKey key)
            {
                // Only the current "GPU Power" counts; "GPU Power Maximum" is a peak, not the
                // present draw.
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_POWER
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_GPU
                    && key.SensorIndex == 0
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_PACKAGE
                    && key.ReadingName == "GPU Power";
            }
        }

        /// <summary>
        /// Core clock of sensor index 0 at GPU-core location; GpuIntegratedClkKeyMatcher fills the
        /// same set with the same name taken from a CPU sensor.
        /// </summary>
        private class GpuCoreClkKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuCoreClkKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_CLOCK
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_GPU
                    && key.SensorIndex == 0
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_GPU_CORE
                    && key.ReadingName == "GPU Clock";
            }
        }

        /// <summary>
        /// Differs from the core clock matcher only by reading location and name; no integrated
        /// matcher targets this set, so it stays empty after an integrated-branch build.
        /// </summary>
        private class GpuMemClkKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuMemClkKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_CLOCK
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_GPU
                    && key.SensorIndex == 0
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_MEMORY
                    && key.ReadingName == "GPU Memory Clock";
            }
        }

        /// <summary>
        /// Accepts "GPU Fan1" and "GPU Fan" at unknown reading location; the set is read with an
        /// RPM unit filter, so a key here whose reading has another unit contributes nothing.
        /// </summary>
        private class GpuFan1KeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuFanKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_FAN
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_GPU
                    && key.SensorIndex == 0
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_UNKNOWN
                    && (key.ReadingName == "GPU Fan1" || key.ReadingName == "GPU Fan");
            }
        }

        /// <summary>
        /// Two accepted names for core voltage; if both are collected, the lookup returns the last
        /// one enumerated.
        /// </summary>
        private class GpuVoltKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuVoltKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_VOLT
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_GPU
                    && key.SensorIndex == 0
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_GPU_CORE
                    && (key.ReadingName == "GPU Core Voltage" || key.ReadingName == "GPU Core Voltage (VDDCR_GFX)");
            }
        }

        /// <summary>
        /// Integrated counterpart of the GPU temperature: the reading comes from a CPU sensor at
        /// GPU-core location and lands in the same set, so DEVICE_TYPE_GPU_TEMP works for either
        /// branch; no sensor index test is made.
        /// </summary>
        private class GpuIntegratedTempKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuTempKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_TEMP
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_CPU
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_GPU_CORE
                    && key.ReadingName == "CPU GT Cores (Graphics)";
            }
        }

        /// <summary>
        /// Fills the D3D usage set, not the core usage set, so after an integrated build
        /// DEVICE_TYPE_GPU_CORE_USAGE finds no key and returns a new ReadingValue, while
        /// DEVICE_TYPE_GPU_D3D_USAGE returns this reading.
        /// </summary>
        private class GpuIntegratedUsageKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuD3DUsageKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_USAGE
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_CPU
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_GPU_CORE
                    && key.ReadingName == "GPU D3D Usage";
            }
        }

        /// <summary>
        /// Graphics-core power taken from the CPU sensor and stored in the set the discrete GPU
        /// power would use.
        /// </summary>
        private class GpuIntegratedPowerKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuPowerKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_POWER
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_CPU
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_GPU_CORE
                    && key.ReadingName == "GT Cores Power";
            }
        }

        /// <summary>
        /// Same "GPU Clock" name as the discrete matcher but on a CPU sensor; only one of the two
        /// is registered per build call.
        /// </summary>
        private class GpuIntegratedClkKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _gpuCoreClkKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_CLOCK
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_CPU
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_GPU_CORE
                    && key.ReadingName == "GPU Clock";
            }
        }

        /// <summary>
        /// A single motherboard temperature by exact name; other motherboard temperatures are not
        /// cached.
        /// </summary>
        private class MoboTempKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _moboTempKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_TEMP
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_MOBO
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_MOBO
                    && key.ReadingName == "Motherboard";
            }
        }

        /// <summary>
        /// Physical memory load arrives as READING_OTHER, not READING_USAGE, so the type test must
        /// be READING_OTHER for the key to pass.
        /// </summary>
        private class MemUsageKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _memUsageKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_OTHER
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_SYSTEM
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_MEMORY
                    && key.ReadingName == "Physical Memory Load";
            }
        }

        /// <summary>
        /// Unknown reading location and exact name; keys from every drive are collected and
        /// separated later by SensorName2.
        /// </summary>
        private class DiskTempKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _diskTempKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_TEMP
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_DISK
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_UNKNOWN
                    && key.ReadingName == "Drive Temperature";
            }
        }

        /// <summary>
        /// Activity is a usage-type reading, while the read and write rates below are
        /// READING_OTHER; the type must match exactly or the key is skipped.
        /// </summary>
        private class DiskTotalActivityKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _diskTotalActivityKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_USAGE
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_DISK
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_UNKNOWN
                    && key.ReadingName == "Total Activity";
            }
        }

        /// <summary>
        /// Differs from DiskReadRateKeyMatcher only by name; DEVICE_TYPE_DISK_CUR_WRITE reads this
        /// set.
        /// </summary>
        private class DiskWriteRateKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _diskWriteRateKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_OTHER
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_DISK
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_UNKNOWN
                    && key.ReadingName == "Write Rate";
            }
        }

        /// <summary>
        /// Selected by DEVICE_TYPE_DISK_CUR_READ in the serial-number overload.
        /// </summary>
        private class DiskReadRateKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _diskReadRateKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_OTHER
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_DISK
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_UNKNOWN
                    && key.ReadingName == "Read Rate";
            }
        }

        /// <summary>
        /// All four network matchers use READING_OTHER at unknown location and differ only by name,
        /// sending totals and current rates to four separate sets.
        /// </summary>
        private class NetWorkTotalDLKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _netWorkTotalDLKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_OTHER
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_NETWORK
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_UNKNOWN
                    && key.ReadingName == "Total DL";
            }
        }

        private class NetWorkTotalUPKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _netWorkTotalUPKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_OTHER
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_NETWORK
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_UNKNOWN
                    && key.ReadingName == "Total UP";
            }
        }

        /// <summary>
        /// String == is ordinal and case-sensitive, so the name must match "Current DL rate"
        /// character for character.
        /// </summary>
        private class NetWorkCurDLKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _netWorkCurDLKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_OTHER
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_NETWORK
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_UNKNOWN
                    && key.ReadingName == "Current DL rate";
            }
        }

        private class NetWorkCurUPKeyMatcher : ISensorKeyMatcher
        {
            public HashSet<SensorKey> TargetCache => _netWorkCurUPKeysCache;
            public bool IsMatch(SensorKey key)
            {
                return key.Type == Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_OTHER
                    && key.SensorLocation == Models.Enums.HWinfo_SensorDefs.ESENSOR_LOCATION.SENSOR_LOC_NETWORK
                    && key.ReadingLocation == Models.Enums.HWinfo_SensorDefs.EREADING_LOCATION.READING_LOC_UNKNOWN
                    && key.ReadingName == "Current UP rate";
            }
        }

        /// <summary>
        /// Matchers registered for every machine; BuildSensorKeyCache appends the GPU and CPU
        /// temperature ones. Order does not change the result, because each matcher that accepts a
        /// key receives it.
        /// </summary>
        private static readonly List<ISensorKeyMatcher> _matchers = new()
        {
            new MemUsageKeyMatcher(),
            new CpuFanKeyMatcher(),
            new CpuAIOPumpKeyMatcher(),
            new CpuClkKeyMatcher(),
            new CpuPowerKeyMatcher(),
            new CpuTotalUsageKeyMatcher(),
            new CpuUsageKeyMatcher(),
            new CpuVoltKeyMatcher(),
            new MoboTempKeyMatcher(),
            new DiskTempKeyMatcher(),
            new DiskReadRateKeyMatcher(),
            new DiskWriteRateKeyMatcher(),
            new DiskTotalActivityKeyMatcher(),
            new NetWorkCurDLKeyMatcher(),
            new NetWorkCurUPKeyMatcher(),
            new NetWorkTotalDLKeyMatcher(),
            new NetWorkTotalUPKeyMatcher()
        };

        /// <summary>
        /// Appends the hardware-specific matchers to the shared list, then tests every key in
        /// allReadings against every matcher; only keys are used, never values. Nothing is cleared
        /// first, so a second call appends more matchers and adds to the existing sets. Example: a
        /// GPU_TYPE_DISCRETE card with a CPU type other than CPU_TYPE_AMD grows the list from 17 to
        /// 27 matchers; an integrated GPU gives 22.
        /// </summary>
        public static void BuildSensorKeyCache(ConcurrentDictionary<SensorKey, SensorReading> allReadings, StaticHardwareInfo hwInfo)
        {
            // GPU
            if (hwInfo.Gpu.EGpuType == Models.Hardware.GPU_TYPE.GPU_TYPE_DISCRETE)
            {
                _matchers.Add(new GpuCoreClkKeyMatcher());
                _matchers.Add(new GpuCoreUsageMatcher());
                _matchers.Add(new GpuFan1KeyMatcher());
                _matchers.Add(new GpuD3DUsageMatcher());
                _matchers.Add(new GpuMemClkKeyMatcher());
                _matchers.Add(new GpuPowerKeyMatcher());
                _matchers.Add(new GpuTempKeyMatcher());
                _matchers.Add(new GpuVoltKeyMatcher());
                _matchers.Add(new GpuMemUsageKeyMatcher());
            }
            else
            {
                // Reached for every GPU type other than GPU_TYPE_DISCRETE; these four matchers
                // read from the CPU sensor and leave the memory clock, memory usage, core usage,
                // fan and voltage GPU sets empty.
                _matchers.Add(new GpuIntegratedClkKeyMatcher());
                _matchers.Add(new GpuIntegratedPowerKeyMatcher());
                _matchers.Add(new GpuIntegratedTempKeyMatcher());
                _matchers.Add(new GpuIntegratedUsageKeyMatcher());
            }

            // CPU
            if (hwInfo.Cpu.CpuType == CPU_TYPE.CPU_TYPE_AMD)
            {
                // One CPU temperature matcher is added per call, so the set holds keys of a single
                // naming scheme.
                _matchers.Add(new AmdCpuTempKeyMatcher());
            }
            else
            {
                _matchers.Add(new CpuTempKeyMatcher());
            }

            // ConcurrentDictionary.Keys returns a snapshot, so readings added during the loop are
            // not seen and do not disturb enumeration.
            foreach (var key in allReadings.Keys)
            {
                // Where keeps every matcher that accepts the key, so one key can enter several
                // sets; a key that no matcher accepts is not cached anywhere.
                foreach (var matcher in _matchers.Where(matcher => matcher.IsMatch(key)))
                {
                    // HashSet.Add ignores a key already present, so repeated builds or duplicate
                    // matchers leave no duplicate entries.
                    matcher.TargetCache.Add(key);
                }
            }
        }

        /// <summary>
        /// Classifies by reading type first, so a clock key is tested only against clock patterns,
        /// then by name, with P-core checked before E-core; every other combination, including a
        /// plain "Core 0 Clock", yields CoreType.Unknown.
        /// </summary>
        private static CoreType GetCoreType(SensorKey key)
        {
            return key.Type switch
            {
                Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_CLOCK when _pCoreClkRegex.IsMatch(key.ReadingName) => CoreType.Performance,
                Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_CLOCK when _eCoreClkRegex.IsMatch(key.ReadingName) => CoreType.Efficient,

                Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_VOLT when _pCoreVoltRegex.IsMatch(key.ReadingName) => CoreType.Performance,
                Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_VOLT when _eCoreVoltRegex.IsMatch(key.ReadingName) => CoreType.Efficient,

                Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_USAGE when _pCoreUsageRegex.IsMatch(key.ReadingName) => CoreType.Performance,
                Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_USAGE when _eCoreUsageRegex.IsMatch(key.ReadingName) => CoreType.Efficient,

                _ => CoreType.Unknown
            };
        }

        /// <summary>
        /// Averages current values of cached CPU core clocks whose names contain "Core n Clock",
        /// covering plain, P-core and E-core names alike. Example: 4800, 4700 and 3600 give 13100 /
        /// 3 ≈ 4366.7; with no matching key present it returns 0.
        /// </summary>
        public static double CalcUniversalCoreClockAvg(DynamicSensorData data)
        {
            var allReadings = data.AllReadings;
            // Where is lazy, so the regex runs inside the foreach below, once per cached clock key
            // on every call.
            var setClk = _cpuClkKeysCache.Where(key => _coreClkRegex.IsMatch(key.ReadingName));

            var clockSum = 0.0;
            var count = 0;

            foreach (var k in setClk)
            {
                // Keys come from an earlier build, so a sensor may lack a reading now; TryGetValue
                // skips it without raising count, so it is not averaged in as zero.
                if (allReadings.TryGetValue(k, out var reading))
                {
                    clockSum += reading.Value;
                    ++count;
                }
            }

            // Returning 0 when nothing was counted prevents a division by zero; the result then
            // looks the same as a real zero average.
            return count > 0 ? clockSum / count : 0;
        }

        /// <summary>
        /// Returns (performance average, efficient average) for clock, voltage or usage; any other
        /// type selects an empty set and gives (0, 0). Unknown keys are ignored, so a CPU without
        /// P-core or E-core names yields (0, 0). Example: P-core VIDs 1.20 and 1.30 with one E-core
        /// VID of 1.05 give (1.25, 1.05).
        /// </summary>
        public static (double, double) CalcCpuCoreAvg(DynamicSensorData data, Models.Enums.HWinfo_SensorDefs.EREADING_TYPE eType)
        {
            var allReadings = data.AllReadings;
            // The collection expression [] in the fallback arm becomes a new empty HashSet, the
            // common type of the arms.
            var setRelevant = eType switch
            {
                Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_CLOCK => _cpuClkKeysCache,
                Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_VOLT => _cpuVoltKeysCache,
                Models.Enums.HWinfo_SensorDefs.EREADING_TYPE.READING_USAGE => _cpuUsageKeysCache,
                _ => []
            };

            var (pCoreSum, eCoreSum) = (0.0, 0.0);
            var (countP, countE) = (0, 0);

            foreach (var key in setRelevant)
            {
                var type = GetCoreType(key);
                // No default case: Unknown keys pass through without touching any sum or count.
                switch (type)
                {
                    case CoreType.Performance:
                        if (allReadings.TryGetValue(key, out var pCoreReading))
                        {
                            pCoreSum += pCoreReading.Value;
                            ++countP;
                        }
                        break;

                    case CoreType.Efficient:
                        if (allReadings.TryGetValue(key, out var eCoreReading))
                        {
                            eCoreSum += eCoreReading.Value;
                            ++countE;
                        }
                        break;
                }
            }

            // Each average uses its own count, so missing E-core readings yield 0 for E without
            // lowering the P average.
            var avgP = countP > 0 ? pCoreSum / countP : 0;
            var avgE = countE > 0 ? eCoreSum / countE : 0;

            return (avgP, avgE);
        }

        /// <summary>
        /// Copies the current reading of each cached key for the device type into one result, so
        /// with several keys the last one enumerated wins, and HashSet order is not specified.
        /// Unlisted device types, disk types included, map to an empty set and return a new
        /// ReadingValue untouched.
        /// </summary>
        public static ReadingValue GetSensorReadingData(DynamicSensorData data, EDEVICE_TYPE eDeviceType)
        {
            ReadingValue value = new();
            // This empty set is used only as the fallback arm of the switch below.
            var relevantKeys = new HashSet<SensorKey>();
            var allReadings = data.AllReadings;

            relevantKeys = eDeviceType switch
            {
                EDEVICE_TYPE.DEVICE_TYPE_CPU_TOTAL_USAGE => _cpuTotalUsageKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_CPU_POWER => _cpuPowerKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_CPU_TEMP => _cpuTempKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_CPU_FAN => _cpuFanKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_CPU_AIOPUMP => _cpuAIOPumpKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_GPU_POWER => _gpuPowerKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_GPU_VOLTAGE => _gpuVoltKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_GPU_CORE_USAGE => _gpuCoreUsageKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_GPU_MEM_USAGE => _gpuMemUsageKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_GPU_D3D_USAGE => _gpuD3DUsageKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_GPU_TEMP => _gpuTempKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_GPU_FAN => _gpuFanKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_GPU_CORE_CLK => _gpuCoreClkKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_GPU_MEM_CLK => _gpuMemClkKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_MOBO_TEMP => _moboTempKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_MEM_USAGE => _memUsageKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_NET_TOTAL_DL => _netWorkTotalDLKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_NET_TOTAL_UP => _netWorkTotalUPKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_NET_CUR_DL => _netWorkCurDLKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_NET_CUR_UP => _netWorkCurUPKeysCache,
                _ => relevantKeys
            };

            foreach (var key in relevantKeys)
            {
                // == on HashSet compares references, so this branch runs only when the GPU fan set
                // itself was selected.
                if (relevantKeys == _gpuFanKeysCache)
                {
                    // A reading in another unit leaves value as it was, either from an earlier key
                    // or as newly constructed.
                    if (allReadings.TryGetValue(key, out var reading) && reading.Unit == "RPM")
                    {
                        value.Value = reading.Value;
                        value.Unit = reading.Unit;
                    }
                }
                else
                {
                    // No unit check here: whatever unit the sensor reports is passed through in
                    // value.Unit.
                    if (allReadings.TryGetValue(key, out var reading))
                    {
                        value.Value = reading.Value;
                        value.Unit = reading.Unit;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Disk-only variant: selects the disk set for the device type, then keeps keys whose
        /// SensorName2 equals serialNumber, so one drive's value is picked out of the keys of all
        /// drives. An unmatched serial or a non-disk device type returns a new ReadingValue
        /// unchanged.
        /// </summary>
        public static ReadingValue GetSensorReadingData(DynamicSensorData data, EDEVICE_TYPE eDeviceType, string serialNumber)
        {
            ReadingValue value = new();
            var relevantKeys = new HashSet<SensorKey>();
            var allReadings = data.AllReadings;

            relevantKeys = eDeviceType switch
            {
                EDEVICE_TYPE.DEVICE_TYPE_DISK_TOTAL_ACTIVE => _diskTotalActivityKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_DISK_TEMP => _diskTempKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_DISK_CUR_READ => _diskReadRateKeysCache,
                EDEVICE_TYPE.DEVICE_TYPE_DISK_CUR_WRITE => _diskWriteRateKeysCache,
                _ => relevantKeys
            };

            foreach (var key in relevantKeys)
            {
                // String != is ordinal and case-sensitive; a null serialNumber matches only keys
                // whose SensorName2 is also null.
                if (key.SensorName2 != serialNumber) continue;
                // If several keys of the same drive pass, the last one enumerated with a current
                // reading wins.
                if (allReadings.TryGetValue(key, out var reading))
                {
                    value.Value = reading.Value;
                    value.Unit = reading.Unit;
                }
            }

            return value;
        }
    }
}
