// Stand-in for the hardware-monitor SDK and its driver, which can't be had here. It reads what the
// SDK would have measured from the folder named by the environment variable HWINFO_STANDIN_DIR:
// report.xml, the XML report (GenerateReport copies it), and sensors.csv, one reading a line
// (SensorLocation,SensorIndex,SensorName,SensorName2,ReadingLocation,ReadingLocIndex,ReadingName,
// Type,Value,Unit; enum member names, invariant culture, no commas inside a field), read afresh on
// every ReadSensors call. Initialize returns false when the folder or report.xml is missing.
using System.Globalization;
using HWiNFO_Monitor.Models.Enums;
using HWiNFO_Monitor.Models.Sensors;

namespace HWinfo_SDK
{
    public class HWiNFO_Manager : IDisposable
    {
        private string _folder = string.Empty;

        public bool Initialize()
        {
            _folder = Environment.GetEnvironmentVariable("HWINFO_STANDIN_DIR") ?? string.Empty;
            return _folder.Length > 0 && File.Exists(Path.Combine(_folder, "report.xml"));
        }

        public void GenerateReport(string path)
        {
            File.Copy(Path.Combine(_folder, "report.xml"), path, true);
        }

        public void ReadSensors(Action<IEnumerable<SensorReading>> onRead)
        {
            var file = Path.Combine(_folder, "sensors.csv");
            var lines = File.Exists(file) ? File.ReadAllLines(file) : Array.Empty<string>();
            onRead(lines.Where(line => line.Trim().Length > 0).Select(ParseReading).ToList());
        }

        private static SensorReading ParseReading(string line)
        {
            var f = line.Split(',').Select(field => field.Trim()).ToArray();
            return new SensorReading
            {
                SensorLocation = Enum.Parse<HWinfo_SensorDefs.ESENSOR_LOCATION>(f[0]),
                SensorIndex = int.Parse(f[1], CultureInfo.InvariantCulture),
                SensorName = f[2],
                SensorName2 = f[3],
                ReadingLocation = Enum.Parse<HWinfo_SensorDefs.EREADING_LOCATION>(f[4]),
                ReadingLocIndex = int.Parse(f[5], CultureInfo.InvariantCulture),
                ReadingName = f[6],
                Type = Enum.Parse<HWinfo_SensorDefs.EREADING_TYPE>(f[7]),
                Value = double.Parse(f[8], CultureInfo.InvariantCulture),
                Unit = f.Length > 9 ? f[9] : string.Empty
            };
        }

        public void Dispose()
        {
        }
    }
}
