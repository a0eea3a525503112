/*
 * Checks how hand-made sensor readings become the values SensorDataService exposes. One fixed
 * StaticHardwareInfo and one DynamicSensorData are shared by all tests. Most tests build
 * MainWindowViewModel over a FakeHWiNfoService and a SensorDataService, then raise the fake's data
 * event and read the service. Each wanted reading sits next to a decoy (a second package
 * temperature, D3D usage, a fan in percent, the power maximum, a second drive), so the assertions
 * also show which one is picked.
 */
using HWiNFO_Monitor.Models.Hardware;
using HWiNFO_Monitor.Models.Sensors;
using HWiNFO_Monitor.Services;
using HWiNFO_Monitor.Services.HWiNFO;
using HWiNFO_Monitor.ViewModels;
using static HWiNFO_Monitor.Models.Enums.HWinfo_SensorDefs;

namespace HWiNFO_Monitor.Tests;

/// <summary>
/// SensorDataHelper keeps its key cache in static state, so only this class builds it, once.
/// </summary>
public class LiveReadingsTests
{
    /// <summary>
    /// The drive serials SN-1 and SN-2 reappear as sensorName2 on the two disk readings; the CPU
    /// and GPU types here decide which temperature and load readings count.
    /// </summary>
    private static readonly StaticHardwareInfo Info = new()
    {
        Cpu = new CpuInfo { Name = "Core i7", CpuType = CPU_TYPE.CPU_TYPE_INTEL },
        Gpu = new GpuInfo { Name = "RTX 4070", EGpuType = GPU_TYPE.GPU_TYPE_DISCRETE },
        Motherboard = new MotherboardInfo { Model = "Z690" },
        Memory = new MemoryInfo { TotalSize = "32 GB", Modules = { new MemoryModule { Manufacturer = "Kingston", Type = "DDR5" } } },
        Drives = { new DiskInfo { SerialNumber = "SN-1" }, new DiskInfo { SerialNumber = "SN-2" } }
    };

    /// <summary>
    /// Static field initializers run in textual order before the static constructor body, so Info
    /// and Data are both set when the key cache is built.
    /// </summary>
    private static readonly DynamicSensorData Data = BuildData();

    static LiveReadingsTests()
    {
        SensorDataHelper.BuildSensorKeyCache(Data.AllReadings, Info);
    }

    private static DynamicSensorData BuildData()
    {
        var data = new DynamicSensorData();
        // Keys each reading by a SensorKey built from it, so a later reading with an equal key
        // replaces the earlier one.
        void Add(ESENSOR_LOCATION sensor, EREADING_LOCATION location, string name, EREADING_TYPE type, double value,
            string unit, string sensorName = "", string sensorName2 = "")
        {
            var reading = new SensorReading
            {
                SensorLocation = sensor, SensorName = sensorName, SensorName2 = sensorName2, ReadingLocation = location,
                ReadingName = name, Type = type, Value = value, Unit = unit
            };
            data.AllReadings[new SensorKey(reading)] = reading;
        }

        Add(ESENSOR_LOCATION.SENSOR_LOC_CPU, EREADING_LOCATION.READING_LOC_PACKAGE, "Total CPU Utility", EREADING_TYPE.READING_USAGE, 37, "%");
        // Two package temperatures from different sensors; the assertions expect the DTS value 61,
        // not 99.
        Add(ESENSOR_LOCATION.SENSOR_LOC_CPU, EREADING_LOCATION.READING_LOC_PACKAGE, "CPU Package", EREADING_TYPE.READING_TEMP, 61, "°C", "CPU [#0]: DTS");
        Add(ESENSOR_LOCATION.SENSOR_LOC_CPU, EREADING_LOCATION.READING_LOC_PACKAGE, "CPU Package", EREADING_TYPE.READING_TEMP, 99, "°C", "CPU [#0]: Enhanced");
        // The expected CpuFreq of 4200 is the mean of these two clocks, (4800 + 3600) / 2.
        Add(ESENSOR_LOCATION.SENSOR_LOC_CPU, EREADING_LOCATION.READING_LOC_CORE, "P-core 0 Clock", EREADING_TYPE.READING_CLOCK, 4800, "MHz");
        Add(ESENSOR_LOCATION.SENSOR_LOC_CPU, EREADING_LOCATION.READING_LOC_CORE, "E-core 1 Clock", EREADING_TYPE.READING_CLOCK, 3600, "MHz");
        Add(ESENSOR_LOCATION.SENSOR_LOC_MOBO, EREADING_LOCATION.READING_LOC_CPU, "CPU", EREADING_TYPE.READING_FAN, 1200, "RPM");
        Add(ESENSOR_LOCATION.SENSOR_LOC_GPU, EREADING_LOCATION.READING_LOC_GPU_CORE, "GPU Core Load", EREADING_TYPE.READING_USAGE, 55, "%");
        Add(ESENSOR_LOCATION.SENSOR_LOC_GPU, EREADING_LOCATION.READING_LOC_GPU_CORE, "GPU D3D Usage", EREADING_TYPE.READING_USAGE, 12, "%");
        Add(ESENSOR_LOCATION.SENSOR_LOC_GPU, EREADING_LOCATION.READING_LOC_GPU_CORE, "GPU Temperature", EREADING_TYPE.READING_TEMP, 48, "°C");
        Add(ESENSOR_LOCATION.SENSOR_LOC_GPU, EREADING_LOCATION.READING_LOC_GPU_CORE, "GPU Clock", EREADING_TYPE.READING_CLOCK, 2475, "MHz");
        // The literal 0 converts implicitly to the location enum; these two fans differ only in
        // name and unit, and the RPM one is expected.
        Add(ESENSOR_LOCATION.SENSOR_LOC_GPU, 0, "GPU Fan1", EREADING_TYPE.READING_FAN, 1500, "RPM");
        Add(ESENSOR_LOCATION.SENSOR_LOC_GPU, 0, "GPU Fan", EREADING_TYPE.READING_FAN, 40, "%");
        // Current draw and maximum share sensor, location and type; only the name tells them
        // apart.
        Add(ESENSOR_LOCATION.SENSOR_LOC_GPU, EREADING_LOCATION.READING_LOC_PACKAGE, "GPU Power", EREADING_TYPE.READING_POWER, 180, "W");
        Add(ESENSOR_LOCATION.SENSOR_LOC_GPU, EREADING_LOCATION.READING_LOC_PACKAGE, "GPU Power Maximum", EREADING_TYPE.READING_POWER, 320, "W");
        Add(ESENSOR_LOCATION.SENSOR_LOC_GPU, EREADING_LOCATION.READING_LOC_MEMORY, "GPU Memory Usage", EREADING_TYPE.READING_USAGE, 23, "%");
        Add(ESENSOR_LOCATION.SENSOR_LOC_SYSTEM, EREADING_LOCATION.READING_LOC_MEMORY, "Physical Memory Load", EREADING_TYPE.READING_OTHER, 64, "%");
        // Same reading name on two drives, told apart only by the serial in SensorName2.
        Add(ESENSOR_LOCATION.SENSOR_LOC_DISK, 0, "Total Activity", EREADING_TYPE.READING_USAGE, 7, "%", sensorName2: "SN-1");
        Add(ESENSOR_LOCATION.SENSOR_LOC_DISK, 0, "Total Activity", EREADING_TYPE.READING_USAGE, 90, "%", sensorName2: "SN-2");
        Add(ESENSOR_LOCATION.SENSOR_LOC_NETWORK, 0, "Current UP rate", EREADING_TYPE.READING_OTHER, 12.5, "KB/s");
        Add(ESENSOR_LOCATION.SENSOR_LOC_NETWORK, 0, "Current DL rate", EREADING_TYPE.READING_OTHER, 340, "KB/s");
        return data;
    }

    [Fact]
    public void SensorRefresh_SetsNamesAndTheThirteenReadings()
    {
        var hwiNfo = new FakeHWiNfoService(Info);
        var sensors = new SensorDataService();
        // Kept only for its construction, which connects the fake's events to the sensor service
        // the assertions read.
        _ = new MainWindowViewModel(hwiNfo, sensors, new SettingService());

        hwiNfo.RaiseSensorDataUpdated(Data);

        Assert.Same(Info, sensors.StaticHardwareInfo);
        // The memory name joins the module's manufacturer and type with a space.
        Assert.Equal(("Core i7", "RTX 4070", "Z690", "Kingston DDR5"),
            (sensors.CpuName, sensors.GpuName, sensors.MotherBoardName, sensors.MemoryName));
        Assert.Equal(37, sensors.CpuLoad.Value);
        // Only the package temperature of the DTS sensor counts on an Intel CPU.
        Assert.Equal(61, sensors.CpuTemp.Value);
        Assert.Equal((4200, "MHz"), (sensors.CpuFreq.Value, sensors.CpuFreq.Unit));
        Assert.Equal(1200, sensors.CpuFanSpeed.Value);
        // A discrete GPU reports its core load, not the D3D usage.
        Assert.Equal(55, sensors.GpuLoad.Value);
        Assert.Equal(48, sensors.GpuTemp.Value);
        Assert.Equal(2475, sensors.GpuFreq.Value);
        // The fan in percent is skipped: only RPM counts.
        Assert.Equal((1500, "RPM"), (sensors.GpuFanSpeed.Value, sensors.GpuFanSpeed.Unit));
        Assert.Equal(23, sensors.GpuMemoryUsage.Value);
        Assert.Equal(64, sensors.MemoryLoad.Value);
        // The first drive's activity, picked by its serial number.
        Assert.Equal(7, sensors.DiskLoad.Value);
        Assert.Equal((12.5, "KB/s"), (sensors.NetUpload.Value, sensors.NetUpload.Unit));
        Assert.Equal(340, sensors.NetDownload.Value);
    }

    [Fact]
    public void GpuPower_IsTheCurrentDrawNotTheMaximum()
    {
        var maximumOnly = new DynamicSensorData();
        // Copies just the maximum reading, so the second lookup finds no current draw and must
        // give 0 rather than 320.
        foreach (var (key, reading) in Data.AllReadings.Where(r => r.Key.ReadingName == "GPU Power Maximum"))
            maximumOnly.AllReadings[key] = reading;

        Assert.Equal(180, SensorDataHelper.GetSensorReadingData(Data, EDEVICE_TYPE.DEVICE_TYPE_GPU_POWER).Value);
        Assert.Equal(0, SensorDataHelper.GetSensorReadingData(maximumOnly, EDEVICE_TYPE.DEVICE_TYPE_GPU_POWER).Value);
    }

    [Fact]
    public void MemoryName_FallsBackToTotalSizeWithoutModules()
    {
        // No data update is raised: the name comes from static info alone, available at
        // construction because the fake reports itself initialized.
        var hwiNfo = new FakeHWiNfoService(new StaticHardwareInfo { Memory = new MemoryInfo { TotalSize = "16 GB" } });
        var sensors = new SensorDataService();
        _ = new MainWindowViewModel(hwiNfo, sensors, new SettingService());

        Assert.Equal("16 GB", sensors.MemoryName);
    }

    [Fact]
    public void ReadingMissingFromTheRefresh_IsZero()
    {
        var hwiNfo = new FakeHWiNfoService(Info);
        var sensors = new SensorDataService();
        _ = new MainWindowViewModel(hwiNfo, sensors, new SettingService());

        hwiNfo.RaiseSensorDataUpdated(new DynamicSensorData());

        Assert.Equal((0, ""), (sensors.CpuLoad.Value, sensors.CpuLoad.Unit));
        Assert.Equal(0, sensors.CpuFreq.Value);
    }

    /// <summary>
    /// HWiNfoService itself needs a WPF Application; this double hands its static info on as soon
    /// as it is asked, as the real one does once initialized.
    /// </summary>
    private sealed class FakeHWiNfoService(StaticHardwareInfo info) : IHWiNfoService
    {
        public StaticHardwareInfo StaticInfo => info;
        public DynamicSensorData SensorData { get; } = new();
        /// <summary>
        /// Initialization reports done and the first update reports complete, so nothing waits on
        /// them.
        /// </summary>
        public bool IsStaticInfoInitialized => true;
        public Task FirstDataUpdateTask => Task.CompletedTask;
        public event Action<StaticHardwareInfo>? StaticInfoUpdated;
        public event Action<DynamicSensorData>? SensorDataUpdated;

        /// <summary>
        /// Raises StaticInfoUpdated synchronously with the info given to the constructor.
        /// </summary>
        public void NotifyExistingStaticInfo() => StaticInfoUpdated?.Invoke(info);
        public void RaiseSensorDataUpdated(DynamicSensorData data) => SensorDataUpdated?.Invoke(data);
        /// <summary>
        /// The lifecycle members finish at once and do nothing; data arrives only through
        /// RaiseSensorDataUpdated.
        /// </summary>
        public Task<bool> InitializeAsync() => Task.FromResult(true);
        public Task StopAsyncTask() => Task.CompletedTask;
        public Task StartDataRefreshAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public void Dispose() { }
    }
}
