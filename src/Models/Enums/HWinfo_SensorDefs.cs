/*
 * Declares managed mirrors of an unmanaged sensor-description layout so that one sensor reading
 * can be marshaled into .NET as a single SENSOR_READ_RESULT. That result holds a value, a unit
 * label and a SENSOR_INFO. SENSOR_INFO nests a SENSOR_LOCATION, a READING_LOCATION and a
 * READING_TYPE, which pairs a reading kind with a kind-specific subtype. Field order, field sizes
 * and enum integer values together form the binary contract, so reordering fields, changing a
 * SizeConst or renumbering an enum member changes what the marshaler reads. The enums carry no
 * behaviour; they only name the integers found in those fields.
 */
using System.Runtime.InteropServices;

namespace HWiNFO_Monitor.Models.Enums
{
    /// <summary>
    /// Has no state or methods of its own and only groups the nested structs and enums, so other
    /// code names them through it, as in HWinfo_SensorDefs.EREADING_TYPE.
    /// </summary>
    public class HWinfo_SensorDefs
    {
        /// <summary>
        /// Uses the default sequential layout, so fields sit in declaration order: two 4-byte enum
        /// values, a 4-byte index, then two inline text buffers. The second enum and the second
        /// name form a slot parallel to the first, and nothing in this struct requires either slot
        /// to be filled.
        /// </summary>
        public struct SENSOR_LOCATION
        {
            public ESENSOR_LOCATION eSensorLocation;
            public ESENSOR_LOCATION eSensorLocation2;
            public int iLocationIndex;
            /// <summary>
            /// ByValTStr with SizeConst 128 makes the string an inline fixed buffer rather than a
            /// pointer. With the struct's default ANSI character set that buffer is 128 bytes.
            /// Longer text is cut when marshaled, leaving room for the terminating null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szLocationName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szLocationName2;
        };

        /// <summary>
        /// Follows the same sequential scheme: one enum, two indices, then one 128-character inline
        /// name. Unlike SENSOR_LOCATION, a single name here is paired with two numeric indices.
        /// </summary>
        public struct READING_LOCATION
        {
            public EREADING_LOCATION eReadingLocation;
            public int iLocationIndex;
            public int iLocationIndex2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szLocationName;
        };


        /// <summary>
        /// Embeds the three structs by value, one after another, so its unmanaged size is the sum
        /// of theirs plus any alignment padding. Any change to a nested struct shifts every field
        /// after it, both here and in SENSOR_READ_RESULT.
        /// </summary>
        public struct SENSOR_INFO
        {
            public SENSOR_LOCATION tSensorLocation;
            public READING_LOCATION tReadingLocation;
            public READING_TYPE tReadingType;
        };

        public struct SENSOR_READ_RESULT
        {
            /// <summary>
            /// UnmanagedType.Bool maps this field to a 4-byte Win32 BOOL, where zero reads as false
            /// and any nonzero value reads as true.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] public bool IsValid;
            /// <summary>
            /// With default packing, this 8-byte double is aligned to an 8-byte boundary, so 4
            /// bytes of padding sit between IsValid and value in the unmanaged layout.
            /// </summary>
            public double value;
            /// <summary>
            /// The unit buffer holds 32 characters rather than the 128 used for names, so a unit
            /// label of 32 or more characters is truncated.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szUnits;
            public SENSOR_INFO tSensorInfo;
        }


        /// <summary>
        /// Members carry explicit values in blocks: general locations in 10–25, VRM entries from
        /// 100 (with 100 as the shared VRM entry), and auxiliary buses at 200. Because of the gaps,
        /// the values are not contiguous and cannot serve as dense array indices or be walked by
        /// incrementing.
        /// </summary>
        public enum ESENSOR_LOCATION
        {
            /// <summary>
            /// Zero is the unknown member, so a zero-filled or default-initialised SENSOR_LOCATION
            /// reads as unknown.
            /// </summary>
            SENSOR_LOC_UNKNOWN = 0,
            SENSOR_LOC_SYSTEM = 10,    // SENSOR_LOC_SYSTEM is used for PECI-attributed SA reading(main host address space reading)
            SENSOR_LOC_CPU = 11,
            SENSOR_LOC_MOBO = 12,
            SENSOR_LOC_GPU = 13,
            SENSOR_LOC_CHIPSET = 14,
            SENSOR_LOC_DISK = 15,
            SENSOR_LOC_NETWORK = 16,
            SENSOR_LOC_MEMORY = 17,
            SENSOR_LOC_BATTERY = 18,
            SENSOR_LOC_UPS = 19,
            SENSOR_LOC_CHASSIS = 20,
            SENSOR_LOC_PSU = 21,
            SENSOR_LOC_COOLER = 22,
            SENSOR_LOC_AC_ADAPTER = 23,
            SENSOR_LOC_NPU = 24,
            SENSOR_LOC_IPU = 25,
            SENSOR_LOC_VRM = 100,   // SENSOR_LOC_VRM is used for all VRM subtypes(Vcore VRM, VDIMM VRM, Chipset VRM)
            SENSOR_LOC_VRM_CORE = 101,
            SENSOR_LOC_VRM_MEM = 102,
            SENSOR_LOC_VRM_AUX = 103,
            SENSOR_LOC_AUX = 200,  // SENSOR_LOC_AUX is used for auxiliary buses
        }

        /// <summary>
        /// Values are grouped in numeric bands: CPU and board locations below 100, GPU units from
        /// 100, power rails from 200, chipset from 500, PSU from 600, battery, disk, buses and NIC
        /// in the 700s, chassis in the 800s, cooling in the 900s, and ambient or external entries
        /// from 1000. Indentation marks the sub-entries under a band's head value. A band is not
        /// strictly one category; for example, battery (700) and disk (701) share one.
        /// </summary>
        public enum EREADING_LOCATION
        {
            READING_LOC_UNKNOWN = 0,

            READING_LOC_PACKAGE = 10, // CPU
            READING_LOC_CORE = 11, // CPU
            READING_LOC_THREAD = 12, // CPU
            READING_LOC_CORE_THREAD = 13, // CPU
            READING_LOC_CPU = 14, // CPU
            READING_LOC_CPU_CACHE = 15,    // CPU L1/L2/L3 caches, ring bus
            READING_LOC_SOCKET = 16,  // CPU (multi-socket)
            READING_LOC_CPU_SOCKET = 17,  // CPU (multi-socket)
            READING_LOC_CPU_CORE = 18,   // CPU (multiple cores/module)
            READING_LOC_UNCORE = 19,
            READING_LOC_SA = 20, // CPU system agent
            READING_LOC_RING_MESH = 21,  // CPU ring bus, mesh
            READING_LOC_BUS = 22,  // CPU bus external connections
            READING_LOC_PCI = 23,  // CPU bus external connections
            READING_LOC_PCIE = 24,  // CPU bus external connections
            READING_LOC_HT = 25,  // CPU bus external connections
            READING_LOC_QPI = 26,  // CPU bus external connections
            READING_LOC_UPI = 27,  // CPU bus external connections
            READING_LOC_OPI = 28,   // CPU bus external connections
            READING_LOC_DMI = 29,  // CPU bus external connections
            READING_LOC_NB = 30,
            READING_LOC_SOC = 31,
            READING_LOC_MEMORY = 32,
            READING_LOC_EDRAM = 33,
            READING_LOC_IMC = 34,
            READING_LOC_MOBO = 35,
            READING_LOC_VRM = 36,
            READING_LOC_VRM_IN = 37,
            READING_LOC_VRM_OUT = 38,
            READING_LOC_MOS = 39,
            READING_LOC_M2 = 40,
            READING_LOC_DIMM2 = 41,
            READING_LOC_IO = 42,
            READING_LOC_IOD = 43,
            READING_LOC_IOA = 44,
            READING_LOC_AUX = 45,
            READING_LOC_GPU = 100,  // GPU
            READING_LOC_GPU_CORE = 101,
                READING_LOC_GPU_MEM = 102,
                READING_LOC_GPU_PLL = 103,
                READING_LOC_ISP = 104,
                READING_LOC_MEDIA_ENG = 105,
                READING_LOC_MEDIA_DEC = 106,
                READING_LOC_MEDIA_ENC = 107,
                READING_LOC_VIDEO_PROC = 108,
                READING_LOC_GPU_COMPUTE = 109,
                READING_LOC_SHADER = 110,
                READING_LOC_GEOM = 111,
                READING_LOC_ROP = 112,
                READING_LOC_GPU_COPY = 113,
            READING_LOC_RAIL_VCORE = 200, // MOBO electrical
                READING_LOC_RAIL_VCCIN = 201,
                READING_LOC_RAIL_P12V = 202,
                READING_LOC_RAIL_M12V = 203,
                READING_LOC_RAIL_P5V = 204,
                READING_LOC_RAIL_M5V = 205,
                READING_LOC_RAIL_5VSB = 206,
                READING_LOC_RAIL_P3_3V = 207,
                READING_LOC_RAIL_P3_3VSB = 208,
                READING_LOC_RAIL_VBAT = 209,
                READING_LOC_RAIL_P2_5V = 210,
                READING_LOC_RAIL_P1_5V = 211,
                READING_LOC_RAIL_P1_8V = 212,
                READING_LOC_RAIL_P1_2V = 213,
                READING_LOC_RAIL_P1_1V = 214,
                READING_LOC_RAIL_VCCIO = 215,
                READING_LOC_RAIL_CPU_IO = 216,
                READING_LOC_RAIL_PCH_IO = 217,
                READING_LOC_RAIL_ANALOG = 218,
                READING_LOC_RAIL_VCC = 219,
                READING_LOC_RAIL_VCCP = 220,
                READING_LOC_RAIL_VPP = 221,
                READING_LOC_RAIL_VDD = 222,
                READING_LOC_RAIL_VDDA = 223,
                READING_LOC_RAIL_VDDP = 224,
                READING_LOC_RAIL_VTT = 225,
                READING_LOC_RAIL_DDR_VTT = 226,
                READING_LOC_RAIL_CPU_VTT = 227,
                READING_LOC_RAIL_FSB_VTT = 228,
                READING_LOC_RAIL_VTR = 229,
                READING_LOC_RAIL_VREF = 230,
                READING_LOC_RAIL_VCCST = 231,
                READING_LOC_RAIL_VCCMP = 232,
                READING_LOC_RAIL_CPU_PLL = 233,
                READING_LOC_RAIL_SB_PLL = 234,
                READING_LOC_RAIL_DMI_PLL = 235,
                READING_LOC_RAIL_PCIE_PLL = 236,
                READING_LOC_RAIL_BCLK_PLL = 237,
                READING_LOC_RAIL_IGPU = 238,
                READING_LOC_RAIL_INPUT = 239,
                READING_LOC_RAIL_OUTPUT = 240,
                READING_LOC_RAIL_FBVDD = 241,
                READING_LOC_RAIL_FBVDDQ = 242,
                READING_LOC_RAIL_PEXVDD = 243,
                READING_LOC_RAIL_PCIE6P = 244,
                READING_LOC_RAIL_PCIE8P = 245,
                READING_LOC_RAIL_PCIE3V3 = 246,
                READING_LOC_RAIL_PCIE12V = 247,
                READING_LOC_RAIL_SRAM = 248,
                READING_LOC_RAIL_VDDQ = 249,
                READING_LOC_RAIL_MISC = 250,
                READING_LOC_RAIL_12VHPWR = 251,
            READING_LOC_CHIPSET = 500,   // Chipset
                READING_LOC_CHIPSET_NB = 501,
                READING_LOC_CHIPSET_SB = 502,
                READING_LOC_CHIPSET_IOH = 503,
                READING_LOC_CHIPSET_PCH = 504,
            READING_LOC_PSU = 600,   // PSU
                READING_LOC_PSU_INLET = 601,
                READING_LOC_PSU_OUTLET = 602,
            READING_LOC_BATTERY = 700,   // Battery
            READING_LOC_DISK = 701,   // Disk
            READING_LOC_SATA = 702,   // Disk related auxiliary buses
            READING_LOC_ESATA = 703,   // Disk related auxiliary buses
            READING_LOC_SCSI = 704,   // Disk related auxiliary buses
            READING_LOC_USB = 705,   // Disk related auxiliary buses
            READING_LOC_SYSTEM = 706,
            READING_LOC_NIC = 707,   // NIC related locations
            READING_LOC_CHASSIS = 800,   // Chassis related locations
                READING_LOC_CHASSIS_INLET = 801,
                READING_LOC_CHASSIS_OUTLET = 802,
                READING_LOC_CHASSIS_FRONT = 803,
                READING_LOC_CHASSIS_REAR = 804,
                READING_LOC_POWER = 805,
                READING_LOC_COVER = 806,
                READING_LOC_AIC = 807,
                READING_LOC_PERIPH_BAY = 808,
                READING_LOC_EXP_BOARD = 809,
            READING_LOC_CHARGER = 810,
            READING_LOC_BACKLIGHT = 811,
            READING_LOC_FAN = 900,   // Fan
            READING_LOC_PUMP = 901,
            READING_LOC_COOLING_LIQUID = 902,
            READING_LOC_WATER_IN = 903,
            READING_LOC_WATER_OUT = 904,
            READING_LOC_WATERBLOCK_IN = 905,
            READING_LOC_WATERBLOCK_OUT = 906,
            READING_LOC_WATER_PUMP = 907,
            READING_LOC_RADIATOR = 908,
            READING_LOC_AMBIENT = 1000,
            READING_LOC_OPT = 1001,
            READING_LOC_EXT = 1002,
        }

        /// <summary>
        /// Names the kind held in READING_TYPE.eType. READING_NONE is 0, so a zeroed reading type
        /// reads as no type.
        /// </summary>
        public enum EREADING_TYPE
        {
            READING_NONE = 0,
            READING_TEMP = 1,
            READING_VOLT = 2,
            READING_FAN = 3,
            READING_CURRENT = 4,
            READING_POWER = 5,
            READING_CLOCK = 6,
            READING_USAGE = 7,
            READING_OTHER = 8
        }

        /// <summary>
        /// Explicit layout makes this a C-style union: eType occupies bytes 0–3 and all eight
        /// subtype enums sit at offset 4, sharing the same 4 bytes, so the struct is 8 bytes in
        /// total. Writing one subtype overwrites the others. Reading any subtype just reinterprets
        /// the same integer; for example, with eTempType set to TEMPERATURE_CTL (2), eVoltType
        /// reads as VOLTAGE_VID (2).
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct READING_TYPE
        {
            [FieldOffset(0)] public EREADING_TYPE eType;
            [FieldOffset(4)] public ETEMPERATURE_TYPE eTempType;
            [FieldOffset(4)] public EVOLTAGE_TYPE eVoltType;
            [FieldOffset(4)] public EFAN_TYPE eFanType;
            [FieldOffset(4)] public ECURRENT_TYPE eCurrentType;
            [FieldOffset(4)] public EPOWER_TYPE ePowerType;
            [FieldOffset(4)] public ECLOCK_TYPE eClockType;
            [FieldOffset(4)] public EUSAGE_TYPE eUsageType;
            [FieldOffset(4)] public EOTHER_TYPE eOtherType;
        };

        /// <summary>
        /// Members after the first take implicit consecutive values, so TEMPERATURE_OFFSET is 1 and
        /// TEMPERATURE_CTL is 2. Inserting a member mid-list renumbers every member after it.
        /// </summary>
        public enum ETEMPERATURE_TYPE
        {
            TEMPERATURE_ABS = 0, // T(C)
            TEMPERATURE_OFFSET,  // OffsetVal(C)
            /// <summary>
            /// On the scale noted beside this member, a raw 49152 gives 49152 / 65536 = 0.75, which
            /// is 75 %.
            /// </summary>
            TEMPERATURE_CTL, // OffsetVal(0 = 0 %, 32768 = 50 %, 65536 = 100 %)
        }

        public enum EVOLTAGE_TYPE
        {
            VOLTAGE_ABS = 0, // Volt(V)
            VOLTAGE_OFFSET,  // OffsetVal(V)
            VOLTAGE_VID,  // Volt(V)
        }

        /// <summary>
        /// Implicit numbering runs from FAN_STANDARD at 0 to FAN_LC at 4.
        /// </summary>
        public enum EFAN_TYPE
        {
            FAN_STANDARD = 0, // Speed(RPM)
            FAN_PERCENT,     // Speed(%)
            FAN_DUTY,        // Speed(DTY)
            FAN_PUMP,        // Speed(RPM)
            FAN_LC,	         // LC speed
        }

        /// <summary>
        /// The only member takes the implicit value 0, so a zeroed subtype slot reads as this
        /// member.
        /// </summary>
        public enum ECURRENT_TYPE
        {
            CURRENT_CONSUMPTION, // Current(A)
        }

        public enum EPOWER_TYPE
        {
            POWER_CONSUMPTION = 0,   // PowerValue(W)
            POWER_CONSUMPTION_PERC,  // PowerValue(%)
            /// <summary>
            /// Uses the same normalised scale as TEMPERATURE_CTL but may exceed 65536, so a raw
            /// 98304 gives 98304 / 65536 = 1.5, which is 150 %.
            /// </summary>
            POWER_CONSUMPTION_NORM,  // PowerValue(0 = 0 %, 32768 = 50 %, 65536 = 100 %, may be more)
            POWER_LIMIT              // PowerValue(W)
        }

        public enum ECLOCK_TYPE
        {
            CLOCK_FREQUENCY = 0,  // CurClock(MHz)
            CLOCK_EFFECTIVE,      // EffClock(MHz)
        }

        /// <summary>
        /// All nine members are numbered implicitly from 0 to 8, so each member's position, not its
        /// name, fixes the stored integer.
        /// </summary>
        public enum EUSAGE_TYPE
        {
            USAGE_UTILIZATION = 0,    // Usage(%)
            USAGE_UTILIZATION_AVG,    // Usage(%)
            USAGE_STATE_RESIDENCY,    // Usage(%)
            USAGE_CLOCK_MODULATION,   // Usage(%)
            USAGE_ACTIVITY_READ,      // Usage(%)
            USAGE_ACTIVITY_WRITE,     // Usage(%)
            USAGE_ACTIVITY_TOTAL,     // Usage(%)
            USAGE_CHARGE_LEVEL,       // Charge Level(%)
            USAGE_HEALTH,             // SSD Life remaining(%), HDD/Battery Health(%)
        }

        /// <summary>
        /// Only OTHER_BOOLEAN has an explicit value. The other 50 members count up from it by
        /// position, ending with OTHER_PHASE_COUNT at 50, and the C-state residencies occupy 32
        /// (C0) through 42 (C10). Adding or removing a member anywhere but the end shifts every
        /// later value and so changes how stored readings are named.
        /// </summary>
        public enum EOTHER_TYPE
        {
            OTHER_BOOLEAN = 0,        // 0 or 1
            OTHER_CLOCK_RATIO,        // Ratio (multiplier)
            OTHER_MEMORY_USED,        // Used RAM / Allocated VRAM
            OTHER_MEMORY_FREE,        // Free RAM / Free VRAM
            OTHER_MEMORY_LOAD,        // RAM / VRAM Usage (%)
            OTHER_MEMORY_TIMING,
            OTHER_TEMP_THROTTLING,    // 0 = No, 1 = Yes, 2 = Normal, 3 = Low, 4 = High, 5 = Critical
            OTHER_TEMP_CRITICAL,      // 0 = Normal, 1 = Critical, 2 = Shut Down
            OTHER_POWER_LIMITING,     // 0 = No, 1 = Yes, 2 = OverCurrent, 3 = AVG, 4 = MAX, 5 = Tau
            OTHER_PERF_LIMITING,      // 0 = No, 1 = Yes, 2 = PerfLimit, 3 = OverBudget, 4 = Restricted, 5 = Unreliable
            OTHER_SPEED_GTS,          // GT/s
            OTHER_SPEED_GBPS,         // Gb/s
            OTHER_PRESSURE,           // Pressure readings
            OTHER_FLOW,
            OTHER_FLOW_LM,
            OTHER_EFFICIENCY,
            OTHER_ERROR_COUNT,
            OTHER_FAILURE,            // 0 or 1
            OTHER_WARNING,            // 0 or 1
            OTHER_DATA_WRITTEN,
            OTHER_DATA_READ,
            OTHER_RATE_READ,
            OTHER_RATE_WRITE,
            OTHER_INTRUSION,          // 0 = Normal, 1 = Chassis Open
            OTHER_FREQUENCY,          // Frequency(Hz) - noise/ripple
            OTHER_FPS,                // FPS(Frames per second)
            OTHER_AC_RATING,          // AC Adapter Rating(W)
            OTHER_CAPACITY,           // mAh
            OTHER_CHARGE_LEVEL,       // mAh
            OTHER_CHARGE_RATE,        // mA
            OTHER_WEAR_LEVEL,
            OTHER_REM_TIME,           // Remaining Time (minutes)
            OTHER_C0_RESIDENCY,
            OTHER_C1_RESIDENCY,
            OTHER_C2_RESIDENCY,
            OTHER_C3_RESIDENCY,
            OTHER_C4_RESIDENCY,
            OTHER_C5_RESIDENCY,
            OTHER_C6_RESIDENCY,
            OTHER_C7_RESIDENCY,
            OTHER_C8_RESIDENCY,
            OTHER_C9_RESIDENCY,
            OTHER_C10_RESIDENCY,
            OTHER_NOISE,              // dB(A)
            OTHER_WATER_LEAK,
            OTHER_VOLUME,             // m3
            OTHER_ENERGY_KWH,         // kWh
            OTHER_UPTIME_M,           // minutes
            OTHER_UPTIME_H,           // hours
            OTHER_UPTIME_D,           // days
            OTHER_PHASE_COUNT,
        }
    }
}
