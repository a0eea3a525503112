/*
 * Holds one numeric reading with its unit, which defaults to an empty string.
 */
namespace HWiNFO_Monitor.Services
{
    public class ReadingValue
    {
        public double Value { get; set; }
        public string Unit { get; set; } = string.Empty;
    }
}
