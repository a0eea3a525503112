/*
 * Builds a snapshot of the machine's hardware from an XML hardware report, plus a few values read
 * live from Windows. Parse loads the file, finds the COMPUTER element and hands it to one section
 * parser per area. Each section parser looks up Entry/Description pairs through the shared lookup
 * helpers, tidies some values with the Format helpers, and stores a new object on HardwareInfo.
 * Disk parsing also reads the live fixed drives, and monitor parsing reads the live desktop
 * resolution and refresh rate. Every lookup returns "N/A" when a node or entry is absent, so a
 * sparse report still produces a complete object tree.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using HWiNFO_Monitor.Models.Hardware;

namespace HWiNFO_Monitor.Services.HWiNFO;

internal class XmlAnalyzer
{
    /// <summary>
    /// Created once per analyzer. Each section parser assigns a fresh object or list to this
    /// instance, so a second Parse overwrites earlier results section by section rather than
    /// merging with them.
    /// </summary>
    public StaticHardwareInfo HardwareInfo { get; } = new();

    /// <summary>
    /// These Win32 entry points are used only by ParseMonitorInfo to query the current desktop
    /// device context, which ties that step to Windows.
    /// </summary>
    [DllImport("Gdi32.dll", EntryPoint = "GetDeviceCaps", ExactSpelling = true, CharSet = CharSet.Auto)]
    public static extern int GetDeviceCaps(IntPtr hDc, int nIndex);

    [DllImport("User32.dll", EntryPoint = "GetDesktopWindow")]
    public static extern IntPtr GetDesktopWindow();

    [DllImport("User32.dll", EntryPoint = "GetDC")]
    public static extern IntPtr GetDC(IntPtr hWnd);

    [DllImport("User32.dll", EntryPoint = "ReleaseDC")]
    public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDc);

    /// <summary>
    /// All section parsers run inside one try block. An exception in one of them skips every later
    /// section, and those sections keep whatever values they held before the call.
    /// </summary>
    public void Parse(string filePath)
    {
        try
        {
            // NUL characters are not allowed in XML 1.0, so they are removed before parsing.
            // Without this step, XDocument.Parse throws an XmlException on a file that contains
            // them.
            var content = new string(File.ReadAllText(filePath).Where(c => c != '\0').ToArray());
            // If no COMPUTER element exists, nodes is null. Every helper treats a null node as
            // missing, so every section still gets built with "N/A" values.
            var nodes = XDocument.Parse(content).Descendants("COMPUTER").FirstOrDefault();

            ParseSystemInfo(nodes);
            ParseCpuInfo(nodes);
            ParseGpuInfo(nodes);
            ParseMotherBoardInfo(nodes);
            ParseMemoryInfo(nodes);
            ParseMonitorInfo(nodes);
            ParseDiskInfo(nodes);
            ParseNetWorkCard(nodes);
        }
        catch (XmlException ex)
        {
            // Failures are only written to the console and are not rethrown. A caller cannot tell
            // a failed parse from a successful one except by the values left in HardwareInfo.
            Console.WriteLine($"XML解析异常: {ex.Message}");
        }
        catch (IOException ex)
        {
            Console.WriteLine($"文件操作异常: {ex.Message}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"发生错误: {ex.Message}");
        }
    }

    /// <summary>
    /// Searches every Property anywhere under node, at any depth, and returns the Description of
    /// the first one whose first Entry equals entryName, in document order. The ?? fallback covers
    /// both a null node and no match, so the result is never null despite the nullable return type.
    /// </summary>
    private static string? GetPropertyDescription(XElement? node, string entryName)
    {
        return node?.Descendants("Property")
                   .Where(p => p.Descendants("Entry").FirstOrDefault()?.Value == entryName)
                   .Select(p => p.Descendants("Description").FirstOrDefault()?.Value)
                   .FirstOrDefault()
               ?? "N/A";
    }

    /// <summary>
    /// Walks nodePath one name at a time. Each step moves to the first SubNode at any depth below
    /// the current node whose first NodeName equals that step's name. The property lookup then runs
    /// only inside the last node reached. For example, the path "SMBIOS DMI", "Mainboard" narrows
    /// to the Mainboard section before "Mainboard Manufacturer" is looked up.
    /// </summary>
    private static string? GetNestedSubNodePropertyDescription(XElement? node, string[] nodePath, string entryName)
    {
        var currentNode = node;

        foreach (var nodeName in nodePath)
        {
            currentNode = currentNode?.Descendants("SubNode")
                .FirstOrDefault(s => s.Descendants("NodeName").FirstOrDefault()?.Value == nodeName);
            // A missing step ends the walk at once, so a later name is never matched against the
            // wrong subtree.
            if (currentNode == null) return "N/A";
        }

        return currentNode?.Descendants("Property")
                   .Where(p => p.Descendants("Entry").FirstOrDefault()?.Value == entryName)
                   .Select(p => p.Descendants("Description").FirstOrDefault()?.Value)
                   .FirstOrDefault()
               ?? "N/A";
    }


    /// <summary>
    /// Select yields one result per SubNode, and FirstOrDefault takes the first of those results
    /// even when it is null. The answer therefore comes only from the first SubNode descendant in
    /// document order, and an entry that appears only in a later SubNode gives "N/A".
    /// </summary>
    private static string? GetSubNodePropertyDescription(XElement? node, string entryName)
    {
        return node?.Descendants("SubNode")
                   .Select(s => s.Descendants("Property")
                       .Where(p => p.Descendants("Entry").FirstOrDefault()?.Value == entryName)
                       .Select(p => p.Descendants("Description").FirstOrDefault()?.Value)
                       .FirstOrDefault()
                   ).FirstOrDefault()
               ?? "N/A";
    }

    /// <summary>
    /// Counts direct SubNode children only, not deeper ones. This is the same set that
    /// ParseMemoryInfo iterates.
    /// </summary>
    private static int GetSubNodeCount(XElement? node)
    {
        if (node == null)
            return 0;

        return node.Elements("SubNode").Count();
    }

    /// <summary>
    /// These entries are searched across the whole COMPUTER tree, so the first matching Property
    /// anywhere in the report supplies each value.
    /// </summary>
    private void ParseSystemInfo(XElement? rootNodeElement)
    {
        var computerName = GetPropertyDescription(rootNodeElement, "Computer Name");
        var brand = GetPropertyDescription(rootNodeElement, "Computer Brand Name");
        var os = GetPropertyDescription(rootNodeElement, "Operating System");


        HardwareInfo.System = new SystemInfo
        {
            ComputerName = computerName,
            Brand = brand,
            Os = os
        };
    }

    /// <summary>
    /// Name, frequency and the core detail strings come from the first CPU SubNode. The plain core
    /// counts come from a Property anywhere under the CPU element.
    /// </summary>
    private void ParseCpuInfo(XElement? rootNodeElement)
    {
        var cpuNode = rootNodeElement?.Descendants("CPU").FirstOrDefault();

        var name = GetSubNodePropertyDescription(cpuNode, "Processor Name");
        var baseFreq = GetSubNodePropertyDescription(cpuNode, "Original Processor Frequency");

        var turboMax = GetSubNodePropertyDescription(cpuNode, "CPU Turbo Max");
        // Tries the second entry name only when the first is absent. Both lookups read the same
        // first SubNode.
        if (turboMax == "N/A")
            turboMax = GetSubNodePropertyDescription(cpuNode, "CPU Boost Max (Fmax)");
        var turboStr = FormatCpuTurboMax(turboMax);

        var temp = GetSubNodePropertyDescription(cpuNode, "CPU Max. Junction Temperature (Tj,max)");
        var tdp = GetSubNodePropertyDescription(cpuNode, "CPU Thermal Design Power (TDP)");
        var pCores = GetPropertyDescription(cpuNode, "Number Of Processor Cores");
        var pCoresDetail = GetSubNodePropertyDescription(cpuNode, "Number of CPU Cores");
        var lCores = GetPropertyDescription(cpuNode, "Number Of Logical Processors");
        var lCoresDetail = GetSubNodePropertyDescription(cpuNode, "Number of Logical CPUs");

        var pCoresDetailStr = FormatCoreDetail(pCoresDetail);
        var lCoresDetailStr = FormatCoreDetail(lCoresDetail);

        // Uses the raw detail string, not its formatted form. A detail without both core types, or
        // "N/A", yields 0 performance and 0 efficient cores.
        var (numPerfCores, numEfficientCores) = ParseCoreTypes(pCoresDetail);

        var cpuVendor = GetSubNodePropertyDescription(cpuNode, "CPU Vendor");
        // Vendor IDs are compared exactly, so a different case or "N/A" maps to the other type.
        var cpuType = cpuVendor switch
        {
            "AuthenticAMD" => CPU_TYPE.CPU_TYPE_AMD,
            "GenuineIntel" => CPU_TYPE.CPU_TYPE_INTEL,
            _ => CPU_TYPE.CPU_TYPE_OTHER
        };


        // Example: pCores "14" and a detail of "6 x Performance, 8 x Efficient" give PhysicalCores
        // "14(6P + 8E)" and CoreNum 14. A missing count gives "N/A(N/A)" and CoreNum 0.
        HardwareInfo.Cpu = new CpuInfo
        {
            Name = name,
            BaseFrequency = baseFreq,
            MaxTurboFrequency = turboStr,
            MaxTemperature = temp,
            TDP = tdp,
            PhysicalCores = pCores + "(" + pCoresDetailStr + ")",
            LogicalCores = lCores + "(" + lCoresDetailStr + ")",
            CoreNum = int.TryParse(pCores, out var coreNum) ? coreNum : 0,
            PCores = numPerfCores,
            ECores = numEfficientCores,
            CpuType = cpuType
        };
    }

    private void ParseGpuInfo(XElement? rootNodeElement)
    {
        // Every GPU field comes from the first SubNode under VIDEO, so only one adapter is
        // described.
        var videoNode = rootNodeElement?.Descendants("VIDEO").FirstOrDefault();


        var name = GetSubNodePropertyDescription(videoNode, "Video Card");
        // The vendor label is derived from the card name text, not from a separate vendor entry.
        var gpuManu = FormatMatchGpuManufacturer(name);
        var videoMemory = GetSubNodePropertyDescription(videoNode, "Video Memory");
        var videoMemoryNew = FormatMatchVideoMemory(videoMemory);
        var driverVersion = GetSubNodePropertyDescription(videoNode, "Driver Version");
        var driverDate = GetSubNodePropertyDescription(videoNode, "Driver Date");
        var driverDateNew = FormatDriverDate(driverDate);
        var videoChipsetCodeName = GetSubNodePropertyDescription(videoNode, "Video Chipset Codename");
        var vBus = GetSubNodePropertyDescription(videoNode, "Video Bus");
        var type = GetSubNodePropertyDescription(videoNode, "GPU Type");
        GPU_TYPE gpuType;
        // Lookups never return null, so calling Equals on type is always possible. "N/A" or any
        // other text maps to unknown.
        if (type.Equals("Discrete", StringComparison.OrdinalIgnoreCase))
            gpuType = GPU_TYPE.GPU_TYPE_DISCRETE;
        else if (type.Equals("Integrated", StringComparison.OrdinalIgnoreCase))
            gpuType = GPU_TYPE.GPU_TYPE_INTEGRATED;
        else
            gpuType = GPU_TYPE.GPU_TYPE_UNKNOWN;

        HardwareInfo.Gpu = new GpuInfo
        {
            Name = name,
            Manufacturer = gpuManu,
            Memory = videoMemoryNew,
            DriverVersion = driverVersion,
            DriverDate = driverDateNew,
            ChipsetCodeName = videoChipsetCodeName,
            EGpuType = gpuType,
            VideoBus = vBus
        };
    }

    private void ParseMemoryInfo(XElement? rootNodeElement)
    {
        // "Total Memory Size" is searched across the module SubNodes as well, and the first match
        // in document order is used.
        var memoryNode = rootNodeElement?.Descendants("MEMORY").FirstOrDefault();
        var totalSize = GetPropertyDescription(memoryNode, "Total Memory Size");
        // Counts the same direct SubNode children that the loop below turns into modules, so
        // MemCounts equals Modules.Count.
        var memCounts = GetSubNodeCount(memoryNode);
        HardwareInfo.Memory = new MemoryInfo
        {
            TotalSize = totalSize,
            MemCounts = memCounts,
            Modules = new List<MemoryModule>()
        };
        // Modules starts empty, so when MEMORY is missing the section still has a valid list with
        // no entries.
        var memSubNodes = memoryNode?.Elements("SubNode");

        if (memSubNodes == null) return;

        foreach (var memSubNode in memSubNodes)
        {
            var slotNumber = GetPropertyDescription(memSubNode, "Module Number");
            var manufacturer = GetPropertyDescription(memSubNode, "Module Manufacturer");
            var size = GetPropertyDescription(memSubNode, "Module Size");
            var type = GetPropertyDescription(memSubNode, "Memory Type");
            var freq = GetPropertyDescription(memSubNode, "Memory Speed");

            var memModule = new MemoryModule
            {
                SlotNumber = slotNumber,
                Manufacturer = manufacturer,
                Size = size,
                Type = type,
                Speed = freq
            };
            HardwareInfo.Memory.Modules.Add(memModule);
        }
    }

    private void ParseMotherBoardInfo(XElement? rootNodeElement)
    {
        // A manufacturer is read only from Mainboard under SMBIOS DMI. Other fields are searched
        // anywhere under MOBO.
        var motherboardPath = new[] { "SMBIOS DMI", "Mainboard" };
        var motherboardNode = rootNodeElement?.Descendants("MOBO").FirstOrDefault();

        var model = GetPropertyDescription(motherboardNode, "Motherboard Model");
        var chipset = GetPropertyDescription(motherboardNode, "Motherboard Chipset");
        var manufacturer = GetNestedSubNodePropertyDescription(motherboardNode, motherboardPath,
            "Mainboard Manufacturer");
        // Converts a month/day/year BIOS date into year-month-day form. See FormatBiosDate.
        var date = FormatBiosDate(GetPropertyDescription(motherboardNode, "BIOS Date"));
        var version = GetPropertyDescription(motherboardNode, "BIOS Version");
        var pcie = GetPropertyDescription(motherboardNode, "PCI Express Version Supported");
        var pcieSlot = GetPropertyDescription(motherboardNode, "Motherboard Slots");
        var usb = GetPropertyDescription(motherboardNode, "USB Version Supported");
        HardwareInfo.Motherboard = new MotherboardInfo
        {
            Model = model,
            Chipset = chipset,
            Manufacturer = manufacturer,
            BiosVersion = version,
            BiosDate = date,
            PcieSlots = pcieSlot,
            UsbVersion = usb,
            PcieVersion = pcie
        };
    }

    private void ParseDiskInfo(XElement? rootNodeElement)
    {
        var diskNode = rootNodeElement?.Descendants("DRIVES").FirstOrDefault();
        // Each group is the first SubNode at any depth with that NodeName. Only its direct SubNode
        // children become drives.
        var parentNodeAta = diskNode?.Descendants("SubNode")
            .FirstOrDefault(s => s.Descendants("NodeName").FirstOrDefault()?.Value == "ATA Drives");
        var parentNodeNvme = diskNode?.Descendants("SubNode")
            .FirstOrDefault(s => s.Descendants("NodeName").FirstOrDefault()?.Value == "NVMe Drives");
        // The list is rebuilt on every call. ATA drives are added first, then NVMe drives.
        HardwareInfo.Drives = new List<DiskInfo>();

        // Every drive in the ATA group is typed HDD and every drive in the NVMe group SSD, based
        // only on the group it sits in.
        foreach (var parentSubNode in parentNodeAta?.Elements("SubNode") ?? Array.Empty<XElement>())
        {
            var drive = new DiskInfo
            {
                DriveType = DRIVE_TYPE.DRIVE_TYPE_HDD,
                DriveController = GetPropertyDescription(parentSubNode, "Drive Controller"),
                HostController = GetPropertyDescription(parentSubNode, "Host Controller"),
                Model = GetPropertyDescription(parentSubNode, "Drive Model"),
                SerialNumber = GetPropertyDescription(parentSubNode, "Drive Serial Number"),
                WorldWideName = GetPropertyDescription(parentSubNode, "World Wide Name"),
                MediaRotationRate = GetPropertyDescription(parentSubNode, "Media Rotation Rate"),
                NominalFormFactor = GetPropertyDescription(parentSubNode, "Nominal Form Factor"),
                AtaTransportVersion = GetPropertyDescription(parentSubNode, "ATA Transport Version Supported"),
                DriveLetters = GetPropertyDescription(parentSubNode, "Drive Letter(s)"),
                PowerCycles = GetPropertyDescription(parentSubNode, "Lifetime Power-On Resets"),
                PowerOnHours = GetPropertyDescription(parentSubNode, "Power-on Hours")
            };
            // Integer division truncates. For example, 976762 MB becomes 953. A value that is not
            // a plain integer gives "N/A".
            if (int.TryParse(GetPropertyDescription(parentSubNode, "Drive Capacity [MB]"), out var intMb))
                drive.CapacityGb = (intMb / 1024).ToString();
            else
                drive.CapacityGb = "N/A";
            HardwareInfo.Drives.Add(drive);
        }
        foreach (var parentSubNode in parentNodeNvme?.Elements("SubNode") ?? Array.Empty<XElement>())
        {
            var drive = new DiskInfo
            {
                DriveType = DRIVE_TYPE.DRIVE_TYPE_SSD,
                DriveController = GetPropertyDescription(parentSubNode, "Drive Controller"),
                HostController = GetPropertyDescription(parentSubNode, "Host Controller"),
                Model = GetPropertyDescription(parentSubNode, "Drive Model"),
                SerialNumber = GetPropertyDescription(parentSubNode, "Drive Serial Number"),
                Health = GetPropertyDescription(parentSubNode, "Device Health"),
                DriveLetters = GetPropertyDescription(parentSubNode, "Drive Letter(s)"),
                PowerCycles = GetPropertyDescription(parentSubNode, "Power Cycles"),
                PowerOnHours = GetPropertyDescription(parentSubNode, "Power On Hours"),
            };
            if (int.TryParse(GetPropertyDescription(parentSubNode, "Drive Capacity [MB]"), out var intMb))
                drive.CapacityGb = (intMb / 1024).ToString();
            else
                drive.CapacityGb = "N/A";
            HardwareInfo.Drives.Add(drive);
        }

        // Prints a 20-dash separator to the console before the live drive scan.
        Console.WriteLine(new string('-', 20));
        // Logical drives come from the running system, not from the XML file.
        SysDiskInfo();
    }

    private void ParseMonitorInfo(XElement? rootNodeElement)
    {
        var monitor = rootNodeElement?.Descendants("MONITOR").FirstOrDefault();
        var monitorName = GetSubNodePropertyDescription(monitor, "Monitor Name (Manuf)");
        var manufactureDate =
            FormatMatchYearWeek(GetSubNodePropertyDescription(monitor, "Date Of Manufacture"));
        // DESKTOPHORZRES (118) and DESKTOPVERTRES (117) are real pixels, whatever the scaling;
        // VREFRESH is 116. The device context is released once read.
        var desktopDc = GetDC(GetDesktopWindow());
        var widthPixel = GetDeviceCaps(desktopDc, 118);
        var heightPixel = GetDeviceCaps(desktopDc, 117);
        var refreshRateActive = GetDeviceCaps(desktopDc, 116);
        ReleaseDC(GetDesktopWindow(), desktopDc);
        var refreshRateRange = GetSubNodePropertyDescription(monitor, "Vertical Frequency");
        var verticalSizeCm = GetSubNodePropertyDescription(monitor, "Max. Vertical Size");
        var horizontalSizeCm = GetSubNodePropertyDescription(monitor, "Max. Horizontal Size");
        // Keeps only the number before the unit, so "60 cm" becomes "60". When the entry is
        // missing, the token is "N/A", which also appears in SizeInch.
        var horizontalSizeNum = horizontalSizeCm.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        var verticalSizeNum = verticalSizeCm.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

        // For example, 60 cm by 34 cm is 23.6 by 13.4 inches, which gives a diagonal of 27.1 and
        // is shown as 27.
        // A size that is missing ("N/A") counts as 0 instead of ending the parse.
        var sizeInch = CalculateDiagonal(double.TryParse(horizontalSizeNum, out var widthCm) ? widthCm : 0,
            double.TryParse(verticalSizeNum, out var heightCm) ? heightCm : 0);

        // Resolution and refresh rate describe the live desktop, while the name, date, range and
        // size come from the first MONITOR SubNode.
        HardwareInfo.Monitor = new MonitorInfo
        {
            Name = monitorName,
            ManufactureDate = manufactureDate,
            Resolution = $"{widthPixel}*{heightPixel}",
            RefreshRateHz = refreshRateActive,
            RefreshRange = refreshRateRange,
            SizeInch = $"{sizeInch}寸({horizontalSizeNum}cm * {verticalSizeNum}cm)"
        };
    }

    private void ParseNetWorkCard(XElement? rootNodeElement)
    {
        var networkCardNode = rootNodeElement?.Descendants("NETWORK").FirstOrDefault();

        // Every network field is taken from the first SubNode under NETWORK, so only one adapter
        // is reported.
        var type = GetSubNodePropertyDescription(networkCardNode, "Network Card");
        var mac = GetSubNodePropertyDescription(networkCardNode, "MAC Address");
        var maxSpeed = GetSubNodePropertyDescription(networkCardNode, "Maximum Link Speed");
        var driverVersion = GetSubNodePropertyDescription(networkCardNode, "Driver Version");
        var driverDate = GetSubNodePropertyDescription(networkCardNode, "Driver Date");
        var driverDateNew = FormatDriverDate(driverDate);

        HardwareInfo.Network = new NetworkInfo
        {
            AdapterName = type,
            MacAddress = mac,
            MaxSpeed = maxSpeed,
            DriverVersion = driverVersion,
            DriverDate = driverDateNew
        };
    }

    private void SysDiskInfo()
    {
        // A new list is created on each call, so drives from an earlier run do not remain.
        HardwareInfo.LogicalDrives = new List<LogicalDrive>();
        var drives = DriveInfo.GetDrives();

        foreach (var drive in drives)
        {
            // Drives that are not ready or not fixed are skipped. Reading TotalSize on a drive
            // that is not ready would throw.
            if (!drive.IsReady || drive.DriveType != DriveType.Fixed) continue;
            var totalSize = drive.TotalSize;
            var freeSpace = drive.AvailableFreeSpace;
            // Used space is total minus the free space reported for the drive.
            var usedSpace = totalSize - freeSpace;
            var formattedTotalSize = FormatSize(totalSize);
            var formattedFreeSpace = FormatSize(freeSpace);
            var formattedUsedSpace = FormatSize(usedSpace);
            // The zero check avoids dividing by zero for an empty volume. For example, 200 GB used
            // of 500 GB gives 40.
            var usedPercentage = totalSize > 0 ? (double)usedSpace / totalSize * 100 : 0;
            // Removes the colon and backslash from the root name, so "C:\" becomes "C".
            var logical = new LogicalDrive
            {
                DriveLetter = Regex.Replace(drive.Name, @"[:\\]", ""),
                TotalSize = formattedTotalSize,
                Used = formattedUsedSpace,
                Available = formattedFreeSpace,
                UsedPercentage = usedPercentage
            };
            HardwareInfo.LogicalDrives.Add(logical);
        }
    }


    /// <summary>
    /// Converts both sides from centimetres to inches and applies Pythagoras. Zero for both sides
    /// gives 0.
    /// </summary>
    private static int CalculateDiagonal(double widthCm, double heightCm)
    {
        var widthInch = widthCm / 2.54;
        var heightInch = heightCm / 2.54;
        var diagonalInch = Math.Sqrt(Math.Pow(widthInch, 2) + Math.Pow(heightInch, 2));

        // Convert.ToInt32 rounds to the nearest integer, with halves going to the even neighbour,
        // instead of truncating.
        return Convert.ToInt32(diagonalInch);
    }

    /// <summary>
    /// Divides by 1024 with integer truncation until the value is below 1024 or GB is reached. For
    /// example, 500107862016 bytes gives 488386584 KB, then 476940 MB, then "465 GB". Larger sizes
    /// stay in GB.
    /// </summary>
    private static string FormatSize(long bytes)
    {
        string[] sizes = { "B", "KB", "MB", "GB" };
        var order = 0;
        while (bytes >= 1024 && order < sizes.Length - 1)
        {
            order++;
            bytes /= 1024;
        }

        return $"{bytes} {sizes[order]}";
    }


    /// <summary>
    /// Rebuilds the memory text as a GB figure with one decimal, plus the GDDR generation and any
    /// bracketed note. For example, "4096 MBytes GDDR6" becomes "4.0 GB GDDR6 SDRAM". Text without
    /// a size match is returned unchanged.
    /// </summary>
    private static string FormatMatchVideoMemory(string videoMemory)
    {
        var sb = new System.Text.StringBuilder();

        try
        {
            var memoryMatch = Regex.Match(videoMemory, @"(\d+\.?\d*)\s*(K|M|G)Bytes?", RegexOptions.IgnoreCase);
            var gddrMatch = Regex.Match(videoMemory, @"GDDR(\d+)");
            var bracketMatch = Regex.Match(videoMemory, @"\[(.*?)\]");
            if (!memoryMatch.Success)
                return videoMemory;

            if (!double.TryParse(
                    memoryMatch.Groups[1].Value,
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var value))
                return videoMemory;

            // The regex captures only K, M or G, so the default arm is not reached in practice.
            // The catch below returns the input unchanged on any failure.
            var unit = memoryMatch.Groups[2].Value.ToUpper();
            var gb = unit switch
            {
                "K" => value / 1024 / 1024,
                "M" => value / 1024,
                "G" => value,
                _ => throw new ArgumentException("Invalid memory unit")
            };
            // SDRAM is always appended, even when no GDDR generation was found.
            sb.Append($"{gb:F1} GB");

            if (gddrMatch.Success)
                sb.Append($" GDDR{gddrMatch.Groups[1].Value}");
            sb.Append(" SDRAM");

            if (bracketMatch.Success)
                sb.Append($" [{bracketMatch.Groups[1].Value}]");

            return sb.ToString();
        }
        catch (Exception)
        {
            return videoMemory;
        }
    }

    /// <summary>
    /// Maps the first vendor name found in the card name to a localized label. Dictionary keys
    /// ignore case, so matched text in any case finds its entry.
    /// </summary>
    private static string FormatMatchGpuManufacturer(string videoName)
    {
        var manufacturerDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "NVIDIA", "英伟达" },
            { "AMD", "超威半导体" },
            { "ASUS", "华硕" },
            { "MSI", "微星" },
            { "GIGABYTE", "技嘉" },
            { "EVGA", "艾维克" },
            { "ZOTAC", "索泰" },
            { "Sapphire", "蓝宝石" },
            { "PowerColor", "撼讯" },
            { "XFX", "讯景" },
            { "PNY", "必恩威" },
            { "Palit", "同德" },
            { "Gainward", "耕升" },
            { "Inno3D", "映众" },
            { "Manli", "万丽" },
            { "Matrox", "迈创" },
            { "Leadtek", "丽台" },
            { "Colorful", "七彩虹" },
            { "Maxsun", "铭瑄" },
            { "Galax", "影驰" },
            { "KFA2", "影驰" },
            { "ASRock", "华擎" },
            { "Onda", "昂达" },
            { "Yeston", "盈通" },
            { "Sparkle", "旌宇" },
            { "ASL", "翔升" },
            { "HASEE", "神舟" },
            { "Thunderobot", "雷蛇" },
            { "HIS", "希仕" },
            { "Dataland", "迪兰恒进" },
            { "3dfx", "3dfx" },
            { "VisionTek", "视觉科技" },
            { "Club3D", "俱乐部3D" },
            { "VTX3D", "威健" }
        };

        // IgnorePatternWhitespace lets the alternation span lines, because the line breaks and
        // indentation inside the pattern are ignored. The word boundaries stop a vendor name from
        // matching inside a longer word.
        var match = Regex.Match(videoName, @"\b(NVIDIA|AMD|ASUS|MSI|GIGABYTE|EVGA|ZOTAC|Sapphire|PowerColor
                |XFX|PNY|Palit|Gainward|Inno3D|Manli|Matrox|Leadtek|Colorful|Maxsun|Galax|ASRock|Onda
                |Yeston|Sparkle|ASL|HASEE|Thunderobot|HIS|Dataland|3dfx|VisionTek|Club3D|VTX3D|KFA2)\b",
            RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace
        );
        // When several vendor names appear, the one that comes first in the text wins.
        if (match.Success &&
            manufacturerDictionary.TryGetValue(match.Groups[1].Value, out var manufacturer))
            return manufacturer;

        // Names with no known vendor, including "N/A", return the literal "default".
        return "default";
    }

    /// <summary>
    /// Year and week are matched separately, so their order in the text does not matter. Unless
    /// both are present, the input is returned unchanged.
    /// </summary>
    private static string FormatMatchYearWeek(string date)
    {
        var yearPattern = @"Year: (\d+)";
        var weekPattern = @"Week: (\d+)";

        var yearMatch = Regex.Match(date, yearPattern);
        var weekMatch = Regex.Match(date, weekPattern);

        if (yearMatch.Success && weekMatch.Success)
        {
            var year = yearMatch.Groups[1].Value;
            var week = weekMatch.Groups[1].Value;
            // Builds a localized string from the two captured numbers, with a marker after each.
            return $"{year}" + "年" + $"{week}" + "周";
        }

        return date;
    }

    /// <summary>
    /// Expects month/day/year. For example, "05/14/2021" gives "2021-05-14". Any text that does not
    /// split into exactly three parts is returned unchanged.
    /// </summary>
    private static string FormatBiosDate(string date)
    {
        if (date == "N/A") return date;
        var parts = date.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 3) return date;

        var month = parts[0];
        var day = parts[1];
        var year = parts[2];

        return $"{year}-{month}-{day}";
    }

    /// <summary>
    /// Converts a day-month-year date with an English month abbreviation into year-month-day. For
    /// example, "14-May-2021" gives "2021-05-14". The day must have two digits and the month must
    /// match case-sensitively, otherwise the input is returned unchanged.
    /// </summary>
    private static string FormatDriverDate(string date)
    {
        if (date == "N/A") return date;
        var pattern = @"\b(\d{2})-(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)-(\d{4})\b";

        var monthMapping = new Dictionary<string, string>
        {
            { "Jan", "01" }, { "Feb", "02" }, { "Mar", "03" },
            { "Apr", "04" }, { "May", "05" }, { "Jun", "06" },
            { "Jul", "07" }, { "Aug", "08" }, { "Sep", "09" },
            { "Oct", "10" }, { "Nov", "11" }, { "Dec", "12" }
        };
        var match = Regex.Match(date, pattern);
        if (match.Success)
        {
            var day = match.Groups[1].Value;
            // The indexer cannot fail here, because the pattern admits only the twelve keys in
            // monthMapping.
            var month = monthMapping[match.Groups[2].Value];
            var year = match.Groups[3].Value;

            return $"{year}-{month}-{day}";
        }

        return date;
    }

    /// <summary>
    /// Keeps only the value and unit and drops any trailing text. For example, "4900.0 MHz (extra)"
    /// gives "4900.0 MHz". Input with fewer than two tokens is returned unchanged.
    /// </summary>
    private static string FormatCpuTurboMax(string cpuTurboMax)
    {
        if (cpuTurboMax == "N/A") return cpuTurboMax;
        var partArray = cpuTurboMax.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        if (partArray.Length < 2) return cpuTurboMax;

        var turboNum = partArray[0];
        var turboUnit = partArray[1];
        return turboNum + " " + turboUnit;
    }

    /// <summary>
    /// Turns a list such as "8 x Performance, 16 x Efficient" into "8P + 16E". Parts without the "
    /// x " separator are skipped, and a missing type counts as 0. So "6 cores" gives "0P + 0E".
    /// </summary>
    private static string FormatCoreDetail(string coreDetail)
    {
        if (coreDetail == "N/A") return coreDetail;
        var partArr = coreDetail.Split([", "], StringSplitOptions.RemoveEmptyEntries);
        var coreCounts = new Dictionary<string, int>();

        foreach (var part in partArr)
        {
            var countAndType = part.Split([" x "], StringSplitOptions.RemoveEmptyEntries);
            if (countAndType.Length != 2) continue;

            var count = int.TryParse(countAndType[0].Trim(), out var num) ? num : 0;
            var type = countAndType[1].Trim();
            // A type that repeats keeps its last count, and an unparsable count is stored as 0.
            coreCounts[type] = count;
        }

        var p = coreCounts.ContainsKey("Performance") ? coreCounts["Performance"].ToString() : "0";
        var e = coreCounts.ContainsKey("Efficient") ? coreCounts["Efficient"].ToString() : "0";
        return p + "P + " + e + "E";
    }

    /// <summary>
    /// Matches only when Performance comes before Efficient in the text. Any other form, including
    /// "N/A", returns (0, 0).
    /// </summary>
    private static (int numPerfCores, int numEfficientCores) ParseCoreTypes(string coreNumDetail)
    {
        if (string.IsNullOrEmpty(coreNumDetail)) return (0, 0);
        var match = Regex.Match(coreNumDetail, @"(\d+)\s*x\s*Performance,\s*(\d+)\s*x\s*Efficient");
        if (!match.Success) return (0, 0);
        return (int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
    }
}
