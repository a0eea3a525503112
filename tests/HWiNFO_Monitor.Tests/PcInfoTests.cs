/*
 * Checks XmlAnalyzer.Parse against small reports. Each report is a COMPUTER element under HWINFO
 * holding Property elements and section elements, written to its own temp file and parsed, after
 * which HardwareInfo is read. The fixtures show which entries fill which fields and how values are
 * normalized: dates to year-month-day, video memory from MBytes to GB, core-type counts into a
 * suffix, vendor strings into CPU_TYPE. Further tests cover a CPU without a core count, a missing
 * file and CpuInfo's change notification.
 */
using HWiNFO_Monitor.Models.Hardware;
using HWiNFO_Monitor.Services.HWiNFO;

namespace HWiNFO_Monitor.Tests;

/// <summary>
/// The monitor section needs Windows and ends the parse here, so only the sections before it are
/// checked.
/// </summary>
public class PcInfoTests
{
    /// <summary>
    /// One Property element pairing an Entry label with its Description value, the shape Parse
    /// reads.
    /// </summary>
    private static string Prop(string entry, string description) =>
        $"<Property><Entry>{entry}</Entry><Description>{description}</Description></Property>";

    private static StaticHardwareInfo Parse(string computer)
    {
        // A fresh name per call, so no test reads another's report.
        var path = Path.Combine(Path.GetTempPath(), $"report-{Guid.NewGuid():N}.xml");
        File.WriteAllText(path, $"<HWINFO><COMPUTER>{computer}</COMPUTER></HWINFO>");
        try
        {
            var analyzer = new XmlAnalyzer();
            analyzer.Parse(path);
            return analyzer.HardwareInfo;
        }
        finally
        {
            // Runs even when Parse throws, so no report file is left behind.
            File.Delete(path);
        }
    }

    [Fact]
    public void Parse_FillsSystemCpuGpuMotherboardAndMemory()
    {
        var info = Parse(
            Prop("Computer Name", "DESK-01") + Prop("Computer Brand Name", "Acme") + Prop("Operating System", "Windows 11") +
            "<CPU><SubNode><NodeName>CPU #0</NodeName>" +
            Prop("Processor Name", "Intel Core i7-12700K") + Prop("Original Processor Frequency", "3600.0 MHz") +
            Prop("CPU Turbo Max", "4900.0 MHz (Turbo)") + Prop("Number Of Processor Cores", "12") +
            Prop("Number of CPU Cores", "8 x Performance, 4 x Efficient") + Prop("Number Of Logical Processors", "20") +
            Prop("CPU Vendor", "GenuineIntel") + "</SubNode></CPU>" +
            "<VIDEO><SubNode>" + Prop("Video Card", "NVIDIA GeForce RTX 4070") +
            Prop("Video Memory", "12288 MBytes GDDR6") + Prop("Driver Date", "15-Mar-2023") + Prop("GPU Type", "Discrete") +
            "</SubNode></VIDEO>" +
            "<MOBO>" + Prop("Motherboard Model", "PRIME Z690-P") + Prop("BIOS Date", "03/15/2023") +
            "<SubNode><NodeName>SMBIOS DMI</NodeName><SubNode><NodeName>Mainboard</NodeName>" +
            Prop("Mainboard Manufacturer", "ASUSTeK") + "</SubNode></SubNode></MOBO>" +
            "<MEMORY>" + Prop("Total Memory Size", "32 GBytes") +
            "<SubNode>" + Prop("Module Manufacturer", "Kingston") + Prop("Memory Type", "DDR5") + "</SubNode>" +
            "<SubNode>" + Prop("Module Manufacturer", "Samsung") + Prop("Memory Type", "DDR5") + "</SubNode></MEMORY>");

        Assert.Equal(("DESK-01", "Acme", "Windows 11"), (info.System.ComputerName, info.System.Brand, info.System.Os));

        Assert.Equal("Intel Core i7-12700K", info.Cpu.Name);
        // The "(Turbo)" suffix of the entry is dropped.
        Assert.Equal("4900.0 MHz", info.Cpu.MaxTurboFrequency);
        // Total cores 12 with the counts from "8 x Performance, 4 x Efficient"; the logical count
        // gets "(N/A)" instead.
        Assert.Equal("12(8P + 4E)", info.Cpu.PhysicalCores);
        Assert.Equal("20(N/A)", info.Cpu.LogicalCores);
        Assert.Equal((12, 8, 4, CPU_TYPE.CPU_TYPE_INTEL), (info.Cpu.CoreNum, info.Cpu.PCores, info.Cpu.ECores, info.Cpu.CpuType));

        // 12288 MBytes / 1024 = 12.0 GB, with the type extended to "GDDR6 SDRAM"; the manufacturer
        // comes out as a localized vendor name.
        Assert.Equal(("英伟达", "12.0 GB GDDR6 SDRAM"), (info.Gpu.Manufacturer, info.Gpu.Memory));
        // Both "15-Mar-2023" here and the BIOS date "03/15/2023" below become "2023-03-15".
        Assert.Equal(("2023-03-15", GPU_TYPE.GPU_TYPE_DISCRETE), (info.Gpu.DriverDate, info.Gpu.EGpuType));

        // The manufacturer is read from the Mainboard subnode nested under SMBIOS DMI.
        Assert.Equal(("PRIME Z690-P", "ASUSTeK", "2023-03-15"),
            (info.Motherboard.Model, info.Motherboard.Manufacturer, info.Motherboard.BiosDate));

        // MemCounts counts the module subnodes, which stay in report order.
        Assert.Equal(("32 GBytes", 2), (info.Memory.TotalSize, info.Memory.MemCounts));
        Assert.Equal(new[] { "Kingston", "Samsung" }, info.Memory.Modules.Select(m => m.Manufacturer));
    }

    [Fact]
    public void Parse_UsesTheBoostEntryAndKnowsAmdAndIntegratedGpus()
    {
        var info = Parse(
            "<CPU><SubNode>" + Prop("CPU Boost Max (Fmax)", "5700.0 MHz") + Prop("Number Of Processor Cores", "16") +
            Prop("CPU Vendor", "AuthenticAMD") + "</SubNode></CPU>" +
            "<VIDEO><SubNode>" + Prop("Video Card", "AMD Radeon Graphics") + Prop("GPU Type", "Integrated") + "</SubNode></VIDEO>");

        // With no Turbo Max entry, the Boost Max entry gives the maximum frequency; the vendor
        // string maps to CPU_TYPE_AMD.
        Assert.Equal(("5700.0 MHz", CPU_TYPE.CPU_TYPE_AMD), (info.Cpu.MaxTurboFrequency, info.Cpu.CpuType));
        // No core-type breakdown leaves both counts at 0.
        Assert.Equal((0, 0), (info.Cpu.PCores, info.Cpu.ECores));
        Assert.Equal(("超威半导体", GPU_TYPE.GPU_TYPE_INTEGRATED), (info.Gpu.Manufacturer, info.Gpu.EGpuType));
        // With no MOBO section the model stays "N/A".
        Assert.Equal("N/A", info.Motherboard.Model);
    }

    [Fact]
    public void Parse_WithoutACoreCount_GoesOnToTheLaterSections()
    {
        var info = Parse(
            "<CPU><SubNode>" + Prop("Processor Name", "Intel Core i5") + "</SubNode></CPU>" +
            "<VIDEO><SubNode>" + Prop("Video Card", "Intel UHD Graphics") + "</SubNode></VIDEO>");

        Assert.Equal(("Intel Core i5", 0), (info.Cpu.Name, info.Cpu.CoreNum));
        Assert.Equal("Intel UHD Graphics", info.Gpu.Name);
    }

    [Fact]
    public void ChangedField_NamesItsProperty()
    {
        var cpu = new CpuInfo();
        var names = new List<string?>();
        cpu.PropertyChanged += (_, e) => names.Add(e.PropertyName);

        cpu.Name = "Intel Core i5";

        // Exactly one notification, named after the property that was set.
        Assert.Equal(new[] { "Name" }, names);
    }

    [Fact]
    public void Parse_OfAMissingFile_LeavesEmptyInfo()
    {
        var analyzer = new XmlAnalyzer();
        analyzer.Parse(Path.Combine(Path.GetTempPath(), "no-such-report.xml"));

        // No exception escapes, and the CPU name stays the empty string.
        Assert.Equal("", analyzer.HardwareInfo.Cpu.Name);
    }
}
